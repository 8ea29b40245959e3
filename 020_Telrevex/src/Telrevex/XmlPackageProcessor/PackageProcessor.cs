using System;
using System.ComponentModel;
using System.Xml;
using System.IO;
using Telrevex.XmlPackageProcessor.Util;
using Evritra.VantageService.Utilities.LogUtil;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for PackageProcessor.
	/// </summary>
	public class PackageProcessor : System.ComponentModel.Component
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private string file;
		private string path;
		private PackageElement package;

		#region  Designer generated code
		/// <summary>
		/// The designer constructor registers this component with the container so that disposing
		/// the container disposes it too.
		/// </summary>
		public PackageProcessor(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public PackageProcessor()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Get o Set el PackageElement instance.
		/// </summary>
		public PackageElement Package
		{
			get
			{
				// A copy is returned so callers cannot change the held package without going
				// through the setter.
				return Util.Misc.Clone(package) as PackageElement;
			}
			set
			{
				// Null is rejected so that later file filling and saving always have a package to
				// work on.
				if (value == null)
				{
					throw new NullReferenceException("The package value is null");
				}

				package = Util.Misc.Clone(value) as PackageElement;
			}
		}

		/// <summary>
		/// Get or Set the Xml descriptor file name.
		/// </summary>
		public string File
		{
			get
			{
				return file;
			}
			set
			{
				if (value == null)
				{
					throw new NullReferenceException("The file name is null");
				}

				file = value;
				// Setting the file also fixes the folder that listed package files are resolved
				// against.
				this.extractPathFromFile();
			}
		}

		/// <summary>
		/// Fills the info of the package files and returns true if all of them were found.
		/// </summary>
		public bool HasRequireFiles
		{
			get
			{
				// Each read recomputes hashes and sizes for every listed file, so it touches the
				// disk every time.
				return fillFilesInfo();
			}
		}

		// Extract the path from the provided file (Example: c:\\myPath\\myDescriptor.xml ---> path = c:\\myPath)
		private void extractPathFromFile()
		{
			if (file != null)
			{
				FileInfo fi = new FileInfo(file);
				// Throws for a bare name whose directory cannot be resolved; the path is derived
				// from the file name only, not checked for existence.
				path = fi.Directory.FullName;
			}
		}

		private bool fillFilesInfo()
		{
			bool result = true;

			// The && short-circuits: once one list reports a missing file, later lists are not
			// filled at all.
			if (package.Files != null)
			{
				result = result && fillFileInfoFromList(package.Files.Installers);
				result = result && fillFileInfoFromList(package.Files.Readmes);
				result = result && fillFileInfoFromList(package.Files.Licenses);
				result = result && fillFileInfoFromList(package.Files.Externals);
                result = result && fillFileInfoFromList(package.Files.AppIcons);
            }
			return result;
		}

		private bool fillFileInfoFromList(FileList list)
		{
			bool result = true;

			if (list != null)
			{
				foreach (FileElement fe in list)
				{
					// After the first missing file, the remaining files in this list keep their
					// old hash and size.
					result = result && FillFileInfo(fe);
				}
			}
			return result;
		}

		/// <summary>
		/// On any load error the package becomes null and the error is only logged, so callers must
		/// check Package before use.
		/// </summary>
		public void LoadFromFile(Stream fsXmlFile)
		{
			if (file == null)
			{
				throw new NullReferenceException("The file name is null");
			}

			Logger.Info("Loading XML Descriptor from " + file);
			try
			{
				package = XmlEngine.LoadPackage(fsXmlFile);
				Logger.Info("XML Descriptor loaded");
			}
			catch (Exception e)
			{
				package = null;
				Logger.Error("Error loading the XML Descriptor, e:" + e.Message);
			}
		}

		/// <summary>
		/// Save the internal Package in a file.
		/// </summary>
		public void SaveToFile()
		{
			if (file == null)
			{
				throw new NullReferenceException("The file name is null");
			}

			Logger.Info("Saving XML Descriptor to " + file);
			XmlEngine.SavePackage(package, file);
			Logger.Info("XML Descriptor saved");
		}

		public bool FillFileInfo(FileElement fileElement)
		{
			if (fileElement != null && fileElement.Name != null)
			{
				// Names are joined with a backslash, e.g. folder c:\pkg and name setup.exe give
				// c:\pkg\setup.exe.
				string fileName = path + "\\" + fileElement.Name;
				if (FileManager.FileExists(fileName))
				{
					// The SHA-256 value is stored in the CRC field; hash and size are only written
					// when the file exists.
					fileElement.CRC = FileManager.GetSHA256(fileName);
					fileElement.Size = FileManager.GetSize(fileName);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Validates the XML descriptor using the given PCD schema.
		/// </summary>
		/// <param name="descriptorPath">The path to the XML descriptor (package.xml or note.xml).</param>
		/// <param name="schemaPath">The path to the PCD schema.</param>
		/// <returns>True if the descriptor is valid, false otherwise.</returns>
		public static bool ValidateDescriptor(string descriptorPath, string schemaPath)
		{
			bool isValid = false;

			// Uses XmlValidater to validate against the PCD XSD

			using (XmlTextReader descriptorXml = new XmlTextReader(descriptorPath))
			{
				// The reader is closed on leaving the using block even if validation throws.
				isValid = XmlEngine.Validate(descriptorXml, schemaPath);
			}

			return isValid;
		}
	}
}
