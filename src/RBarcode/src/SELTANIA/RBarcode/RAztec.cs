/*
 * Draws text or an int array as an Aztec 2D symbol on a Windows Forms control or into an image
 * file. paint calls encodeBitmap, which can expand tilde escapes into controlChars and turns the
 * data into a BitString with encodeBytes (character sets joined by latches and shifts) or
 * encodeBytesAsBinary. It then picks a row of the configurations table that holds those bits plus
 * error correction, packs the bits into codewords, appends Reed-Solomon check words and hands the
 * mode message and data bits to an RBitMap. paint fills one square per dark module and stores the
 * symbol's far edge in currentX and currentY, which saveToFile reads to size its image. All state
 * lives in fields and is read again on every paint, so property changes take effect at the next
 * paint.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace SELTANIA.RBarcode
{
	public class RAztec : System.Windows.Forms.Control
	{
		protected bool		structuredAppend = false;
		protected string	fileId ="";
		/// <summary>
		/// Symbol count for structured append; it is written as the letter 'A' plus count minus
		/// one.
		/// </summary>
		protected int		structuredAppendCounter = 1;
		/// <summary>
		/// Position of this symbol in a structured append, written the same way as the count, so 1
		/// gives 'A'.
		/// </summary>
		protected int		structuredAppendIndex = 1;
		protected bool		readerInitialization = false;
		protected bool		processTilde = false;
		protected bool		redraw = true;

		/// <summary>
		/// Pen position in pixels; paint sets both to the symbol's far edge, and addBarWithHeight
		/// moves currentX forward.
		/// </summary>
		private int currentX = 0, currentY = 0;
		/// <summary>
		/// Pixel size of one module; paint also uses it as the module height.
		/// </summary>
		private int moduleSize = 4;
		private System.Drawing.Color barForeColor =System.Drawing.Color.Black;
		private System.Drawing.Color barBackColor =System.Drawing.Color.White;
		
		/// <summary>
		/// Pixel offset added on the left and top of the modules in paint.
		/// </summary>
		private int margin = 30;
		/// <summary>
		/// Row of configurations chosen by the last encodeBitmap; -1 until the first encode.
		/// </summary>
		protected int selectedConfiguration = -1;
		protected int	preferredConfiguration = CONFIGURATION_15X15_COMPACT;
		protected int  configurationType = CONFIGURATION_ANY;

		private Random random = new Random();
		protected bool autoConfigurate = true;
		private string code = "";
		protected int encoding = ENC_NORMAL;

		protected RBitMap bitmap = null;

		protected int[] codeBinary = null;

		/// <summary>
		/// Rune value; any value above -1 makes encodeBitmap draw a rune instead of the Code data.
		/// </summary>
		protected int rune = -1;

		/// <summary>
		/// Error correction as a percentage; encodeBitmap divides by 100 minus this value.
		/// </summary>
		protected int correctionLevel = 23;

		/// <summary>
		/// Parallel to the text after tilde processing: a non-negative entry at position i replaces
		/// character i with an ECI number or FNC1 in encodeBytes.
		/// </summary>
		protected int[] controlChars = null;

		/// <summary>
		/// Marks a position in controlChars that carries no control code.
		/// </summary>
		static private int noControlChar =-1;
		/// <summary>
		/// controlChars value for FNC1, which encodeBytes writes with a zero digit count.
		/// </summary>
		static private int fnc1Char =0;
		public static int CONFIGURATION_ANY=0;
		public static int CONFIGURATION_COMPACT=1;
		public static int CONFIGURATION_FULL=2;
		
		/// <summary>
		/// The CONFIGURATION_nXn constants are row indexes into configurations; rows 0, 2, 4 and 6
		/// are the compact ones, matching the switch in encodeBitmap.
		/// </summary>
		public static int CONFIGURATION_15X15_COMPACT=0;
		public static int CONFIGURATION_19X19=1;
		public static int CONFIGURATION_19X19_COMPACT=2;
		public static int CONFIGURATION_23X23=3;
		public static int CONFIGURATION_23X23_COMPACT=4;
		public static int CONFIGURATION_27X27=5;
		public static int CONFIGURATION_27X27_COMPACT=6;
		public static int CONFIGURATION_31X31=7;
		public static int CONFIGURATION_37X37=8;
		public static int CONFIGURATION_41X41=9;
		public static int CONFIGURATION_45X45=10;
		public static int CONFIGURATION_49X49=11;
		public static int CONFIGURATION_53X53=12;
		public static int CONFIGURATION_57X57=13;
		public static int CONFIGURATION_61X61=14;
		public static int CONFIGURATION_67X67=15;
		public static int CONFIGURATION_71X71=16;
		public static int CONFIGURATION_75X75=17;
		public static int CONFIGURATION_79X79=18;
		public static int CONFIGURATION_83X83=19;
		public static int CONFIGURATION_87X87=20;
		public static int CONFIGURATION_91X91=21;
		public static int CONFIGURATION_95X95=22;
		public static int CONFIGURATION_101X101=23;
		public static int CONFIGURATION_105X105=24;
		public static int CONFIGURATION_109X109=25;
		public static int CONFIGURATION_113X113=26;
		public static int CONFIGURATION_117X117=27;
		public static int CONFIGURATION_121X121=28;
		public static int CONFIGURATION_125X125=29;
		public static int CONFIGURATION_131X131=30;
		public static int CONFIGURATION_135X135=31;
		public static int CONFIGURATION_139X139=32;
		public static int CONFIGURATION_143X143=33;
		public static int CONFIGURATION_147X147=34;
		public static int CONFIGURATION_151X151=35;

		/// <summary>
		/// One row per symbol size: layers, width, height, codeword count, word size in bits and
		/// bit capacity, followed by three more values. Capacity equals codewords times word size,
		/// e.g. 17 × 6 = 102 in the first row and 230 × 10 = 2300 in row 12.
		/// </summary>
		static private int[][] configurations =new int[36][]
		{
			new int[]{1,15,15,17,6,102,13,12,6},
			new int[]{1,19,19,21,6,126,18,15,8},
			new int[]{2,19,19,40,6,240,40,33,19},
			new int[]{2,23,23,48,6,288,49,40,24},
			new int[]{3,23,23,51,8,408,70,57,33},
			new int[]{3,27,27,60,8,480,84,68,40},
			new int[]{4,27,27,76,8,608,110,89,53},
			new int[]{4,31,31,88,8,704,128,104,62},
			new int[]{5,37,37,120,8,960,178,144,87},
			new int[]{6,41,41,156,8,1248,232,187,114},
			new int[]{7,45,45,196,8,1568,294,236,145},
			new int[]{8,49,49,240,8,1920,362,291,179},
			new int[]{9,53,53,230,10,2300,433,348,214},
			new int[]{10,57,57,272,10,2720,516,414,256},
			new int[]{11,61,61,316,10,3160,601,482,298},
			new int[]{12,67,67,364,10,3640,691,554,343},
			new int[]{13,71,71,416,10,4160,793,636,394},
			new int[]{14,75,75,470,10,4700,896,718,446},
			new int[]{15,79,79,528,10,5280,1008,808,502},
			new int[]{16,83,83,588,10,5880,1123,900,559},
			new int[]{17,87,87,652,10,6520,1246,998,621},
			new int[]{18,91,91,720,10,7200,1378,1104,687},
			new int[]{19,95,95,790,10,7900,1511,1210,753},
			new int[]{20,101,101,864,10,8640,1653,1324,824},
			new int[]{21,105,105,940,10,9400,1801,1442,898},
			new int[]{22,109,109,1020,10,10200,1956,1566,976},
			new int[]{23,113,113,920,12,11040,2116,1694,1056},
			new int[]{24,117,117,992,12,11904,2281,1826,1138},
			new int[]{25,121,121,1066,12,12792,2452,1963,1224},
			new int[]{26,125,125,1144,12,13728,2632,2107,1314},
			new int[]{27,131,131,1224,12,14688,2818,2256,1407},
			new int[]{28,135,135,1306,12,15672,3007,2407,1501},
			new int[]{29,139,139,1392,12,16704,3205,2565,1600},
			new int[]{30,143,143,1480,12,17760,3409,2728,1702},
			new int[]{31,147,147,1570,12,18840,3616,2894,1806},
			new int[]{32,151,151,1664,12,19968,3832,3067,1914}
		};

		/// <summary>
		/// Column indexes into a configurations row.
		/// </summary>
		static private int colLayers =0;
		static private int colWidth =1;
		static private int colHeight =2;
		static private int colCodewords =3;
		static private int colWordSize =4;
		static private int colCapacity =5;


		/// <summary>
		/// Row index is the code of a character in each set, and each column holds the character
		/// value at that code, with -1 for an empty slot. For example 'A' (65) sits in the upper
		/// column of row 2, so its upper code is 2. The digit column also holds space, comma and
		/// period.
		/// </summary>
		static private int[][] charSets =new int[32][]
		{
			new int[]{0,-1,-1,-1,-1,-1},
			new int[]{1,32,32,32,13,32},
			new int[]{2,65,97,1,3338,48},
			new int[]{3,66,98,2,11808,49},
			new int[]{4,67,99,3,11296,50},
			new int[]{5,68,100,4,14880,51},
			new int[]{6,69,101,5,33,52},
			new int[]{7,70,102,6,34,53},
			new int[]{8,71,103,7,35,54},
			new int[]{9,72,104,8,36,55},
			new int[]{10,73,105,9,37,56},
			new int[]{11,74,106,10,38,57},
			new int[]{12,75,107,11,39,44},
			new int[]{13,76,108,12,40,46},
			new int[]{14,77,109,13,41,-1},
			new int[]{15,78,110,27,42,-1},
			new int[]{16,79,111,28,43,-1},
			new int[]{17,80,112,29,44,-1},
			new int[]{18,81,113,30,45,-1},
			new int[]{19,82,114,31,46,-1},
			new int[]{20,83,115,64,47,-1},
			new int[]{21,84,116,92,58,-1},
			new int[]{22,85,117,94,59,-1},
			new int[]{23,86,118,95,60,-1},
			new int[]{24,87,119,96,61,-1},
			new int[]{25,88,120,124,62,-1},
			new int[]{26,89,121,126,63,-1},
			new int[]{27,90,122,127,91,-1},
			new int[]{28,-1,-1,-1,93,-1},
			new int[]{29,-1,-1,-1,123,-1},
			new int[]{30,-1,-1,-1,125,-1},
			new int[]{31,-1,-1,-1,-1,-1}
		};//index,upperStart,lowerStart,mixedStart,punctuationStart,numericStart

		/// <summary>
		/// These values are also the charSets column indexes for each set; setBinary is only a
		/// marker and has no column.
		/// </summary>
		static private int setUpper =1;
		static private int setLower =2;
		static private int setMixed =3;
		static private int setPunct =4;
		static private int setDigit =5;
		static private int setBinary =6;

		/// <summary>
		/// Code values for latches (permanent set changes) and shifts (one character only). The
		/// ones used from the digit set are written in 4 bits, all others in 5.
		/// </summary>
		static private int latchUpperFromMixed =29;
		static private int latchUpperFromPunct =31;
		static private int latchUpperFromDigit =14;
		static private int shiftPunct =0;
		static private int shiftUpper =28;
		static private int shiftUpperFromDigit =15;
		static private int latchLower =28;
		static private int latchMixed =29;
		static private int latchDigit =30;
		static private int shiftBinary =31;
		public static int ENC_NORMAL=0;
		public static int ENC_BINARY=1;
		/// <summary>
		/// Cuts the bit string into codewords of B bits, taking B-1 data bits at a time. An
		/// all-zero chunk becomes 1 and an all-ones chunk gets a 0 appended, both without using an
		/// extra data bit; otherwise the next data bit becomes the low bit. With B = 6, 00000 gives
		/// 000001, 11111 gives 111110, and 10100 followed by 1 gives 101001. This means no codeword
		/// is all zeros or all ones.
		/// </summary>
		protected int[] createCodewords(int B, BitString bs){
			int num,i=0;
			// Every codeword uses at least B-1 input bits, so this upper bound is enough; the
			// result is copied to an array of exact length below.
			int[] c = new int[bs.getLength()/(B-1)+1] ;
			while(bs.getLength() >0){
				num = bs.getAndRemoveBits(B-1);
				if (num==0)
					num = num*2 +1;
				else if (num == Math.Pow(2, B-1)-1)
					num *=2;
				else
					num = num*2 + bs.getAndRemoveBits(1);
				c[i++]=num;
			}

			int[] d = new int[i];
			for (int j=0; j<i; j++)
				d[j]=c[j];

			return d;

		}

		/// <summary>
		/// When structured append is on, writes latch to mixed, latch to upper, a space, the fileId
		/// in upper-set codes, another space, then the index letter and the count letter. For index
		/// 1 and count 3, 'A' has code 2 and 'C' has code 4.
		/// </summary>
		protected void addStructuredAppend(BitString bs){
			if (structuredAppend){
				bs.addBits(latchMixed,5);
				bs.addBits(latchUpperFromMixed,5);
				bs.addBits(findInSet(32,setUpper),5);
				int[] fileIdCodewords = convertByteArray(fileId.ToCharArray());
				// Encoded without a header so this method does not call itself, and without
				// control characters because they belong to the main text.
				BitString fileIdBitString = encodeBytes(fileIdCodewords, setUpper, false, false);
				int length = fileIdBitString.getLength();
				for(int j=0;j<length;j++)
					bs.addBits(fileIdBitString.getAndRemoveBits(1),1);
				bs.addBits(findInSet(32,setUpper),5);
				int x = 'A';
				x = x +  structuredAppendIndex -1;
				bs.addBits(findInSet(x,setUpper),5);
				x = 'A';
				x = x +  structuredAppendCounter -1;					
				bs.addBits(findInSet(x,setUpper),5);
			}
		}

		/// <summary>
		/// Writes every input value as an 8-bit byte after a single binary shift. Lengths below 32
		/// use 5 bits. Longer lengths write 5 zero bits and then length minus 31 in 11 bits, so 40
		/// bytes give 00000 and then 9.
		/// </summary>
		protected BitString encodeBytesAsBinary(int[] ba){
			BitString bs = new BitString();
			addStructuredAppend(bs);
			bs.addBits(shiftBinary,5);
			if (ba.GetLength(0) < 32)
				bs.addBits(ba.GetLength(0),5);
			else{
				bs.addBits(0,5);
				bs.addBits(ba.GetLength(0)-31,11);
			}
			for(int i=0;i<ba.GetLength(0); i++){
				bs.addBits(ba[i],8);
			}
			return bs;
		}

		/// <summary>
		/// Turns character values into Aztec text-mode bits, starting in initialSet. For each
		/// character it keeps the current set if possible, otherwise emits a latch or shift,
		/// sometimes two in a row, and then the character's code. ba_set is the set that is active
		/// after the last character.
		/// </summary>
		protected BitString encodeBytes(int[] ba, int initialSet, bool useControlChars, bool addHeader){
			int ba_set = initialSet ;
			int c;
			BitString bs = new BitString();
			if (addHeader)
				addStructuredAppend(bs);
			for(int i=0;i<ba.GetLength(0); i++){
				c=ba[i];
				// A control position writes a punctuation shift, code 0 in 5 bits, and a 3-bit
				// digit count followed by the digits in the digit set. For ECI 26 this is count 2,
				// then '2' as 4 and '6' as 8, in 4 bits each. FNC1 writes a count of 0 and no
				// digits.
				if(controlChars != null && useControlChars && controlChars.GetLength(0)>i && controlChars[i] != noControlChar){
					if (ba_set==setDigit)
						bs.addBits(shiftPunct,4);
					else
						bs.addBits(shiftPunct,5);
					bs.addBits(0,5);
					if (controlChars[i]==fnc1Char)
						bs.addBits(0,3);
					else{
						string sNum = ""+controlChars[i];
						bs.addBits(sNum.Length,3);
						BitString num = encodeBytes(convertByteArray(sNum.ToCharArray()), setDigit, false, false);
						int length = num.getLength();
						for(int j=0;j<length;j++)
							bs.addBits(num.getAndRemoveBits(1),1);
					}
				}else{
					int new_set=ba_set;
					int letter=findInSet(c,ba_set);
					int shift=-1;
					int shift1=-1;
					int next=-1;
					// Look-ahead: if this character and the next one can both be written in the
					// digit set, switch to digits even when the current set also holds the
					// character.
					if (i<ba.GetLength(0)-1)
						if (ba_set != setDigit && findInSet(c,setDigit)>=0 && findInSet(ba[i+1],setDigit)>=0)
							{
								next = setDigit;
								letter = -1;
							}
					// The character is not in the current set, so choose a target set and the
					// shift or latch codes that reach it. shift1 is a second 5-bit code, used when
					// the first step has to go through the upper set.
					if (letter == -1){
						if (next == -1)
							next = findCharSet(c);
						// Not in any set: write a binary shift for one byte. From the digit set,
						// latch to upper first, because this binary shift is a 5-bit code.
						if (next == -1){
							next = setBinary;
							shift = shiftBinary;
							if (ba_set==setDigit){
								shift = latchUpperFromDigit;
								shift1=shiftBinary;
								new_set=setUpper;
							}
						}
						
						// A punctuation shift applies to one character, so new_set stays the same
						// and the encoder returns to ba_set afterwards.
						if (next==setPunct)
							shift=shiftPunct;
		
						if (next==setMixed){
							shift=latchMixed;
							if (ba_set == setPunct){
								shift = latchUpperFromPunct;
								shift1 = latchMixed;
							}
							if (ba_set == setDigit){
								shift = latchUpperFromDigit;
								shift1 = latchMixed;
							}
							new_set=setMixed;
						}
		
						if (next==setUpper){
							if (ba_set == setPunct){
								shift = latchUpperFromPunct;
								new_set=setUpper;
							}
							// From digits, shift to upper for a single character if one of the
							// next two characters is digit-like (0-9, period, comma or space);
							// otherwise latch to upper.
							if (ba_set == setDigit){
								bool hasNumeric=false;
								if (i<ba.GetLength(0)-1)
									if ((ba[i+1]>=48 && ba[i+1]<=57) || ba[i+1]==46 || ba[i+1]==44 || ba[i+1]==32)
										hasNumeric = true;
								if (i<ba.GetLength(0)-2)
									if ((ba[i+2]>=48 && ba[i+2]<=57) || ba[i+2]==46 || ba[i+2]==44 || ba[i+2]==32)
										hasNumeric = true;
								shift = shiftUpperFromDigit;
								if (hasNumeric)
									shift = shiftUpperFromDigit;
								else{
									shift = latchUpperFromDigit;
									new_set=setUpper;
								}
							}
							if (ba_set == setLower)
								shift = shiftUpper;
							if (ba_set == setMixed){
								shift = latchUpperFromMixed;
								new_set=setUpper;
							}
						}

						if (next == setLower){
							if (ba_set == setPunct){
								shift = latchUpperFromPunct;
								shift1 = latchLower;
							}
							if (ba_set == setDigit){
								shift = latchUpperFromDigit;
								shift1 = latchLower;
							}
							if (ba_set == setUpper)
								shift = latchLower;
							if (ba_set == setMixed)
								shift = latchLower;
							new_set=setLower;
						}

						if (next == setDigit){
							if (ba_set == setUpper)
								shift = latchDigit;
							if (ba_set == setLower)
								shift = latchDigit;
							if (ba_set == setMixed){
								shift = latchUpperFromMixed;
								shift1 = latchDigit;
							}
							new_set=setDigit;
						}
					}

					// The character was found in the current set, so the target set is the current
					// one.
					if (next == -1)
						next = ba_set;
					if (letter == -1){
						if (next == setBinary)
							letter = c;
						else
							letter = findInSet(c,next);
					}
					// The shift width depends on the set in effect before the switch: digit codes
					// are 4 bits wide.
					if (shift != -1){
						if (ba_set == setDigit)
							bs.addBits(shift, 4);
						else
							bs.addBits(shift, 5);
					}
					if (shift1 != -1)
						bs.addBits(shift1, 5);

					// Binary output is a 5-bit length of 1 followed by the byte. For example, byte
					// 200 from upper gives 31, 1 and 200, which is 18 bits.
					if (next == setBinary){
						bs.addBits(1,5);
						bs.addBits(letter,8);
					}else{
						if (next == setDigit)
							bs.addBits(letter,4);
						else
							bs.addBits(letter,5);
					}
					ba_set=new_set;
				}
			}
			return bs;
		}

		/// <summary>
		/// Returns the first set whose column matches c, scanning the rows in order and checking
		/// upper, lower, mixed, punctuation and digit within each row; returns -1 if c is in none.
		/// </summary>
		protected int findCharSet (int c){
			for (int i = 0; i<charSets.GetLength(0); i++){
				if (charSets[i][setUpper]==c)
					return setUpper;
				if (charSets[i][setLower]==c)
					return setLower;
				if (charSets[i][setMixed]==c)
					return setMixed;
				if (charSets[i][setPunct]==c)
					return setPunct;
				if (charSets[i][setDigit]==c)
					return setDigit;
			}
			return -1;
		}
		/// <summary>
		/// Returns the code (column 0) of c within one set, or -1 if that set does not hold it.
		/// </summary>
		protected int findInSet (int c, int set){
			for (int i = 0; i<charSets.GetLength(0); i++)
			{
				if (charSets[i][set]==c)
					return charSets[i][0];
			}
			return -1;
		}

		/// <summary>
		/// Draws a bar w pixels wide only when black is true, but always moves currentX by w, so
		/// white bars leave a gap.
		/// </summary>
		protected void addBarWithHeight (System.Drawing.Graphics g, int w, bool black, int Y, int Height){
			if (black)
				g.FillRectangle(new SolidBrush(barForeColor),new RectangleF(currentX,Y,w,Height));
			currentX+=w;
		}

		/// <summary>
		/// patternBars gives each bar's width in modules ('1' to '8'), and 'b' in patternColor at
		/// the same position makes it dark; any other width character draws nothing and does not
		/// move the pen.
		/// </summary>
		protected void paintCharWithHeight (System.Drawing.Graphics g, string patternColor,string patternBars, int Y, int Height){
			char c,p;
			for (int i=0; i<patternColor.Length;i++)
				{
				c = patternColor[i];
				p = patternBars[i];
				if (p=='1')
					addBarWithHeight(g,moduleSize,c=='b',Y,Height);
				if (p=='2')
					addBarWithHeight(g,moduleSize*2,c=='b',Y,Height);
				if (p=='3')
					addBarWithHeight(g,moduleSize*3,c=='b',Y,Height);
				if (p=='4')
					addBarWithHeight(g,moduleSize*4,c=='b',Y,Height);
				if (p=='5')
					addBarWithHeight(g,moduleSize*5,c=='b',Y,Height);
				if (p=='6')
					addBarWithHeight(g,moduleSize*6,c=='b',Y,Height);
				if (p=='7')
					addBarWithHeight(g,moduleSize*7,c=='b',Y,Height);
				if (p=='8')
					addBarWithHeight(g,moduleSize*8,c=='b',Y,Height);
				}
		}

		/// <summary>
		/// Multiplication in GF(gf) through log tables: add the logs modulo gf-1 and look up the
		/// antilog. A zero operand returns 0, so log[0] is never used.
		/// </summary>
		private int mult(int p,int q, int[] alog, int[] log, int gf)
		{
			int result;
			if (p==0 || q==0)	result=0;
			else 
				result=alog[(log[p]+log[q])%(gf-1)];
			return result;
		}

		/// <summary>
		/// Computes nc Reed-Solomon check words for the nd data words in wd and stores them in
		/// wd[nd..nd+nc-1]. wd needs at least nd+nc+1 slots, because the loop reads wd[nd+nc] as
		/// the value shifted in.
		/// </summary>
		protected void ReedSolomon(int[] wd, int nd, int nc, int gf, int pp)
		{
			int i,j,lead;
			int[] gPoly;
			int[] log = new int[gf];
			int[] aLog = new int[gf];
			log[0]=1-gf;
			aLog[0]=1;
			// Antilog table: each power of 2 is doubled and reduced by XOR with pp when it reaches
			// gf, so pp acts as the field's reduction polynomial.
			for (i=1; i<gf; i++)
			{
				aLog[i]=aLog[i-1]*2;
				if (aLog[i]>=gf)
					aLog[i]=aLog[i] ^ pp;
				log[aLog[i]]=i;
			}

			gPoly = new int[nc+1];
			for (i=1; i<=nc; i++)
				gPoly[i]=0;
			gPoly[0]=1;

			// Builds the generator as the product of (x - aLog[i]) for i = 1..nc; in GF(2^m)
			// subtraction is XOR.
			for (i=1; i<=nc; i++)
			{
				gPoly[i]=gPoly[i-1];
				for (j=i-1; j>=1; j--) 
					gPoly[j]=gPoly[j-1]^mult(gPoly[j],aLog[i],aLog, log, gf);
				gPoly[0]=mult(gPoly[0],aLog[i],aLog, log, gf);
			}
			for(i=nd;i<=nd+nc;i++) wd[i]=0;
			// Polynomial division as a shift register: each data word XORed with the current top
			// remainder is multiplied into the generator, and the remainder moves down one slot.
			for (i=0; i<nd; i++)
			{
				lead=wd[nd]^wd[i];
				for (j=0; j<nc; j++)
					wd[nd+j]=wd[nd+j+1]^mult(lead,gPoly[nc-j-1], aLog, log, gf) ;
			}
		}

		/// <summary>
		/// Same division as the overload above, but with a generator polynomial passed in by the
		/// caller instead of one built here.
		/// </summary>
		protected void ReedSolomon (int []wd, int nd, int nc, int gf, int pp, int[] polyGenerator)
		{
			int i,j,lead;
			int[] log, aLog;

			log = new int[gf];
			aLog = new int[gf];
			log[0]=1-gf;
			aLog[0]=1;
			for (i=1; i<gf; i++)
			{
				aLog[i]=aLog[i-1]*2;
				if (aLog[i]>=gf)
					aLog[i]=aLog[i] ^ pp;
				log[aLog[i]]=i;
			}
			for(i=nd;i<=nd+nc;i++) wd[i]=0;
			for (i=0; i<nd; i++)
			{
				lead=wd[nd]^wd[i];
				for (j=0; j<nc; j++)
					wd[nd+j]=wd[nd+j+1]^mult(lead,polyGenerator[nc-j-1], aLog, log, gf) ;
			}
		}

		/// <summary>
		/// Widens each char to its UTF-16 code value; encodeBinary writes these values as 8 bits
		/// each.
		/// </summary>
		protected int[] convertByteArray(char[] ba){
			int[] r = new int[ba.GetLength(0)];
			for (int i=0; i<ba.GetLength(0); i++)
				r[i]=ba[i];
			return r;
		}

		protected void encodeBitmap(){

			// Rune mode: a fixed 14 × 14 compact grid that holds only the mode message carrying
			// the rune value.
			if (rune>-1){
				bitmap = new RBitMap(14,14, true);
				BitString bs = getModeMessage(0,0,true, rune);
				bitmap.placeModeMessage(bs, true);
				return;
			}

			BitString bitString = null;
			string cod = Code;
			// Cleared so that control codes from an earlier paint are not applied when tilde
			// processing is off.
			controlChars = null;
			if (processTilde)
				cod = processEncodings(cod);
			// codeBinary, if set, is used instead of the text, and control characters are then
			// ignored.
			if (encoding == ENC_BINARY){
				if (codeBinary == null)
					bitString = encodeBytesAsBinary(convertByteArray(cod.ToCharArray()));
				else
					bitString = encodeBytesAsBinary(codeBinary);
			}else{
				if (codeBinary == null)
					bitString = encodeBytes(convertByteArray(cod.ToCharArray()), setUpper, true, true);
				else
					bitString = encodeBytes(codeBinary, setUpper, false, true);
			}

			// Estimated bits needed with error correction. For 120 data bits at level 23:
			// ceil(12000/77) = 156, and the margin is ceil(300/77) = 4 words. At word size 6 that
			// is 156 + 24 = 180 bits, above row 0's capacity of 102.
			int correction = (int)System.Math.Ceiling(bitString.getLength()*100.0/(100-correctionLevel));
			double safeMargin = 3.0 * 100.0 ; //adition corrections
			int safeMarginBits = (int)System.Math.Ceiling(safeMargin/(100-correctionLevel)) ;

			selectedConfiguration = preferredConfiguration;
			if (selectedConfiguration < 0)
				selectedConfiguration = 0;
			// The search starts at the preferred row and takes the first row allowed by
			// configurationType that is large enough. In the example, row 1 (126) is too small and
			// row 2 (240) is picked. The margin is always scaled by the preferred row's word size.
			// If no row fits, the preferred row is kept.
			if (autoConfigurate && configurations[selectedConfiguration][colCapacity] < correction+safeMarginBits*configurations[selectedConfiguration][colWordSize] )
			{
				bool compact;
				for(int i=preferredConfiguration;i<configurations.GetLength(0);i++){
			switch (i){
						case 0:
						case 2:
						case 4:
						case 6:
						compact = true;
						break;
						default:
						compact = false;
						break;
					}
					
					if (configurationType==CONFIGURATION_ANY ||
						(configurationType==CONFIGURATION_COMPACT && compact == true) ||
						(configurationType==CONFIGURATION_FULL && compact == false) )
					if (configurations[i][colCapacity] >= correction+safeMarginBits*configurations[selectedConfiguration][colWordSize]){
						selectedConfiguration = i;
						break;
					}
				}		
			}

			int word_size = configurations[selectedConfiguration][colWordSize];
			int[] codewords = createCodewords(word_size, bitString);
			// All remaining codeword slots become check words; this is clamped at zero when the
			// data already fills the symbol.
			int checkCodewords = configurations[selectedConfiguration][colCodewords] - codewords.GetLength(0) ;
			if (checkCodewords < 0)
				checkCodewords = 0;
			// The extra final slot is the work slot that ReedSolomon needs; it is not written to
			// dominoBits.
			int[] codewords_full = new int[codewords.GetLength(0) + checkCodewords + 1 ];
			int j;
			for (j=0; j < codewords.GetLength(0) ; j++)
				codewords_full[j] = codewords[j];
			// Reduction polynomial for the field of size 2^word_size; 67 covers the 6-bit word
			// size.
			int rs = 67;
			if (word_size == 8)
				rs = 301;
			if (word_size == 10)
				rs = 1033;
			if (word_size == 12)
				rs = 4201;

			if (checkCodewords > 0)
				ReedSolomon (codewords_full, codewords.GetLength(0),checkCodewords, (int) Math.Pow(2,word_size),rs);
			BitString dominoBits = new BitString();
			for (j=0; j < codewords_full.GetLength(0)-1; j++)
				dominoBits.addBits( codewords_full[j],word_size);
			BitString modebits;
			bool cmp = selectedConfiguration == CONFIGURATION_15X15_COMPACT || 
						selectedConfiguration == CONFIGURATION_19X19_COMPACT || 
						selectedConfiguration == CONFIGURATION_23X23_COMPACT || 
						selectedConfiguration == CONFIGURATION_27X27_COMPACT;
			bitmap = new RBitMap(configurations[selectedConfiguration][colWidth],configurations[selectedConfiguration][colHeight], cmp);
			// The mode message records the layers and the number of data codewords (not counting
			// check words), so a reader can separate data from check words.
			modebits = getModeMessage(configurations[selectedConfiguration][colLayers], codewords.GetLength(0),cmp, rune);

			bitmap.placeModeMessage(modebits,cmp);
			bitmap.placeDominos(dominoBits,cmp);
		}

		/// <summary>
		/// Compact: 2 bits of layers-1 and 6 bits of count-1, split into 2 nibbles with 5 check
		/// nibbles over GF(16), 28 bits in all. Full: 5 + 11 bits, 4 nibbles and 6 checks, 40 bits.
		/// Rune: the 8-bit rune is protected like compact, and each nibble is XORed with 1010. For
		/// 2 layers and 24 codewords the compact nibbles are 0101 and 0111.
		/// </summary>
		protected BitString getModeMessage (int layers, int codewords, bool compact, int rune){
			BitString message = new BitString();
			if (rune > -1)
			{
				message.addBits(rune,8);
				int[] des = new int[8];
				des[0] = message.getAndRemoveBits(4);
				des[1] = message.getAndRemoveBits(4);
				ReedSolomon (des, 2,5, 16,19);
				for (int j=0; j<7; j++)
					message.addBits(des[j]^10,4);
			}
			else if (compact){
				message.addBits(layers-1,2);
				int cod = codewords-1;
				// Reader initialization raises the count field by 32 (1024 in full mode), but only
				// if the count is below that value.
				if (readerInitialization && cod < 32)
					cod +=32;
				message.addBits(cod,6);
				int[] des = new int[8];
				des[0] = message.getAndRemoveBits(4);
				des[1] = message.getAndRemoveBits(4);
				ReedSolomon (des, 2,5, 16,19);
				for (int j=0; j<7; j++)
					message.addBits(des[j],4);
			}else{
				message.addBits(layers-1,5);
				int cod = codewords-1;
				if (readerInitialization && cod < 1024)
					cod +=1024;
				message.addBits(cod,11);
				int[] des = new int[11];
				des[0] = message.getAndRemoveBits(4);
				des[1] = message.getAndRemoveBits(4);
				des[2] = message.getAndRemoveBits(4);
				des[3] = message.getAndRemoveBits(4);
				ReedSolomon (des, 4,6, 16,19);
				for (int j=0; j<10; j++)
					message.addBits(des[j],4);
			}
			return message;
		}

		/// <summary>
		/// paint clears the surface itself with BarBackColor, so the base background fill is
		/// skipped.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{
			// leave empty
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			paint(e.Graphics);
		}

		/// <summary>
		/// Encodes again on every call, clears with the background color and draws a fixed text
		/// line at the top left before drawing the modules.
		/// </summary>
		public void paint (System.Drawing.Graphics g){


			encodeBitmap();
			g.Clear(BarBackColor);

			g.DrawString("Register at www.barcode-vendor.example",new Font(new FontFamily("Arial"),10), new SolidBrush(BarForeColor) , (float)0,(float)0 );

			// Module (c, r) goes to pixel (c + getMaxX) × moduleSize plus Margin, so a column
			// equal to -getMaxX lands at Margin. With getMaxX 7 and module size 4, columns -7 to 7
			// cover 60 pixels.
			for (int rr,ry,r,c=bitmap.getMinX(); c<=bitmap.getMaxX(); c++){
				for (r=bitmap.getMinY(); r<=bitmap.getMaxY(); r++){
					rr=(c+bitmap.getMaxX())*moduleSize;
					ry=(r+bitmap.getMaxY())*moduleSize;
					if (bitmap.getValueAt(c,r)==RBitMap.BLACK
						|| bitmap.getValueAt(c,r)==RBitMap.BLACKGRID)
						g.FillRectangle(new SolidBrush(barForeColor),Margin+rr, Margin+ry, moduleSize, moduleSize );
				}
			}

			// Far edge of the symbol, e.g. 30 + 15 × 4 = 90. Both edges use getMaxX, so the symbol
			// is drawn as a square.
			currentX=Margin + (bitmap.getMaxX()*2+1)*moduleSize;
			currentY=Margin + (bitmap.getMaxX()*2+1)*moduleSize;

			// Random.Next returns values up to int.MaxValue, so the red label near the center
			// appears on about half of the paints.
			int rand = random.Next();
			if (rand < 1073741823)
			g.DrawString("D"+"E"+"M"+"O",new Font(new FontFamily("Arial"),10), new SolidBrush(Color.Red) , (float)(Margin+(currentX-Margin)/2),(float)(Margin+(currentY-Margin)/2) );

		}
		/// <summary>
		/// Values from the most recent paint; saveToFile uses them to size the image.
		/// </summary>
		public int getCurrentX(){
			return currentX;
		}
		public int getCurrentY(){
			return currentY;
		}
		[Category("Appearance"), Description("Background color of the barcode")   ]
		public Color BarBackColor
		{
			set { 
				barBackColor = value;
			}
			get { 
				return barBackColor;
			}
		}
		[Category("Appearance"),        Description("Color of the modules (bars)")   ]
		public Color BarForeColor
		{
			set { 
				barForeColor = value;
			}
			get { 
				return barForeColor;
			}
		}

		[Category("Format"),        Description("Aztec rune's. Deactivate with -1. If greater or equal to 0 the Aztec run will be created)")   ]
		public int Rune
		{
			set { 
				rune = value;
			}
			get {
				return rune;
			}
		}

		/// <summary>
		/// Row index into configurations; it is also the first row the automatic search tries.
		/// </summary>
		[Category("Format"),        Description("use this configuration if possible")   ]
		public int PreferredConfiguration
		{
			set { 
				preferredConfiguration = value;
			}
			get { 
				return preferredConfiguration;
			}
		}

		[Category("Data"),        Description("text to be painted as barcode")   ]
		public String Code
		{
			get { 
				return code;
			}
			set
			{ 
				code = value;
			}
		}

		public int[] getCodeBinary()
		{
			return codeBinary;
		}

		/// <summary>
		/// When set, this array is encoded instead of Code; it stays in effect until it is set to
		/// null.
		/// </summary>
		public void setCodeBinary(int[] binary)
		{
			codeBinary = binary;
		}


		[Category("Appearance"),        Description("Margin of the barcode (also know as quite zone). The default is 20 pixels.") ]
		public int Margin
		{
			get { 
				return margin;
			}
			set
			{ 
				margin = value;
			}
		}

		[Category("Format"),        Description("Encoding, NORMAL or BINARY")   ]
		public int Encoding
		{
			set { 
				encoding = value;
			}
			get { 
				return encoding;
			}
		}
		public String getName(){
			return "RAztecCode";
		}

		[Category("Appearance"), Description("size (width) of the bars (module)")   ]
		public int ModuleSize
		{
			get { 
				return moduleSize;
			}
			set
			{ 
				moduleSize = value;
			}
		}

		/// <summary>
		/// Used as 100 minus this value in a denominator, so it must stay below 100.
		/// </summary>
		[Category("Format"),  Description("Error correction level (5% to 95%). Default is 23 (23%)")   ]
		public int ErrorCorrectionLevel
		{
			set { 
				correctionLevel = value;
			}
			get { 
				return correctionLevel;
			}
		}

		[Category("Format"),  Description("if true (default) the tilde character (~) will be processed") ]
		public bool ProcessTilde
		{
			set { 
				processTilde = value;
			}
			get { 
				return processTilde;
			}
		}

		[Category("Format"),  Description("Redraw symbol. Set this property to true if you change any property of the barcode and you want to rebuild it." ) ]
		public bool Redraw
		{
			set { 
				redraw = value;
			}
			get { 
				return redraw;
			}
		}

		[Category("Format"),  Description("Allow automatic selection of a larger configuration (than the preferred) if code is too large." ) ]
		public bool AutoConfigurate
		{
			set { 
				autoConfigurate = value;
			}
			get { 
				return autoConfigurate;
			}
		}
		/// <summary>
		/// Compared with CONFIGURATION_ANY, CONFIGURATION_COMPACT and CONFIGURATION_FULL during the
		/// automatic size search.
		/// </summary>
		[Category("Format"),  Description(" use this property to define which formats can be used: CONFIGURATION_ANY (any), CONFIGURATION_COMPACT (only compact formats) or CONFIGURATION_FULL (only full range formats)." ) ]
		public int ConfigurationType
		{
			set { 
				configurationType = value;
			}
			get { 
				return configurationType;
			}
		}

		[Category("Format"),  Description("Activate structured append." ) ]
		public bool StructuredAppend
		{
			set { 
				structuredAppend = value;
			}
			get { 
				return structuredAppend;
			}
		}
		[Category("Format"),  Description("File id in structured append." ) ]
		public string FileId
		{
			set { 
				fileId = value;
			}
			get { 
				return fileId;
			}
		}

		[Category("Format"),  Description("Number of symbols in structured append (value 2 to 26)." ) ]
		public int StructuredAppendCounter
		{
			set { 
				structuredAppendCounter = value;
			}
			get { 
				return structuredAppendCounter;
			}
		}

		[Category("Format"),  Description("Current symbol in structured append (value 1 to 26)." ) ]
		public int StructuredAppendIndex
		{
			set { 
				structuredAppendIndex = value;
			}
			get { 
				return structuredAppendIndex;
			}
		}

		[Category("Format"),  Description("Activate reader initialization bit." ) ]
		public bool ReaderInitialization
		{
			set { 
				readerInitialization = value;
			}
			get { 
				return readerInitialization;
			}
		}

		/// <summary>
		/// Paints once at the control size (300 × 300 if either side is zero) to learn the symbol's
		/// extent, then paints again into a larger image if the symbol did not fit. Only "JPEG",
		/// "GIF" and "PNG" are written; any other string saves nothing but still returns true.
		/// </summary>
		public bool saveToFile(string filename, string fformat){

			if ( this.Size.Width == 0)
				this.Size = new System.Drawing.Size(300,300);
			if ( this.Size.Height == 0)
				  this.Size = new System.Drawing.Size(300,300);
			
			Bitmap image = new Bitmap(this.Size.Width, this.Size.Height);
			Graphics g =  Graphics.FromImage(image);
			this.paint(g);

			if (this.Size.Width < currentX || this.Size.Height < currentY){

				image = new Bitmap(currentX, currentY);
				g =  Graphics.FromImage(image);
				this.paint(g);
			}

			if (fformat == "JPEG") image.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
			if (fformat == "GIF") image.Save(filename, System.Drawing.Imaging.ImageFormat.Gif);
			if (fformat == "PNG") image.Save(filename, System.Drawing.Imaging.ImageFormat.Png);

		return true;
		}

		/// <summary>
		/// Expands tilde escapes: "~~" becomes '~', and "~d" with 3 digits becomes that character,
		/// capped at 255, so "~d065" is 'A'. "~f" and "~e" with 6 digits each become a '0'
		/// placeholder, and the matching controlChars entry holds FNC1 or the ECI number. A tilde
		/// with any other following character is dropped, and that character is kept.
		/// </summary>
		private string processEncodings(string s){
			int i;
			string s2="";
			// Output is never longer than input, so controlChars indexed by output position always
			// fits.
			controlChars = new int[s.Length];
			for (i=0; i < controlChars.GetLength(0); i++)
				controlChars[i]=noControlChar;
			int c=0;
			int len = s.Length;
			for (i=0; i<len; i++){
				c=s[i];
				if ( c==126 ){
					if (i<len-1){
						char next = s[i+1];
						if (next=='~'){
							s2+='~';
							i ++;
						}else{
							if ((next == 'e' || next == 'E') && i < len -7){
								string num = s.Substring(i+2, 6);
								int ne = 0;
								try{
									ne = Convert.ToInt32(num);
								}catch(System.Exception e){
									// A failed parse stores 0, which encodeBytes treats as
									// fnc1Char.
									ne = 0;
									Console.WriteLine(e.Message);
								}
								// Moves past 'e' and the six digits; the loop's own increment then
								// moves past the tilde's position, so "~e000026" takes up all 8
								// characters.
								i +=7;
								s2 += "0";
								controlChars[s2.Length-1] = ne;
							}else{
								if ((next == 'f' || next == 'F') && i < len-1){
									s2 += "0";
									controlChars[s2.Length-1] = fnc1Char;
									i++;
								}else{
									if ((next == 'd' || next == 'D') && i < len-4){
										string num = s.Substring(i+2, 3);
										int ne = 0;
										try{
											ne = Convert.ToInt32(num);
										}catch(System.Exception e){
											ne = 0;
											Console.WriteLine(e.Message);
										}
										if (ne > 255)
											ne = 255;
										s2 += (char)ne;
										i +=4;
									}
								}
							}
						}			
					}
				}else{
					s2 += (char)c;
				}
			}
			return s2;
		}
	}

}
