/*
 * Holds an Aztec symbol as a square grid of cell values addressed by coordinates centred on (0,0).
 * The constructor fills the grid with EMPTY, draws the bullseye finder and the orientation marks,
 * and for full (non-compact) symbols overlays reference-grid lines every 16 cells.
 * placeModeMessage then writes a bit string clockwise around the finder. placeDominos consumes a
 * second bit string from its end, spiralling outward in rings two cells wide and stepping over
 * grid lines. Both placement methods remove the bits they place, so each string is used up by the
 * call.
 */
using System;

namespace SELTANIA.RBarcode {

	/// <summary>RBitMap</summary>
	public class RBitMap
	{

		/// <summary>
		/// Cell values. The two GRID values mark reference-grid cells, which the placement code
		/// tests for so it can skip them.
		/// </summary>
		public static int EMPTY = -1;
		public static int WHITE = 0;
		public static int WHITEGRID = 2;
		public static int BLACK = 1;
		public static int BLACKGRID = 3;
			
		/// <summary>
		/// Indexed [x][y] after shifting each centred coordinate by |minX| and |minY|.
		/// </summary>
		private int[][] bitmap = null;
		private int minX = 0;
		private int maxX = 0;
		private int minY = 0;
		private int maxY = 0;
			
		private bool compact = false;

		public RBitMap(int w, int  h, bool compact)
		{

			bitmap = new int[w][];

			this.compact = compact;

			// determine info

			minY  = -1*(h-1)/2;
			// Centred bounds: for w = 15, minX = -7 and maxX = 7.
			minX  = -1*(w-1)/2;

			maxY  = (h-1)/2;
			maxX  = (w-1)/2;

			for (int x=0;x<w;x++)
			{
				bitmap[x] = new int[h];


				for (int y=0;y<h;y++)
					bitmap[x][y] = RBitMap.EMPTY; // EMPTY pixel	
			}
			// Order matters: the grid is drawn last, so for full symbols it overwrites the
			// finder's cells on row 0 and column 0 with grid values.
			this.addFinder();

			this.addOrientationBits();

			if (!compact)
				this.addGrids();


		} // Constructor


		public void setBit(int x, int y,int  value)
		{
			// Coordinates outside minX..maxX or minY..maxY fall outside the arrays and throw
			// IndexOutOfRangeException.
			bitmap[x+Math.Abs(minX)][y+Math.Abs(minY)] = value;
		}
		public int getMinX()
		{
			return minX;
		}
		public int getMinY()
		{
			return minY;
		}

		public int getMaxX()
		{
			return maxX;
		}
		public int getMaxY()
		{
			return maxY;
		}
		public int getValueAt(int x,int y)
		{
			return bitmap[x+Math.Abs(minX)][y+Math.Abs(minY)];
		}

		protected void addFinder()
		{

			int size = 6;
				

			if (compact)
				size = 4;

			for (int x=-1*size;x<=size;x++)
				for (int y=-1*size;y<=size;y++)
				{
					// Uses the larger of |x| and |y| (square rings). After the increment, odd
					// distances are black, so the centre (distance 1) is black and rings alternate
					// outward. With size 6, the outermost ring at distance 7 is black.
					int distance = Math.Abs(x);
					if (Math.Abs(y)>distance)
						distance = Math.Abs(y);

					distance++;

					if (distance%2==0)
						this.setBit(x,y,WHITE);
					else
						this.setBit(x,y,BLACK);

				} // end for
			

		} // addFinder


		protected void addOrientationBits()
		{

			int size = 6;
				

			if (compact)
				size = 4;


			// Marks sit just outside the finder's four corners, at ±(size+1).
			setBit(-1*size-1,-size,WHITE);
			setBit(-1*size-1,size+1,WHITE);
			setBit(-1*size,size+1,WHITE);
			setBit(size+1,size+1,WHITE);
			setBit(size+1,size,BLACK);
			setBit(size+1,size+1,WHITE);
			setBit(size+1,-1*size,BLACK);
			setBit(size+1,-1*size-1,BLACK);
			setBit(size,-1*size-1,WHITE);
			setBit(-1*size,-1*size-1,BLACK);
			setBit(-1*size-1,-1*size-1,BLACK);
			setBit(-1*size-1,-1*size,BLACK);

		} // end addOrientationBits


		protected void addGrids()
		{
			
			 for (int x=minX;x<=maxX;x++)
			 {
				 for (int y=minY;y<=maxY;y++)
				 {
					 // Cells on any row or column that is a multiple of 16 become grid cells,
					 // alternating by parity. (0,0) gives 1%2 = 1, which is BLACKGRID, and (0,1)
					 // gives WHITEGRID. For negative sums % yields -1, which also falls to
					 // BLACKGRID.
					 if (x%16==0 || y%16==0)
						 if ((x+y+1)%2==0)
						 this.setBit(x,y,RBitMap.WHITEGRID);
					 else
						 this.setBit(x,y,RBitMap.BLACKGRID);

				 } // end inner for

			 } // end for

		} // end addGrids 

		public void print()
		{
			// Rows are printed top to bottom; WHITE and EMPTY both show as ".".
			for (int y=this.getMinY();y<=this.getMaxY();y++)
			{
				Console.WriteLine("");
				for (int x=this.getMinX();x<=this.getMaxX();x++)
					if (this.getValueAt(x,y)==RBitMap.BLACK)
						Console.Write("X");
					else if (this.getValueAt(x,y)==RBitMap.WHITEGRID)
                        Console.Write("A");
					else if (this.getValueAt(x,y)== RBitMap.BLACKGRID) 
                        Console.Write("B");
					else Console.Write(".");
			}

		} // end print


		public void placeModeMessage(BitString bs,
			bool compact)
		{

			int size = 6;
				

			if (compact)
				size = 4;
		

			// calculate number of bits
			
			int bits = bs.getLength()/4;
			
			int y = (-1*size)-1 ;
			// The top row lies one cell above the finder and starts one cell right of its left
			// edge.
			int x = (-1*size) + 1;
			
			
			// Top row	 
			for (int i=0;i<bits;i++)
			{
				// The shift in x persists for all later bits of the row, so every cell after a
				// grid column moves one place right.
				if (getValueAt(x+i,y)==WHITEGRID || 
					getValueAt(x+i,y)==BLACKGRID )
					x++;
			 
				// Bits are read from the front of the string in order: top row left to right,
				// right column downward, bottom row right to left, left column upward.
				if (bs.getAndRemoveBits(1)==0)
					setBit(x+i,y,WHITE);
				else
					setBit(x+i,y,BLACK);
			}
			
			y = (-1*size) + 1;
			x = size + 1;
			
			// right column
			
			for (int i=0;i<bits;i++)
			{
				if (getValueAt(x,y+i)==WHITEGRID || 
					getValueAt(x,y+i)==BLACKGRID) 				
					y++;
			 
				if (bs.getAndRemoveBits(1)==0)
					setBit(x,y+i,WHITE);
				else
					setBit(x,y+i,BLACK);
			}
			
			y = size + 1;
			// Full symbols start the bottom row one further right. Trace with size 6 and 10 bits:
			// x = -4 covers 5 down to -4, and the x-- at the grid column 0 shifts the rest, ending
			// at -5 and skipping 0.
			x = (-1*size) + 2;
			
			if (compact)
				x = (-1*size) + 1;
			
			// bottom row
			for (int i=bits-1;i>=0;i--)
			{
				if (getValueAt(x+i,y)==WHITEGRID || 
					getValueAt(x+i,y)==BLACKGRID) 
					x--;
			 
				if (bs.getAndRemoveBits(1)==0)
					setBit(x+i,y,WHITE);
				else
					setBit(x+i,y,BLACK);
			}
			
			y = (-1*size) + 2;
			
			if (compact)
				y = (-1*size) + 1;
			
			x = (-1*size) - 1;
			
			// left column
			for (int i=bits-1;i>=0;i--)
			{
				if (getValueAt(x,y+i)==WHITEGRID || 
					getValueAt(x,y+i)==BLACKGRID) 
					y--;
			 
				if (bs.getAndRemoveBits(1)==0)
					setBit(x,y+i,WHITE);
				else
					setBit(x,y+i,BLACK);
			}
			
		} // end placeModeMessage
		
		/// <summary>
		/// Each loop fills one ring two cells thick: the top band rightward, the right band
		/// downward, the bottom band leftward and the left band upward. Each step places a pair of
		/// bits taken from the end of bs. Rings start just outside the mode message (row -size-3)
		/// and grow by 2 until they pass minY.
		/// </summary>
		public void placeDominos(BitString bs,bool compact)
		{

			int size = 6;
				

			if (compact)
				size = 4;


			int rowDown = (-1*size)-3;  // start row
			int columnLeft = (-1*size)-1; // start column
			int lastRowDown = rowDown;

			// place dominos

			while (rowDown >= minY)
			{
				lastRowDown = rowDown;
				int rowDown2 = rowDown;
				int rowDown3 = rowDown + 1;
				int columnLeft2 = columnLeft;
				// If either row of the band lands on a grid line, the pair moves up one row, and
				// lastRowDown follows so the left band later ends at the shifted row.
				if (rowDown3 % 16 == 0)
				{
					rowDown3 -= 1 ;
					rowDown2 -= 1 ;
					lastRowDown -= 1;
				}
				if (rowDown2 % 16 == 0)
				{
					rowDown2 -= 1 ;
					lastRowDown -= 1;
				}
				int columnRightMax = Math.Abs(columnLeft)+2;

				// The right edge stays symmetric with the left, plus one column when the band
				// crosses a grid column.
				if (((columnLeft2-1) % 16 == 0) || ((columnLeft2-2) % 16 == 0 ))
					columnRightMax++;

				while (columnLeft2<=columnRightMax)
				{
					// Compact symbols have no grid lines, so nothing is skipped for them.
					if (columnLeft2 % 16 != 0 || compact)
					{
						setBit(columnLeft2,rowDown3,bs.getAndRemoveBitsFILO(1));
						setBit(columnLeft2,rowDown2,bs.getAndRemoveBitsFILO(1));
					}
					columnLeft2++;
				}
				// The right band runs down to the mirror of the top band's row.
				int rowDownMax = Math.Abs(rowDown2);
				rowDown2 = rowDown3 + 1;
				columnLeft2 = Math.Abs(columnLeft)+2;  /* Put x back to columnRightMax +1 */
				int columnRight = Math.Abs(columnLeft)+1;
				if (columnRight % 16 == 0)
				{
					columnRight += 1;
					columnLeft2 += 1;
				}
				if (columnLeft2 % 16 == 0)
					columnLeft2 += 1;

				while(rowDown2 <= rowDownMax)
				{
					if (rowDown2 % 16 != 0 || compact)
					{
						setBit(columnRight,rowDown2,bs.getAndRemoveBitsFILO(1));
						setBit(columnLeft2,rowDown2,bs.getAndRemoveBitsFILO(1));
					}
					rowDown2++;
				}

				/* Place three left dominos */
				rowDown2 = Math.Abs(rowDown);
				rowDown3 = Math.Abs(rowDown+1);
				columnLeft2 = columnRight-1;
				/* If x is 0 or 15 we need to place 4 dominos */
				if (rowDown3 %16 == 0)
				{
					rowDown3 += 1;
					rowDown2 += 1;
					rowDown -= 1;
				}
				if (rowDown2 % 16 == 0)
				{
					rowDown2 += 1;
					rowDown = rowDown-1;
				}
				// The bottom band runs leftward to the mirror of columnRightMax.
				while(columnLeft2 >= -1*columnRightMax)
				{
					if (columnLeft2 % 16 != 0 || compact)
					{
						setBit(columnLeft2,rowDown3,bs.getAndRemoveBitsFILO(1));
						setBit(columnLeft2,rowDown2,bs.getAndRemoveBitsFILO(1));
					}
					columnLeft2--;
				}

				rowDown2 = rowDown3-1;
				columnLeft2 = columnLeft-2;
				columnRight = columnLeft-1;
				if (columnRight % 16 == 0)
				{
					columnRight -= 1;
					columnLeft2 -= 1;
					columnLeft -= 1;
				}
				if (columnLeft2 % 16 == 0)
				{
					columnLeft2 -= 1;
					columnLeft -= 1;
				}
				while(rowDown2 >= lastRowDown)
				{
					if (rowDown2 % 16 != 0 || compact)
					{
						setBit(columnRight,rowDown2,bs.getAndRemoveBitsFILO(1));
						setBit(columnLeft2,rowDown2,bs.getAndRemoveBitsFILO(1));
					}
					rowDown2--;
				}

				// The next ring starts two cells further out on both axes.
				rowDown -= 2;
				columnLeft -= 2;

			} // end while

			// Bits left over are only reported on the console; nothing is thrown and the method
			// returns normally.
			if (bs.getLength()>0)
				Console.WriteLine("Still "+bs.getLength()+" bit to be placed on the barcode. Try selecting another configuration.");
		}
		
	}
	
} // end namespace
