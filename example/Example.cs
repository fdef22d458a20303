using System;
using System.IO;
using System.Web.UI;
using System.Windows.Forms;
using SELTANIA.RBarcode;

/// <summary>
/// The library's one short example:
///   Example.exe TEXT FILE       saves the symbol (PNG, GIF or JPEG, from FILE's extension)
///   Example.exe TEXT --web DIR  renders RAztecWeb as an ASP.NET page does, writing the GIF into DIR
///   Example.exe TEXT            shows the control in a window
/// </summary>
public class Example
{
	[STAThread]
	public static void Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.WriteLine("usage: Example.exe TEXT [FILE | --web DIR]");
			return;
		}
		if (args.Length > 2 && args[1] == "--web")
		{
			RAztecWeb web = new RAztecWeb();
			web.Code = args[0];
			web.LocalImageDirectory = args[2];
			HtmlTextWriter writer = new HtmlTextWriter(Console.Out);
			web.RenderControl(writer);
			writer.WriteLine();
			writer.Flush();
			return;
		}
		RAztec aztec = new RAztec();
		aztec.Code = args[0];
		if (args.Length > 1)
		{
			aztec.ModuleSize = 24; // the canvas grows to the symbol, which stays readable under the trial mark
			string file = Path.GetFullPath(args[1]);
			string format = Path.GetExtension(file).TrimStart('.').ToUpper();
			if (format == "JPG")
				format = "JPEG";
			aztec.saveToFile(file, format);
			Console.WriteLine("wrote " + file);
			return;
		}
		Form form = new Form();
		form.Text = args[0];
		aztec.Dock = DockStyle.Fill;
		form.Controls.Add(aztec);
		Application.Run(form);
	}
}
