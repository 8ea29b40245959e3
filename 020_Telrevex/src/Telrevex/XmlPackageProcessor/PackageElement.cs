using System;
using System.Xml.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// This is internal structure to represent a package element
	/// </summary>
	[Serializable]
	public class PackageElement : IElement
	{
		private string[] comment;
		private string id;
		private int offerOrderID;
		private RadioOptionElement offerRadio1;
		private RadioOptionElement offerRadio2;
		private string priority;
		private string name;
		private string version;
		private bool hide = false;
		private bool _requireUserInteraction = false;

		private TitleElement title;
		private SummaryElement summary;
		private DetectVersionElement detectVersion;
		private SeverityElement severity;
		private SeverityOverrideElement severityOverride;
		private VendorElement vendor;
		private ExtractCommandElement extractCommand;
		private ReleaseDateElement releaseDate;
		private DiskSpaceNeededElement diskSpaceNeeded;
		private RebootElement reboot;
		private PackageTypeElement packagetype;
		private BrandElement brand;
		private TargetAppsElement targetApps;
		private PreloadElement preload;
		private InstallElement install;
		private ManualInstallElement manualInstall;
		private URLElement url;
      private ExtrasImagesElement images;
		private UninstallElement uninstall;
		private DetectInstallElement detectInstall;
		private DependenciesElement dependencies;
		private FilesElement files;
		private PublishingInfoElement publishingInfo;
		private AppIconElement appIcon;
      private string installedVersion = string.Empty;
      public bool compatiblePackage =  false;
      public string PCDDescriptorVersion
      {
         get
         {
            // Reads the value shared by the process, not anything stored in this package.
            var instance = PCDDescriptorVersionValue.Instance;
            // Returns the stored value unchanged, null included.
            return instance.PCDDescriptorVersion != null ? instance.PCDDescriptorVersion : null;
         }
      }
      public bool Hide
		{
			get { return hide; }
			set { hide = value; }
		}
		public bool RequireUserInteraction
		{
			get { return _requireUserInteraction; }
			set { _requireUserInteraction = value; }
		}
		public string Id 
		{
			get { return this.id; }
			set { this.id = value; }
		}

		public int OfferOrderID
		{
			get { return this.offerOrderID; }
			set { this.offerOrderID = value; }
		}

		public RadioOptionElement OfferRadio1
		{
			get { return this.offerRadio1; }
			set { this.offerRadio1 = value; }
		}

		public RadioOptionElement OfferRadio2
		{
			get { return this.offerRadio2; }
			set { this.offerRadio2 = value; }
		}
		public string[] Comment 
		{
			get { return this.comment; }
			set { this.comment = value; }
		}
		public string Priority 
		{
			get { return this.priority; }
			set { this.priority = value; }
		}
		public string Name 
		{
			get { return this.name; }
			set { this.name = value; }
		}
		public string Version 
		{
			get { return this.version; }
			set { this.version = value; }
		}

      /// <summary>
      /// Left out of the XML form; it is set after detection, not read from the package file.
      /// </summary>
      [XmlIgnore]
      public string InstalledVersion
      {
         get { return installedVersion; }
         set { installedVersion = value; }
      }

      /// <summary>
      /// Gets the title for the package in the different languages
      /// </summary>
      public TitleElement  Title
		{
			get { return this.title; }
			set { this.title = value; }
		}

		public SummaryElement Summary
		{
			get { return this.summary; }
			set { this.summary = value; }
		}

		/// <summary>
		/// Gets the version detection rules
		/// </summary>
		public DetectVersionElement DetectVersion
		{
			get { return this.detectVersion; }
			set { this.detectVersion = value; }
		}

		public SeverityElement Severity
		{
			get { return this.severity; }
			set { this.severity = value; }
		}

		public SeverityOverrideElement SeverityOverride
		{
			get { return this.severityOverride; }
			set { this.severityOverride = value; }
		}

		/// <summary>
		/// Gets the vendor of this package
		/// </summary>
		public VendorElement Vendor
		{
			get { return this.vendor; }
			set { this.vendor = value; }
		}

		/// <summary>
		/// Gets the extract command
		/// </summary>
		public ExtractCommandElement ExtractCommand
		{
			get { return this.extractCommand; }
			set { this.extractCommand = value; }
		}

		/// <summary>
		/// Gets the release date of this package
		/// </summary>
		public ReleaseDateElement ReleaseDate
		{
			get { return this.releaseDate; }
			set { this.releaseDate = value; }
		}

		/// <summary>
		/// Gets the required disk space to install the package
		/// </summary>
		public DiskSpaceNeededElement DiskSpaceNeeded
		{
			get { return this.diskSpaceNeeded; }
			set { this.diskSpaceNeeded = value; }
		}

		/// <summary>
		/// Gets the reboot information of the package
		/// </summary>
		public RebootElement Reboot
		{
			get { return this.reboot; }
			set { this.reboot = value; }
		}

		/// <summary>
		/// Gets the type of the package
		/// </summary>
		public PackageTypeElement PackageType
		{
			get { return this.packagetype; }
			set { this.packagetype = value; }
		}

		/// <summary>
		/// Gets the brand information of the package
		/// </summary>
		public BrandElement Brand
		{
			get { return this.brand; }
			set { this.brand = value; }
		}

		/// <summary>
		/// Gets the target apps
		/// </summary>
		public TargetAppsElement TargetApps
		{
			get { return this.targetApps; }
			set { this.targetApps = value; }
		}

		/// <summary>
		/// Gets the preload info
		/// </summary>
		public PreloadElement Preload
		{
			get { return this.preload; }
			set { this.preload = value; }
		}

		/// <summary>
		/// Gets more info URL
		/// </summary>
		public URLElement Url
		{
			get { return this.url; }
			set { this.url = value; }
		}

      /// <summary>
      /// Gets urls for sample images
      /// </summary>
      public ExtrasImagesElement ExtrasImages
      {
         get { return this.images; }
         set { this.images = value; }
      }

      /// <summary>
      /// Gets the command to execute in order to install this package
      /// </summary>
      public InstallElement Install
		{
			get { return this.install; }
			set { this.install = value; }
		}

		/// <summary>
		/// Gets the command to execute in order to install this package manually
		/// </summary>
		public ManualInstallElement ManualInstall
		{
			get { return this.manualInstall; }
			set { this.manualInstall = value; }
		}

		/// <summary>
		/// Gets the command to execute in order to uninstall this package
		/// </summary>
		public UninstallElement Uninstall
		{
			get { return this.uninstall; }
			set { this.uninstall = value; }
		}

		/// <summary>
		/// Gets the rules to detect the install state of a given package
		/// </summary>
		public DetectInstallElement DetectInstall
		{
			get { return this.detectInstall; }
			set { this.detectInstall = value; }
		}

		/// <summary>
		/// Gets the dependecy rules
		/// </summary>
		public DependenciesElement Dependencies
		{
			get { return this.dependencies; }
			set { this.dependencies = value; }
		}

		/// <summary>
		/// Gets the file list to download and install
		/// </summary>
		public FilesElement Files
		{
			get { return this.files; }
			set { this.files = value; }
		}

		/// <summary>
		/// Gets the publishing information
		/// </summary>
		public PublishingInfoElement PublishingInfo
		{
			get { return this.publishingInfo; }
			set { this.publishingInfo = value; }
		}

		/// <summary>
		/// Gets the application icon
		/// </summary>
		public AppIconElement AppIcon
		{
			get { return this.appIcon; }
			set { this.appIcon = value; }
		}

		/// <summary>
		/// Calculates and returns the package size
		/// </summary>
		public long DownloadSize
		{
			get
			{
				long totalSize = 0;

                  // Only installer files count; Files itself must not be null or this throws.
                  if (Files.Installers != null)
				      foreach (FileElement fe in Files.Installers)
				         totalSize += fe.Size;

				return totalSize;
			}
		}

		/// <summary>
		/// Compares the listed content elements only; Id, Name, Version, Priority, Hide, Brand,
		/// PackageType, Reboot, ManualInstall, AppIcon and ExtrasImages are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			PackageElement pe = obj as PackageElement;
			bool eqFlag = false;

			if (pe != null)
				eqFlag =  object.Equals(this.Title, pe.Title) &&
					object.Equals(this.DetectVersion, pe.DetectVersion) &&
					object.Equals(this.Summary, pe.Summary) &&
					object.Equals(this.severity, pe.severity) &&
					object.Equals(this.SeverityOverride, pe.SeverityOverride) &&
					object.Equals(this.ExtractCommand, pe.ExtractCommand) &&
					object.Equals(this.Vendor, pe.Vendor) &&
					object.Equals(this.ReleaseDate, pe.ReleaseDate) &&
					object.Equals(this.Preload, pe.Preload) &&
					object.Equals(this.DiskSpaceNeeded, pe.DiskSpaceNeeded) &&
					object.Equals(this.TargetApps, pe.TargetApps) &&
					object.Equals(this.Install, pe.Install) &&
					object.Equals(this.Url, pe.Url) &&
					object.Equals(this.Uninstall, pe.Uninstall) &&
					object.Equals(this.DetectInstall, pe.DetectInstall) &&
					object.Equals(this.Dependencies, pe.Dependencies) &&
					object.Equals(this.Files, pe.Files) &&
					object.Equals(this.PublishingInfo, pe.PublishingInfo);

			return eqFlag;
		}
		public override string ToString()
		{
			return XmlEngine.GetXml(this);
         }

		/// <summary>
		/// Reference-based hash, so equal packages can hash differently and should not be used as
		/// dictionary keys by value.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region IElement Members
		public string ElementName
		{
			get { return "Package"; }
		}
		#endregion
	}
}
