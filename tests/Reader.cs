using System.Drawing;
using SELTANIA.RBarcode;
using ZXing;
using ZXing.Aztec.Internal;
using ZXing.Common;

namespace SELTANIA.RBarcode.Tests
{
	/// <summary>RAztec that hands out the module grid it encodes, as the class lets subclasses do.</summary>
	public class GridAztec : RAztec
	{
		/// <summary>
		/// encodeBitmap fills the protected bitmap field that is returned.
		/// </summary>
		public RBitMap encode()
		{
			encodeBitmap();
			return bitmap;
		}
	}

	/// <summary>Reads symbols back with ZXing.Net, the independent reader.</summary>
	public static class Reader
	{
		/// <summary>Detects the grid's symbol with ZXing's Aztec detector, three pixels a module.</summary>
		public static AztecDetectorResult detect(RBitMap grid)
		{
			// Two quiet modules on each side and 3x3 pixels per module. For example, 15 modules
			// give a 57-pixel square.
			int size = grid.getMaxX() - grid.getMinX() + 1, quiet = 2;
			BitMatrix matrix = new BitMatrix((size + 2 * quiet) * 3);
			for (int x = 0; x < matrix.Width; x++)
				for (int y = 0; y < matrix.Height; y++)
				{
					// Pixel to module: divide by 3, remove the quiet zone, and shift to centred
					// coordinates.
					int c = x / 3 - quiet + grid.getMinX(), r = y / 3 - quiet + grid.getMinY();
					// BLACKGRID counts as dark; white, grid white and EMPTY cells stay light.
					if (c >= grid.getMinX() && c <= grid.getMaxX() && r >= grid.getMinY() && r <= grid.getMaxY()
						&& (grid.getValueAt(c, r) == RBitMap.BLACK || grid.getValueAt(c, r) == RBitMap.BLACKGRID))
						matrix[x, y] = true;
				}
			return new Detector(matrix).detect();
		}

		/// <summary>Decodes the grid's symbol with ZXing's Aztec decoder.</summary>
		public static string decode(RBitMap grid)
		{
			return new Decoder().decode(detect(grid)).Text;
		}

		/// <summary>Reads the symbol in an image with ZXing's barcode reader; null when none is found.</summary>
		public static Result read(Bitmap image)
		{
			BarcodeReader reader = new BarcodeReader();
			// Only Aztec is tried, so a null result means no Aztec symbol was found.
			reader.Options.PossibleFormats = new[] { BarcodeFormat.AZTEC };
			return reader.Decode(image);
		}
	}
}
