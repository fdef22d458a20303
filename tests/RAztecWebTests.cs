/*
 * Checks RAztecWeb by rendering it into a string through HtmlTextWriter, as a page does. One test
 * checks that rendering writes a GIF into LocalImageDirectory and emits an img tag whose src is
 * ImageHTMLPrefix followed by ImageFile, or, when both are empty, the file's full path in the
 * current folder. The other checks that rendering removes GIFs older than ImageRetainTime. Each
 * test works in a fresh temporary directory named with a Guid, so files from other runs cannot
 * affect the results.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web.UI;
using SELTANIA.RBarcode;
using Xunit;

namespace SELTANIA.RBarcode.Tests
{
	public class RAztecWebTests
	{
		static string newDirectory()
		{
			string dir = Path.Combine(Path.GetTempPath(), "raztecweb-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Renders the control as an ASP.NET page does.</summary>
		static string render(RAztecWeb web)
		{
			StringWriter html = new StringWriter();
			web.RenderControl(new HtmlTextWriter(html));
			return html.ToString();
		}

		static RAztecWeb web(string code, string dir)
		{
			RAztecWeb web = new RAztecWeb();
			web.Code = code;
			web.ModuleSize = 24;
			web.LocalImageDirectory = dir;
			return web;
		}

		[Fact]
		public void renderWritesTheGifIntoItsDirectoryAndAnImgTag()
		{
			string dir = newDirectory();
			RAztecWeb page = web("HELLO WEB", dir);
			page.ImageHTMLPrefix = "/images/";
			string html = render(page);
			// The expected markup is exact, including the two spaces before the closing slash.
			Assert.Equal("<img src=\"/images/" + page.ImageFile + "\"  />", html);
			using (Bitmap image = new Bitmap(Path.Combine(dir, page.ImageFile)))
				Assert.Equal("HELLO WEB", Reader.read(image)?.Text);

			// without a directory or a prefix: the current folder, and the file's full path
			string current = Environment.CurrentDirectory;
			// The current directory is process-wide, so it is restored in finally even when an
			// assertion fails.
			Environment.CurrentDirectory = newDirectory();
			try
			{
				page.LocalImageDirectory = "";
				page.ImageHTMLPrefix = "";
				html = render(page);
				string file = Path.Combine(Environment.CurrentDirectory, page.ImageFile);
				Assert.Equal("<img src=\"" + file + "\"  />", html);
				Assert.True(File.Exists(file));
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}
		}

		[Fact]
		public void renderDeletesGifsOlderThanTheRetainTime()
		{
			string dir = newDirectory();
			RAztecWeb first = web("FIRST", dir);
			render(first);
			string old = Path.Combine(dir, first.ImageFile);
			File.SetLastWriteTime(old, DateTime.Now.AddMinutes(-90));
			string young = Path.Combine(dir, "seltania1.gif");
			File.WriteAllText(young, "");
			File.SetLastWriteTime(young, DateTime.Now.AddMinutes(-30));

			RAztecWeb next = web("NEXT", dir);
			// A retain time of 60 falls between the two ages, so the file aged 90 minutes is
			// deleted while the one aged 30 minutes and the newly rendered GIF remain.
			next.ImageRetainTime = 60;
			render(next);
			Assert.False(File.Exists(old));
			Assert.True(File.Exists(young));
			Assert.True(File.Exists(Path.Combine(dir, next.ImageFile)));
		}
	}
}
