/*
 * Holds bits as a string of '0' and '1' characters. Bits are appended most significant first. They
 * are read back as integers either from the front (first in, first out) or from the back.
 */
using System;

namespace SELTANIA.RBarcode {

	/// <summary>
	/// Manipulating a string of bits de/encoding
	/// </summary>
	public class BitString
	{
		protected string value = "";

		public BitString()
		{
		}

		/// <summary>
		/// Appends the low `bits` bits of valueI, highest bit first, by testing each power of two.
		/// For example, addBits(5,4) appends "0101".
		/// </summary>
		public void addBits(int valueI,int bits)
		{
			for (int i=bits-1;i>=0;i--)
			{
				// Addiereren

				if ( (valueI & (int)Math.Pow(2, i) ) == 0   )
					value  += "0";
				else
					value += "1";

			}

		} // addBits

		public void concatenate(BitString bs)
		{
			value +=bs.value;
		}

		public int getLength()
		{
			return value.Length;
		}

		public int getAndRemoveBits(int  bits)
		{

			// On an empty string this returns 1 and leaves the value unchanged.
			if (value.Length==0)
				return 1;

			string check = "";

			// Get first bits from the value.
			if (bits<value.Length)
			{
				check = value.Substring(0,bits);
				value = value.Substring(bits);

			}
			else 
			{
				check = value;
				value = "";


                // When fewer bits remain than were asked for, the result is padded on the right
                // with '1'. For example, "10" read with bits=4 becomes "1011", which is 11.
                for (; check.Length < bits; )
					check+="1";

			}

			return convertStringToInt(check);

		} // getAndRemoveBits

		public int getAndRemoveBitsFILO(int bits)
		{

			// Unlike getAndRemoveBits, this returns 0 on an empty string and never pads. A short
			// remainder is converted as it stands.
			if (value.Length==0)
				return 0;

			string check = "";

			// Get last bits from the value.

			if (bits<value.Length)
			{
				check = value.Substring(value.Length-bits);
				value = value.Substring(0,value.Length-bits);
			}
			else 
			{
				check = value;
				value = "";
			}

			return convertStringToInt(check);

		} // getAndRemoveBitsFILO

		private int convertStringToInt(string check)
		{
			return Convert.ToInt32(check,2);
		}

	}
	
} // end namespace
