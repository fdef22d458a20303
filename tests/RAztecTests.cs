/*
 * Checks the RAztec control and its encoder by reading every result back with ZXing: GridAztec
 * exposes the encoded module grid for Reader.detect and Reader.decode, while drawn or saved images
 * go through Reader.read. The tests cover configuration choice and growth, error correction,
 * binary and tilde input, structured append, reader initialization, the rune's mode message,
 * appearance and the text printout. Test parallelization is off for the whole assembly because
 * printed swaps the process-wide Console.Out and the web tests change
 * Environment.CurrentDirectory, so overlapping tests would see each other's state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using SELTANIA.RBarcode;
using Xunit;
using ZXing.Aztec.Internal;
using ZXing.Common.ReedSolomon;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELTANIA.RBarcode.Tests
{
	public class RAztecTests
	{
		/// <summary>
		/// Long enough that the default symbol grows to a compact symbol with 3 layers, and that a
		/// fixed configuration overflows once AutoConfigurate is off.
		/// </summary>
		const string longText = "HELLO WORLD HELLO WORLD HELLO WORLD HELLO WORLD";

		/// <summary>
		/// Returns a GridAztec rather than an RAztec so that a test can call encode() and inspect
		/// the module grid without drawing anything.
		/// </summary>
		static GridAztec aztec(string code)
		{
			GridAztec aztec = new GridAztec();
			aztec.Code = code;
			return aztec;
		}

		[Fact]
		public void controlOnAFormPaintsTheSymbol()
		{
			RAztec shown = new RAztec();
			shown.Code = "Hello, World! 123";
			shown.ModuleSize = 24;
			shown.Dock = DockStyle.Fill;
			using (Form form = new Form())
			{
				form.Controls.Add(shown);
				form.Show();
				shown.DrawToBitmap(new Bitmap(1, 1), new Rectangle(0, 0, 1, 1)); // learns the symbol's size
				// getCurrentX and getCurrentY are only meaningful after the paint above; adding
				// Margin leaves space past the symbol's far edges, so the docked control shows all
				// of it.
				form.ClientSize = new Size(shown.getCurrentX() + shown.Margin, shown.getCurrentY() + shown.Margin);
				using (Bitmap image = new Bitmap(shown.Width, shown.Height))
				{
					shown.DrawToBitmap(image, new Rectangle(0, 0, image.Width, image.Height));
					Assert.Equal("Hello, World! 123", Reader.read(image)?.Text);
				}
			}
		}

		[Fact]
		public void saveToFileWritesEachFormatAndGrowsTheCanvasToTheSymbol()
		{
			RAztec saved = new RAztec();
			saved.Code = "A";
			saved.ModuleSize = 24; // 15 modules of 24 pixels do not fit the default 300x300
			string file = Path.Combine(Path.GetTempPath(), "raztec-save");
			string[] formats = { "PNG", "GIF", "JPEG" };
			ImageFormat[] written = { ImageFormat.Png, ImageFormat.Gif, ImageFormat.Jpeg };
			for (int i = 0; i < formats.Length; i++)
			{
				saved.saveToFile(file, formats[i]);
				using (Bitmap image = new Bitmap(file))
				{
					// Every format is written to the same path, which has no extension, so
					// matching RawFormat shows that saveToFile follows its format argument.
					Assert.Equal(written[i].Guid, image.RawFormat.Guid);
					Assert.Equal(new Size(saved.getCurrentX(), saved.getCurrentY()), image.Size);
					Assert.Equal("A", Reader.read(image)?.Text);
				}
			}
			// At 4 pixels, the 15 modules fit well inside 300x300, so the canvas keeps its default
			// size instead of shrinking to the symbol.
			saved.ModuleSize = 4;
			saved.saveToFile(file, "PNG");
			using (Bitmap image = new Bitmap(file))
				Assert.Equal(new Size(300, 300), image.Size);
			File.Delete(file);
		}

		[Fact]
		public void binaryDataReadsBackByteForByte()
		{
			GridAztec bytes = new GridAztec();
			bytes.setCodeBinary(new int[] { 72, 105, 0, 200, 255 });
			// ZXing returns each byte as one Latin-1 character, so 200 reads as È and 255 as ÿ,
			// and the zero byte survives.
			Assert.Equal("Hi\0\u00c8\u00ff", Reader.decode(bytes.encode()));

			GridAztec binary = aztec("HELLO");
			binary.Encoding = RAztec.ENC_BINARY;
			// 10-bit codewords leave room for a whole byte in the padding: a count too large reads it too
			binary.PreferredConfiguration = RAztec.CONFIGURATION_53X53;
			Assert.Equal("HELLO", Reader.decode(binary.encode()));
			binary.Code = new string('b', 40); // more than 31 bytes: the count goes in 11 more bits
			Assert.Equal(binary.Code, Reader.decode(binary.encode()));
		}

		[Fact]
		public void tildeEscapesGiveByteTildeFnc1AndEci()
		{
			// ~d065 is the byte 65 ('A') and ~~ a literal tilde; ~f is FNC1, which ZXing reports
			// as the GS character; ~e000026 is ECI 26 (UTF-8), under which the bytes 195 and 169
			// decode to é.
			GridAztec escaped = aztec("~d065~~~f~e000026~d195~d169");
			escaped.ProcessTilde = true;
			Assert.Equal("A~\u001dé", Reader.decode(escaped.encode()));
		}

		[Fact]
		public void symbolTakesPreferredConfigurationAndGrowsForMoreData()
		{
			GridAztec preferred = aztec("HELLO WORLD");
			preferred.PreferredConfiguration = RAztec.CONFIGURATION_45X45;
			AztecDetectorResult full = Reader.detect(preferred.encode());
			Assert.False(full.Compact);
			Assert.Equal(7, full.NbLayers);
			Assert.Equal("HELLO WORLD", Reader.decode(preferred.encode()));

			// With no preferred configuration, the symbol grows only as far as the data needs,
			// which for longText is a compact symbol with 3 layers.
			AztecDetectorResult grown = Reader.detect(aztec(longText).encode());
			Assert.True(grown.Compact);
			Assert.Equal(3, grown.NbLayers);
		}

		[Fact]
		public void configurationTypeLimitsGrowthToCompactOrFull()
		{
			GridAztec compact = aztec("HELLO WORLD AB");
			// By default this text lands in a full symbol; limiting the type to compact makes the
			// encoder pick a compact one, and the opposite limit turns longText's compact choice
			// into a full symbol.
			Assert.False(Reader.detect(compact.encode()).Compact);
			compact.ConfigurationType = RAztec.CONFIGURATION_COMPACT;
			Assert.True(Reader.detect(compact.encode()).Compact);

			GridAztec full = aztec(longText);
			Assert.True(Reader.detect(full.encode()).Compact);
			full.ConfigurationType = RAztec.CONFIGURATION_FULL;
			Assert.False(Reader.detect(full.encode()).Compact);
		}

		[Fact]
		public void higherErrorCorrectionLevelTakesMoreLayers()
		{
			GridAztec corrected = aztec("HELLO WORLD");
			Assert.Equal(1, Reader.detect(corrected.encode()).NbLayers);
			// A higher level leaves less room for data in each layer, so the same text needs 3
			// layers instead of 1 and still decodes.
			corrected.ErrorCorrectionLevel = 80;
			Assert.Equal(3, Reader.detect(corrected.encode()).NbLayers);
			Assert.Equal("HELLO WORLD", Reader.decode(corrected.encode()));
		}

		/// <summary>What the action writes to the console.</summary>
		static string printed(Action action)
		{
			// The previous writer is restored in finally, so an action that throws still hands
			// Console.Out back to later tests.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void tooMuchDataForAFixedConfigurationIsReported()
		{
			GridAztec fixedSize = aztec(longText);
			fixedSize.AutoConfigurate = false;
			// encode reports the overflow on the console and returns normally; an exception would
			// fail this test.
			Assert.Contains("bit to be placed on the barcode", printed(() => fixedSize.encode()));
		}

		[Fact]
		public void structuredAppendHeaderPrecedesTheData()
		{
			GridAztec part = aztec("HELLO WORLD");
			part.StructuredAppend = true;
			part.FileId = "FILE";
			part.StructuredAppendIndex = 2;
			part.StructuredAppendCounter = 3;
			// ZXing does not interpret the header: it reads it as text, " FILE " then index and count as letters
			Assert.Equal(" FILE BCHELLO WORLD", Reader.decode(part.encode()));
		}

		[Fact]
		public void readerInitializationSetsTheModeMessageFlag()
		{
			GridAztec compact = aztec("HELLO WORLD");
			int blocks = Reader.detect(compact.encode()).NbDatablocks;
			compact.ReaderInitialization = true;
			// ZXing's detector reads the flag as the top bit of the mode message's data-block
			// count, which has 6 bits in a compact symbol (+32) and 11 bits in a full one (+1024).
			Assert.Equal(blocks + 32, Reader.detect(compact.encode()).NbDatablocks);

			GridAztec full = aztec("HELLO WORLD");
			// 19x19 is a full symbol, so this half covers the full mode message, whose count field
			// is wider.
			full.PreferredConfiguration = RAztec.CONFIGURATION_19X19;
			blocks = Reader.detect(full.encode()).NbDatablocks;
			full.ReaderInitialization = true;
			Assert.Equal(blocks + 1024, Reader.detect(full.encode()).NbDatablocks);
		}

		[Fact]
		public void runeHoldsItsValueInTheModeMessage()
		{
			GridAztec rune = aztec("");
			rune.Rune = 201;
			RBitMap grid = rune.encode();
			// the 28 mode message bits, clockwise from the top left, in 4-bit words
			int[] words = new int[7];
			// The grid is addressed around its centre module. side = i / 7 walks the top row (y =
			// -5) left to right, the right column (x = 5) downward, the bottom row right to left,
			// then the left column upward, and k runs from -3 to 3, which skips the corner
			// modules. For example, i = 9 gives side 1 and k = -1, which is module (5, -1).
			for (int i = 0; i < 28; i++)
			{
				int side = i / 7, k = i % 7 - 3;
				int x = side == 0 ? k : side == 1 ? 5 : side == 2 ? -k : -5;
				int y = side == 0 ? -5 : side == 1 ? k : side == 2 ? 5 : -k;
				words[i / 4] = words[i / 4] * 2 + grid.getValueAt(x, y);
			}
			for (int i = 0; i < words.Length; i++)
				words[i] ^= 10; // a rune's mode message has every other bit inverted
			int[] read = (int[])words.Clone();
			// The 2 data words and 5 check words must form a valid Reed-Solomon codeword over the
			// Aztec parameter field, so decoding succeeds and changes no word.
			Assert.True(new ReedSolomonDecoder(GenericGF.AZTEC_PARAM).decode(words, 5));
			Assert.Equal(read, words);
			// 201 = 12 * 16 + 9: the first word holds the high nibble and the second the low
			// nibble.
			Assert.Equal(201, words[0] * 16 + words[1]);
		}

		[Fact]
		public void appearanceSetsModuleSizeMarginAndColours()
		{
			RAztec styled = new RAztec();
			styled.Code = "HELLO WORLD";
			styled.ModuleSize = 24;
			styled.Margin = 40;
			styled.BarForeColor = Color.Navy;
			styled.BarBackColor = Color.Yellow;
			// 2 * 40 + 15 * 24 = 440: the 15-module symbol plus the margin on both sides, so
			// nothing is cropped.
			styled.Size = new Size(2 * 40 + 15 * 24, 2 * 40 + 15 * 24);
			string file = Path.Combine(Path.GetTempPath(), "raztec-appearance.png");
			styled.saveToFile(file, "PNG");
			using (Bitmap image = new Bitmap(file))
			{
				Assert.Equal("HELLO WORLD", Reader.read(image).Text);
				// the finder's outer black ring starts 3 modules into the symbol, the white ring within it at 4
				Assert.Equal(Color.Yellow.ToArgb(), image.GetPixel(3, image.Height - 3).ToArgb());
				Assert.Equal(Color.Navy.ToArgb(), image.GetPixel(40 + 3 * 24, 40 + 3 * 24).ToArgb());
				// 40 + 4 * 24 - 1 = 135 is the last pixel of the black ring's module, and 136 is
				// the first pixel of the white ring, which is drawn in BarBackColor.
				Assert.Equal(Color.Navy.ToArgb(), image.GetPixel(40 + 4 * 24 - 1, 40 + 4 * 24 - 1).ToArgb());
				Assert.Equal(Color.Yellow.ToArgb(), image.GetPixel(40 + 4 * 24, 40 + 4 * 24).ToArgb());
			}
			File.Delete(file);
		}

		[Fact]
		public void printWritesOneTextRowPerSymbolRow()
		{
			RBitMap grid = aztec("HELLO WORLD").encode();
			string[] rows = printed(grid.print).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(15, rows.Length);
			// The 15x15 symbol prints as one character per module, with no margin around it.
			Assert.All(rows, row => Assert.Equal(15, row.Length));
			Assert.Equal("X.X.X.X.X", rows[7].Substring(3, 9)); // the finder's rings across the centre row
		}
	}
}
