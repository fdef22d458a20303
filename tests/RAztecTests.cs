using System;
using System.Drawing;
using System.IO;
using SELTANIA.RBarcode;
using Xunit;
using ZXing.Aztec.Internal;
using ZXing.Common.ReedSolomon;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELTANIA.RBarcode.Tests
{
	public class RAztecTests
	{
		const string longText = "HELLO WORLD HELLO WORLD HELLO WORLD HELLO WORLD";

		static GridAztec aztec(string code)
		{
			GridAztec aztec = new GridAztec();
			aztec.Code = code;
			return aztec;
		}

		[Fact]
		public void tildeEscapesGiveByteTildeFnc1AndEci()
		{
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

			AztecDetectorResult grown = Reader.detect(aztec(longText).encode());
			Assert.True(grown.Compact);
			Assert.Equal(3, grown.NbLayers);
		}

		[Fact]
		public void configurationTypeLimitsGrowthToCompactOrFull()
		{
			GridAztec compact = aztec("HELLO WORLD AB");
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
			corrected.ErrorCorrectionLevel = 80;
			Assert.Equal(3, Reader.detect(corrected.encode()).NbLayers);
			Assert.Equal("HELLO WORLD", Reader.decode(corrected.encode()));
		}

		[Fact]
		public void tooMuchDataForAFixedConfigurationIsReported()
		{
			GridAztec fixedSize = aztec(longText);
			fixedSize.AutoConfigurate = false;
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				fixedSize.encode();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("bit to be placed on the barcode", output.ToString());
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
			Assert.Equal(blocks + 32, Reader.detect(compact.encode()).NbDatablocks);

			GridAztec full = aztec("HELLO WORLD");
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
			Assert.True(new ReedSolomonDecoder(GenericGF.AZTEC_PARAM).decode(words, 5));
			Assert.Equal(read, words);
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
			styled.Size = new Size(2 * 40 + 15 * 24, 2 * 40 + 15 * 24);
			string file = Path.Combine(Path.GetTempPath(), "raztec-appearance.png");
			styled.saveToFile(file, "PNG");
			using (Bitmap image = new Bitmap(file))
			{
				Assert.Equal("HELLO WORLD", Reader.read(image).Text);
				// the finder's outer black ring starts 3 modules into the symbol, the white ring within it at 4
				Assert.Equal(Color.Yellow.ToArgb(), image.GetPixel(3, image.Height - 3).ToArgb());
				Assert.Equal(Color.Navy.ToArgb(), image.GetPixel(40 + 3 * 24, 40 + 3 * 24).ToArgb());
				Assert.Equal(Color.Navy.ToArgb(), image.GetPixel(40 + 4 * 24 - 1, 40 + 4 * 24 - 1).ToArgb());
				Assert.Equal(Color.Yellow.ToArgb(), image.GetPixel(40 + 4 * 24, 40 + 4 * 24).ToArgb());
			}
			File.Delete(file);
		}
	}
}
