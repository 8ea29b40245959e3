using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans
{
    /// <summary>
    /// One update as the engine handles it: the package descriptor read from its XML file, where
    /// the files stand on the server and on disk, its status and the detection results.
    /// </summary>
    [Serializable]
    public partial class Update
    {
        /// <summary>
        /// Language of titles, readmes and licenses, set by the SDK from the active NLS language.
        /// </summary>
        public static string Language = "EN";

        private PackageElement package;
        private string id;
        private string title;

        public Update()
        {
            Status = UpdateStatus.NEW;
            DisplayLicense = true;
        }

        /// <summary>
        /// Reads the package descriptor from the stream of the XML file at filePath.
        /// </summary>
        public Update(string filePath, Stream xmlStream) : this()
        {
            PackageProcessor processor = new PackageProcessor();
            processor.File = filePath;
            processor.LoadFromFile(xmlStream);
            Package = processor.Package;
            // The engine builds its paths with '\', which is no separator under Mono.
            string path = filePath.Replace('\\', Path.DirectorySeparatorChar);
            FileName = Path.GetFileName(path);
            string folder = Path.GetDirectoryName(path);
            LocalPath = string.IsNullOrEmpty(folder) ? string.Empty : folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The package descriptor; setting it also sets Id and Title, which stay when the package
        /// is dropped before the update is stored.
        /// </summary>
        public PackageElement Package
        {
            get { return package; }
            set
            {
                package = value;
                if (package != null)
                {
                    id = package.Id;
                    title = GetLocalizedTitle(package);
                }
            }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Title
        {
            get { return package != null ? GetLocalizedTitle(package) : title; }
            set { title = value; }
        }

        public UpdateStatus Status { get; set; }

        public long DownloadSize => package != null ? package.DownloadSize : 0;

        public long DiskSpaceNeeded => package?.DiskSpaceNeeded != null ? package.DiskSpaceNeeded.Space : 0;

        public string Severity => package?.Severity?.Type.ToString();

        /// <summary>
        /// The package summary in the update's language, else its default language, else the first.
        /// </summary>
        public string Summary
        {
            get
            {
                TextElement[] descs = package?.Summary?.Descs;
                if (descs == null || descs.Length == 0)
                {
                    return string.Empty;
                }
                foreach (TextElement desc in descs)
                {
                    if (string.Equals(desc.Id.ToString(), Language, StringComparison.OrdinalIgnoreCase))
                    {
                        return desc.Desc;
                    }
                }
                foreach (TextElement desc in descs)
                {
                    if (desc.Id == package.Summary.Default)
                    {
                        return desc.Desc;
                    }
                }
                return descs[0].Desc;
            }
        }

        /// <summary>
        /// Folder of the update's files on disk, ending in a separator.
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// Name of the package XML file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Folder of the update's files on the server or share, ending in a separator.
        /// </summary>
        public string ServerURL { get; set; }

        public string RepositoryLocation { get; set; }

        public RepositoryTypes RepositoryType { get; set; }

        public string Source { get; set; }

        public string Category { get; set; }

        public bool DisplayLicense { get; set; }

        public string XMLSHA256 { get; set; }

        public int XMLFileSize { get; set; }

        /// <summary>
        /// Hardware id that the detection rules matched.
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// Ticks of the install time.
        /// </summary>
        public long InstallDate { get; set; }

        /// <summary>
        /// Ticks of the time the user deferred the update.
        /// </summary>
        public long DeferredDate { get; set; }

        /// <summary>
        /// Seconds the detection took, as text.
        /// </summary>
        public string CheckDuration { get; set; }

        /// <summary>
        /// Commands of the package's Install element.
        /// </summary>
        [JsonIgnore]
        public InstallCommands GetInstallCommands
        {
            get
            {
                InstallElement install = package?.Install;
                if (install == null)
                {
                    return null;
                }
                InstallCommands commands = new InstallCommands();
                commands.LocalPath = LocalPath;
                commands.Type = install.Type;
                commands.RC = install.RC ?? string.Empty;
                commands.RCfailure = install.RCfailure ?? string.Empty;
                commands.RCcancel = install.RCcancel ?? string.Empty;
                // The command installer reads Return/ReturnFail, the shell installer RC/RCFAILURE.
                bool isCmd = install.Type == InstallType.CMD;
                if (commands.RC.Length > 0)
                {
                    commands.ReturnType = isCmd ? ReturnCodeType.Return : ReturnCodeType.RC;
                }
                else if (commands.RCfailure.Length > 0)
                {
                    commands.ReturnType = isCmd ? ReturnCodeType.ReturnFail : ReturnCodeType.RCFAILURE;
                }
                CmdlineElement cmdline = PickByLanguage(install.Cmdline, c => c.Id, install.Default);
                if (cmdline != null)
                {
                    commands.InstallCommand = cmdline.Commad;
                    commands.UserContext = cmdline.UserContext;
                }
                INFCmdElement inf = PickByLanguage(install.INFCmd, c => c.Id, install.Default);
                if (inf != null)
                {
                    commands.InfFile = inf.INFfile;
                    commands.Manufacturer = inf.MFG;
                    commands.DeviceDescriptors = inf.DeviceDesc;
                }
                commands.ExtractCommand = package.ExtractCommand?.Command;
                return commands;
            }
        }

        /// <summary>
        /// Commands of the package's ManualInstall element.
        /// </summary>
        [JsonIgnore]
        public ManualInstallCommands GetManualInstallCommands
        {
            get
            {
                ManualInstallElement manual = package?.ManualInstall;
                if (manual == null)
                {
                    return null;
                }
                ManualInstallCommands commands = new ManualInstallCommands();
                commands.Type = manual.Type;
                CmdlineElement cmdline = PickByLanguage(manual.Cmdline, c => c.Id, manual.Default);
                if (cmdline != null)
                {
                    commands.ManualInstallCommand = cmdline.Commad;
                    commands.UserContext = cmdline.UserContext;
                }
                commands.ExtractCommand = package.ExtractCommand?.Command;
                return commands;
            }
        }

        /// <summary>
        /// Expands the %NAME% names of a path from a package's rules.
        /// </summary>
        public static string Substitute(string path)
        {
            return Rendavan.Util.PathExpander.substitute(path);
        }

        public ArrayList GetInstallerFiles()
        {
            return GetFiles(package?.Files?.Installers, false);
        }

        public ArrayList GetExternalFiles()
        {
            return GetFiles(package?.Files?.Externals, false);
        }

        public ArrayList GetAppIcon()
        {
            return GetFiles(package?.Files?.AppIcons, false);
        }

        public ArrayList GetLicenseFiles()
        {
            return GetFiles(package?.Files?.Licenses, true);
        }

        public ArrayList GetReadmeFiles()
        {
            return GetFiles(package?.Files?.Readmes, true);
        }

        /// <summary>
        /// The package XML file itself, checked against the catalog's hash and size.
        /// </summary>
        public ArrayList GetXmlDescriptorFile()
        {
            ArrayList files = new ArrayList();
            FileToDownloadBean bean = new FileToDownloadBean();
            bean.ServerPath = ServerURL + FileName;
            bean.LocalPath = LocalPath + FileName;
            bean.CRC = XMLSHA256;
            bean.Size = XMLFileSize;
            bean.RepositoryLocation = RepositoryLocation;
            files.Add(bean);
            return files;
        }

        /// <summary>
        /// Beans of the files of one list. For readmes and licenses only the files of the active
        /// language are taken, else those of the list's default language, else the first file.
        /// </summary>
        private ArrayList GetFiles(FileList list, bool byLanguage)
        {
            ArrayList files = new ArrayList();
            if (list == null)
            {
                return files;
            }
            ArrayList elements = new ArrayList();
            foreach (FileElement file in list)
            {
                elements.Add(file);
            }
            if (byLanguage && elements.Count > 0)
            {
                ArrayList chosen = new ArrayList();
                foreach (FileElement file in elements)
                {
                    if (string.Equals(file.Id.ToString(), Language, StringComparison.OrdinalIgnoreCase))
                    {
                        chosen.Add(file);
                    }
                }
                if (chosen.Count == 0)
                {
                    foreach (FileElement file in elements)
                    {
                        if (file.Id == list.Default)
                        {
                            chosen.Add(file);
                        }
                    }
                }
                if (chosen.Count == 0)
                {
                    chosen.Add(elements[0]);
                }
                elements = chosen;
            }
            foreach (FileElement file in elements)
            {
                FileToDownloadBean bean = new FileToDownloadBean();
                bean.ServerPath = ServerURL + file.Name;
                bean.LocalPath = LocalPath + file.Name;
                bean.CRC = file.CRC;
                bean.Size = file.Size;
                bean.RepositoryLocation = RepositoryLocation;
                files.Add(bean);
            }
            return files;
        }

        /// <summary>
        /// The element of the active language, else that of the default language, else the first.
        /// </summary>
        private static T PickByLanguage<T>(T[] items, Func<T, Telrevex.XmlPackageProcessor.Language> idOf, Telrevex.XmlPackageProcessor.Language defaultLanguage) where T : class
        {
            if (items == null || items.Length == 0)
            {
                return null;
            }
            foreach (T item in items)
            {
                if (string.Equals(idOf(item).ToString(), Language, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            foreach (T item in items)
            {
                if (idOf(item) == defaultLanguage)
                {
                    return item;
                }
            }
            return items[0];
        }

        private static string GetLocalizedTitle(PackageElement package)
        {
            DescElement[] descs = package.Title?.Descs;
            if (descs == null || descs.Length == 0)
            {
                return package.Name;
            }
            foreach (DescElement desc in descs)
            {
                if (string.Equals(desc.Id.ToString(), Language, StringComparison.OrdinalIgnoreCase))
                {
                    return desc.Value;
                }
            }
            foreach (DescElement desc in descs)
            {
                if (desc.Id == package.Title.Default)
                {
                    return desc.Value;
                }
            }
            return descs[0].Value;
        }

        public override string ToString()
        {
            return Id + " " + Title;
        }
    }
}
