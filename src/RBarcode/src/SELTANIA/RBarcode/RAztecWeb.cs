/*
 * Renders an Aztec barcode in an ASP.NET page. On each render it writes a GIF file to disk and
 * emits an img tag that points at it. Almost every property forwards straight to one shared RAztec
 * instance, so whatever the page sets is exactly what Render draws. Render first checks whether
 * the previous image file still exists, then removes stale generated files. It then picks or
 * reuses a file name, sizes the symbol from the control's Width and Height, saves the GIF, and
 * writes the tag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Web.UI;

namespace SELTANIA.RBarcode  {
	/// <summary>
	/// Aztec 2D-Code Barcode for .NET
	/// 
	/// This code runnes also under MONO (www.mono-project.com).
	/// 
	/// </summary>
	public class RAztecWeb : System.Web.UI.WebControls.WebControl {

    /// <summary>
    /// Access to the configuration object for more precise configurations.
    /// </summary>
    /// <returns></returns>
    public RAztec getAztec() {
      // Returns the same instance the properties forward to, so settings changed here take effect
      // at the next Render.
      return aztec;
    }

    /// <summary>
    /// Shared state for the whole control: every Appearance, Format and Data property reads and
    /// writes this object, and Render saves it to disk.
    /// </summary>
    private RAztec aztec = new RAztec();
    /// <summary>
    /// Bare file name without directory; it is reused for the URL when ImageHTMLPrefix is set.
    /// </summary>
    private string imageFile = "";
    /// <summary>
    /// Path of the last written image; an empty value means a new random name must be drawn.
    /// </summary>
    private string imagePath = "";
    private string directoryLocal = "";
    private string httpdirectory = "";
    private System.Random random = new Random();
    /// <summary>
    /// Age limit in minutes that deleteFiles applies to generated GIFs.
    /// </summary>
    private int retainTime = 30;
    
    [DescriptionAttribute("Image directory in HTML code")]
    [CategoryAttribute("Misc")]
    public string ImageHTMLPrefix {
      get { 
        // The prefix is concatenated directly with the file name, with no separator added, so it
        // must end with one itself: "/img/" plus "seltania42.gif" gives "/img/seltania42.gif".
        return httpdirectory;
      }
      set {
        httpdirectory = value;
      }     
    }
    

    [DescriptionAttribute("Delete gif file on server after X minutes")]
    [CategoryAttribute("Misc")]
    public int ImageRetainTime {
      get { 
        return retainTime;
      }
      set {
        retainTime = value;
      }     
    }

		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("Current image file")]
		[CategoryAttribute("Misc")]
		public string ImageFile {
			get {
        // Read-only; the name is only set inside Render.
        return imageFile;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("Local image directory")]
		[CategoryAttribute("Misc")]
		public string LocalImageDirectory {
			get {
        return directoryLocal;
			}
			set {
				// Used both as the save location and as the directory deleteFiles scans. When
				// empty, files go to a relative path and the scan uses the process's current
				// directory.
				directoryLocal = value;
			}
		}
		protected override void Render(
			System.Web.UI.HtmlTextWriter writer)
		{

			string src = "";

			// If the previously written file has disappeared, the path is cleared so that a fresh
			// name is drawn below.
			if (imagePath.CompareTo("")!=0)
			{   
				FileInfo fileDic = new FileInfo(imagePath);
				if (!fileDic.Exists)
					imagePath = "";
			}

			// aus Ordner da alte rauslöschen
			deleteFiles();

					
			// A new random name is chosen only when there was no earlier image or its file is
			// gone. Otherwise the same name is reused and the file is overwritten on every render.
			if (imagePath.CompareTo("")==0)
        imageFile = "seltania"+random.Next(100000)+".gif";

      // The path is rebuilt from the bare name each time, so a changed LocalImageDirectory applies
      // at once.
      imagePath = imageFile;

      if( directoryLocal.CompareTo("")!=0)
			  imagePath = Path.Combine(directoryLocal, imagePath);
			
			FileInfo file = new FileInfo(imagePath);

      // Width and Height hold doubles and are truncated to whole pixels for the symbol size.
      aztec.Size = new System.Drawing.Size((int)Width.Value, (int)Height.Value);

      Console.WriteLine(file.FullName);
			// The format string matches the ".gif" extension that the name uses and that
			// deleteFiles looks for.
			aztec.saveToFile(file.FullName,"GIF");

			
			// Image URL konstruieren

			src = file.FullName;

			// Wenn String '' dann verzeichniss default meins sonst die aucm verwenden 
			// vom verziechnis und name der dazu koppelt
			if (httpdirectory.CompareTo("")!=0)
			{
				// Without a prefix, the src is the server's full local file path.
				src = httpdirectory+imageFile;
			}

			// Zeichenfolge einfügen
				
			string url = "<img src=\""+src+"\" ";

			// The tag carries only src; no size or alt attributes are written.
			url += " />";
			writer.Write(url);


		} // render
		
    /// <summary>
    /// Deletes generated images older than retainTime minutes from the image directory. It runs on
    /// every Render, before the new image is saved.
    /// </summary>
    private void deleteFiles()
    {
      String [] files;

      // Verzeichnis bestimmen
		
      string dir = System.Environment.CurrentDirectory;

      if (directoryLocal.CompareTo("")!=0)
      {
        dir = directoryLocal;
      }

      // Every file matching this pattern is a candidate, not only ones written by this control
      // instance.
      files = System.IO.Directory.GetFiles(dir,"seltania*.gif");

      // Dateien prüfen und überalteters löschen

      for (int i=0;i<files.GetLength(0);i++)
      {
    
        FileInfo aFile = new FileInfo(files[i]);
		   
      
        // Example with retainTime 30: a file written 45 minutes ago gives now minus (write time +
        // 30) = 15, which is positive, so it is deleted. A file written 20 minutes ago gives -10
        // and is kept. The int cast truncates, so a file aged 30.5 minutes gives 0 and survives
        // until a full minute past the limit.
        int minuten = (int)DateTime.Now.Subtract(aFile.LastWriteTime.AddMinutes(retainTime)).TotalMinutes; 

  			
		   
        // Alte löschen

        if ( minuten>0 )
          System.IO.File.Delete(files[i]);
		

      } // end for
		      
	}

		
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Appearance")]
		[DescriptionAttribute("Background color of the barcode")]
		public Color BarBackColor {
			// Like all the styling and format properties below, this reads and writes the RAztec
			// directly; the control keeps no copy of its own.
			get { 
				return aztec.BarBackColor;
			}
			set {
				aztec.BarBackColor = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Appearance")]
		[DescriptionAttribute("Color of the modules (bars)")]
		public Color BarForeColor {
			get { 
				return aztec.BarForeColor;
			}
			set {
				aztec.BarForeColor = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("Aztec rune's. Deactivate with -1. If greater or equal to 0 the Aztec run will be created)")]
		[CategoryAttribute("Format")]
		public int Rune {
			get {
				return aztec.Rune;
			}
			set {
				aztec.Rune = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("use this configuration if possible")]
		public int PreferredConfiguration {
			get {
				return aztec.PreferredConfiguration;
			}
			set {
				aztec.PreferredConfiguration = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Data")]
		[DescriptionAttribute("text to be painted as barcode")]
		public string Code {
			get {
				return aztec.Code;
			}
			set {
				aztec.Code = value;
			}
		}
		/// <summary>
		/// Binary content passes straight through to the shared RAztec, like Code does.
		/// </summary>
		public int[] getCodeBinary()
		{
			return aztec.getCodeBinary();
		}
		public void setCodeBinary(int [] b)
		{
			aztec.setCodeBinary(b);
		}
		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("Margin of the barcode (also know as quite zone). The default is 20 pixels.")]
		[CategoryAttribute("Appearance")]
		public int Margin {
			get { 
				return aztec.Margin;
			}
			set {
				aztec.Margin = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("Encoding, NORMAL or BINARY")]
		public int Encoding {
			get {
				return aztec.Encoding;
			}
			set {
				aztec.Encoding = value;
			}
		}
		public string getName()
		{
			// Fixed identifier, independent of any property values.
			return "RAztecCode";
		}
		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("size (width) of the bars (module)")] 
		[CategoryAttribute("Appearance")]
		public int ModuleSize {
			get { 
				return aztec.ModuleSize;
			}
			set {
				aztec.ModuleSize = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("Error correction level (5% to 95%). Default is 23 (23%)")] 
		[CategoryAttribute("Format")]
		public int ErrorCorrectionLevel {
			get { 
				return aztec.ErrorCorrectionLevel;
			}
			set {
				aztec.ErrorCorrectionLevel = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("if true (default) the tilde character (~) will be processed")]
		public bool ProcessTilde { 
			get { 
				return aztec.ProcessTilde;
			}
			set {
				aztec.ProcessTilde = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[DescriptionAttribute("Redraw symbol. Set this property to true if you change any property of the barcode and you want to rebuild it.")]
		[CategoryAttribute("Format")]
		public bool Redraw {
			get { 
				return aztec.Redraw;
			}
			set {
				// Forwarded unchanged; any rebuild that depends on it happens inside RAztec.
				aztec.Redraw = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("Allow automatic selection of a larger configuration (than the preferred) if code is too large.")]
		public bool AutoConfigurate {
			get { 
				return aztec.AutoConfigurate;
			}
			set {
				aztec.AutoConfigurate = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute(" use this property to define which formats can be used: CONFIGURATION_ANY (any), CONFIGURATION_COMPACT (only compact formats) or CONFIGURATION_FULL (only full range formats).")]
		public int ConfigurationType {
			get { 
				return aztec.ConfigurationType;
			}
			set {
				aztec.ConfigurationType = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("Activate structured append.")]
		public bool StructuredAppend {
			get { 
				return aztec.StructuredAppend;
			}
			set {
				aztec.StructuredAppend = value;
			}
		}

		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("File id in structured append.")]
		public string FileId {
			get { 
				return aztec.FileId;
			}
			set {
				aztec.FileId = value;
			}
		}
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("Number of symbols in structured append (value 2 to 26).")]
		public int StructuredAppendCounter {
			get { 
				return aztec.StructuredAppendCounter;
			}
			set {
				aztec.StructuredAppendCounter = value;
			}
		}

		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("Current symbol in structured append (value 1 to 26).")]
		public int StructuredAppendIndex {
			get { 
				return aztec.StructuredAppendIndex;
			}
			set {
				aztec.StructuredAppendIndex = value;
			}
		}
 
		/// <summary>See HTML Attributes</summary>
		[CategoryAttribute("Format")]
		[DescriptionAttribute("Activate reader initialization bit.")]
		public bool ReaderInitialization {
			get { 
				return aztec.ReaderInitialization;
			}
			set {
				aztec.ReaderInitialization = value;
			}
		}

	}}
