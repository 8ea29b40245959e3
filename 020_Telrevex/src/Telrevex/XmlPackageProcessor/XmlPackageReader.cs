using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using Evritra.VantageService.Utilities;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Package XML File Reader: builds the PackageElement model from the XML form that
	/// XmlPackageWriter writes.
	/// </summary>
	internal class XmlPackageReader
	{
		/// <summary>
		/// Reads the Package element of the document. A document without one, or a rule element
		/// that is not known, throws InvalidPackageException.
		/// </summary>
		public static PackageElement Load(XmlReader input)
		{
			LogUtil.Logger.Info("Reading XML Descriptor");

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(input);

			XmlElement root = doc.DocumentElement;
			if (root == null || root.Name != "Package")
				throw new InvalidPackageException("The descriptor has no Package element");

			PackageElement package = new PackageElement();
			package.Comment = comments(root);
			package.Name = root.GetAttribute("name");
			package.Id = root.GetAttribute("id");
			package.Version = root.GetAttribute("version");
			package.Priority = attr(root, "priority");
			package.Hide = flag(root, "hide");
			package.RequireUserInteraction = flag(root, "requireUserInteraction");

			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
					continue;

				switch (e.Name)
				{
					case "Title":
						package.Title = new TitleElement { Default = lang(attr(e, "default")), Descs = readDescs(e) };
						break;
					case "Summary":
						package.Summary = new SummaryElement { Default = lang(attr(e, "default")), Descs = readTexts(e) };
						break;
					case "URL":
						package.Url = new URLElement { Default = lang(attr(e, "default")), Descs = readUrlTexts(e) };
						break;
					case "ExtrasImages":
						package.ExtrasImages = new ExtrasImagesElement { Default = lang(attr(e, "default")), ImageFiles = readFiles(e).ToArray() };
						break;
					case "DetectVersion":
						package.DetectVersion = readDetectVersion(e);
						break;
					case "Severity":
						package.Severity = new SeverityElement { Type = parse<SeverityType>(attr(e, "type")), SeverityOverridecomment = comments(e.NextSibling, true) };
						break;
					case "SeverityOverride":
						package.SeverityOverride = new SeverityOverrideElement { Type = parse<SeverityType>(attr(e, "type")), Rule = readEnclosedRule(e) };
						break;
					case "Vendor":
						package.Vendor = new VendorElement { VendorValue = e.InnerText };
						break;
					case "ExtractCommand":
						package.ExtractCommand = new ExtractCommandElement { Command = e.InnerText };
						break;
					case "ReleaseDate":
						package.ReleaseDate = new ReleaseDateElement { Date = date(e.InnerText) };
						break;
					case "DiskSpaceNeeded":
						package.DiskSpaceNeeded = new DiskSpaceNeededElement { Space = long.Parse(e.InnerText.Trim(), CultureInfo.InvariantCulture) };
						break;
					case "Reboot":
						package.Reboot = new RebootElement { Type = parse<RebootType>(attr(e, "type")) };
						break;
					case "PackageType":
						package.PackageType = new PackageTypeElement { Type = parse<PackageType>(attr(e, "type") ?? e.InnerText) };
						break;
					case "Brand":
						package.Brand = new BrandElement { Type = parse<Brand>(attr(e, "type") ?? e.InnerText) };
						break;
					case "TargetApps":
						package.TargetApps = new TargetAppsElement { Names = texts(e, "Name") };
						break;
					case "Preload":
						package.Preload = new PreloadElement { Comment = e.InnerText };
						break;
					case "Install":
						package.Install = new InstallElement
						{
							RC = attr(e, "rc"),
							RCfailure = attr(e, "rcfailure"),
							RCcancel = attr(e, "rccancel") ?? "",
							Type = parse<InstallType>(attr(e, "type")),
							Default = lang(attr(e, "default")),
							Cmdline = readCmdlines(e),
							INFCmd = readINFCmds(e)
						};
						break;
					case "ManualInstall":
						package.ManualInstall = new ManualInstallElement { Type = parse<ManualInstallType>(attr(e, "type")), Default = lang(attr(e, "default")), Cmdline = readCmdlines(e) };
						break;
					case "Uninstall":
						package.Uninstall = new UninstallElement
						{
							RC = attr(e, "rc"),
							Type = parse<UninstallType>(attr(e, "type")),
							Default = attr(e, "default") == null ? Language.NULLTYPE : lang(attr(e, "default")),
							Cmdline = readCmdlines(e),
							PNPID = texts(e, "PnPID"),
							Command = texts(e, "Command")
						};
						break;
					case "DetectInstall":
						package.DetectInstall = new DetectInstallElement { Comment = comments(e), Rule = readEnclosedRule(e) };
						break;
					case "Dependencies":
						package.Dependencies = new DependenciesElement { Comment = comments(e), Rule = readEnclosedRule(e) };
						break;
					case "Files":
						package.Files = readFilesElement(e);
						break;
					case "PublishingInfo":
						package.PublishingInfo = readPublishingInfo(e);
						break;
				}
			}

			LogUtil.Logger.Info("XML Descriptor read");
			return package;
		}

		#region Package children

		private static DetectVersionElement readDetectVersion(XmlElement e)
		{
			DetectVersionElement dv = new DetectVersionElement();
			dv.Type = parse<DetectVersionType>(attr(e, "type"));
			dv.ShowFlag = flag(e, "show");

			List<DetectFileVersionElement> files = new List<DetectFileVersionElement>();
			List<DetectInfVersionElement> infs = new List<DetectInfVersionElement>();
			List<DetectRegistryVersionElement> regs = new List<DetectRegistryVersionElement>();
			List<DetectServiceVersionElement> services = new List<DetectServiceVersionElement>();
			foreach (XmlElement c in children(e, null))
			{
				switch (c.Name)
				{
					case "File":
						files.Add(new DetectFileVersionElement { Redirect = attr(c, "redirect"), FilePath = c.InnerText });
						break;
					case "_PnPID":
						infs.Add(new DetectInfVersionElement { PnPID = c.InnerText });
						break;
					case "Registry":
						regs.Add(new DetectRegistryVersionElement { Redirect = attr(c, "redirect"), Key = text(c, "Key"), ValueName = text(c, "ValueName") });
						break;
					case "ServiceName":
						services.Add(new DetectServiceVersionElement { ServiceName = c.InnerText });
						break;
				}
			}
			dv.DetectFileVersion = files.ToArray();
			dv.DetectInfVersion = infs.ToArray();
			dv.DetectRegistryVersion = regs.ToArray();
			dv.DetectServiceVersion = services.ToArray();
			return dv;
		}

		private static FilesElement readFilesElement(XmlElement e)
		{
			FilesElement files = new FilesElement();
			foreach (XmlElement c in children(e, null))
			{
				FileListType type;
				if (!Enum.TryParse(c.Name, out type))
					continue;

				FileList list = new FileList(type, readFiles(c).ToArray());
				if (attr(c, "default") != null)
					list.Default = lang(attr(c, "default"));

				switch (type)
				{
					case FileListType.Installer: files.Installers = list; break;
					case FileListType.Readme: files.Readmes = list; break;
					case FileListType.License: files.Licenses = list; break;
					case FileListType.External: files.Externals = list; break;
					case FileListType.AppIcon: files.AppIcons = list; break;
				}
			}
			return files;
		}

		private static List<FileElement> readFiles(XmlElement e)
		{
			List<FileElement> files = new List<FileElement>();
			foreach (XmlElement c in children(e, "File"))
			{
				FileElement fe = new FileElement();
				if (attr(c, "id") != null)
					fe.Id = lang(attr(c, "id"));
				fe.Name = text(c, "Name");
				fe.CRC = text(c, "CRC");
				string size = text(c, "Size");
				fe.Size = string.IsNullOrEmpty(size) ? -1 : long.Parse(size.Trim(), CultureInfo.InvariantCulture);
				if (fe.CRC != null && size != null)
					fe.IsExist = RMLicenseCRCSizeType.Exist;
				else if (fe.CRC != null)
					fe.IsExist = RMLicenseCRCSizeType.CRCExist;
				else if (size != null)
					fe.IsExist = RMLicenseCRCSizeType.SizeExist;
				else
					fe.IsExist = RMLicenseCRCSizeType.None;
				files.Add(fe);
			}
			return files;
		}

		private static PublishingInfoElement readPublishingInfo(XmlElement e)
		{
			PublishingInfoElement pi = new PublishingInfoElement();
			XmlElement mtms = e["MTMs"], oss = e["OSs"], langs = e["OSLangs"];
			pi.MTMs = mtms == null ? new string[0] : texts(mtms, "MTM");
			pi.OSs = oss == null ? new string[0] : texts(oss, "OS");
			pi.OSLangs = langs == null ? new Language[0] : Array.ConvertAll(texts(langs, "OSLang"), lang);
			return pi;
		}

		private static DescElement[] readDescs(XmlElement e)
		{
			return children(e, "Desc").ConvertAll(c => new DescElement { Id = lang(attr(c, "id")), Value = c.InnerText }).ToArray();
		}

		private static TextElement[] readTexts(XmlElement e)
		{
			return children(e, "Desc").ConvertAll(c => new TextElement { Id = lang(attr(c, "id")), Desc = c.InnerText }).ToArray();
		}

		private static UrlTextElement[] readUrlTexts(XmlElement e)
		{
			return children(e, "Desc").ConvertAll(c => new UrlTextElement { Id = lang(attr(c, "id")), Desc = c.InnerText }).ToArray();
		}

		private static CmdlineElement[] readCmdlines(XmlElement e)
		{
			List<XmlElement> cmds = children(e, "Cmdline");
			if (cmds.Count == 0)
				return null;
			return cmds.ConvertAll(c => new CmdlineElement { Id = lang(attr(c, "id")), Commad = c.InnerText, UserContext = attr(c, "context") == "user" }).ToArray();
		}

		private static INFCmdElement[] readINFCmds(XmlElement e)
		{
			List<XmlElement> infs = children(e, "INFCmd");
			if (infs.Count == 0)
				return null;
			return infs.ConvertAll(c => new INFCmdElement { Id = lang(attr(c, "id")), INFfile = text(c, "INFfile"), MFG = text(c, "Mfg"), DeviceDesc = texts(c, "DeviceDesc") }).ToArray();
		}

		#endregion

		#region Rules

		/// <summary>
		/// The rule under DetectInstall, Dependencies or SeverityOverride: a single And/Or/Not is
		/// the rule itself; method elements given directly are held by a RequireElement.
		/// </summary>
		private static LogicalElement readEnclosedRule(XmlElement e)
		{
			List<XmlElement> rules = children(e, null);
			if (rules.Count == 1 && readRule(rules[0]) is LogicalElement single && !(single is RequireElement))
				return single;

			RequireElement require = new RequireElement();
			foreach (XmlElement c in rules)
				require.Rules.Add(readRule(c));
			return require;
		}

		public static IRule readRule(XmlElement e)
		{
			string[] comment = comments(e);
			switch (e.Name)
			{
				case "And":
				case "Or":
				case "Not":
					LogicalElement logical = e.Name == "And" ? new AndElement() : e.Name == "Or" ? (LogicalElement)new OrElement() : new NotElement();
					logical.Comment = comment;
					foreach (XmlElement c in children(e, null))
						logical.Rules.Add(readRule(c));
					return logical;
				case "_AddRemovePrograms":
					return new _AddRemoveProgramsElement { Comment = comment, Id = texts(e, "Id") };
				case "_Bios":
					return new _BiosElement { Comment = comment, Level = texts(e, "Level") };
				case "_BiosDate":
					return new _BiosDateElement { Comment = comment, Date = Array.ConvertAll(texts(e, "Date"), date) };
				case "_Coreq":
					return new _CoreqElement { Comment = comment, Name = attr(e, "name"), Level = text(e, "Level"), Version = text(e, "Version") };
				case "_Driver":
					string driverDate = text(e, "Date");
					return new _DriverElement
					{
						Comment = comment,
						ServiceName = text(e, "ServiceName"),
						File = text(e, "File"),
						HardwareID = texts(e, "HardwareID"),
						HasDate = driverDate != null,
						Date = driverDate == null ? DateTime.MinValue : date(driverDate),
						Level = text(e, "Level"),
						Version = text(e, "Version")
					};
				case "_EmbeddedControllerVersion":
					return new _EmbeddedControllerVersionElement { Comment = comment, Level = nullIfEmpty(texts(e, "Level")), Version = nullIfEmpty(texts(e, "Version")) };
				case "_Firmware":
					return new _FirmwareElement { Comment = comment, Version = text(e, "Version"), HardwareIDs = texts(e, "HardwareID"), HexToDecimal = flag(e, "hexToDecimal") };
				case "_WindowsBuildVersion":
					return new _WindowsBuildVersionElement { Comment = comment, Level = nullIfEmpty(texts(e, "Level")), Version = nullIfEmpty(texts(e, "Version")) };
				case "_ExternalDetection":
					return new _ExternalDetectionElement { Comment = comment, RC = attr(e, "rc"), Value = e.InnerText };
				case "_FileDate":
					return readFileDate(e, comment);
				case "_FileVersion":
					return new _FileVersionElement { Comment = comment, File = text(e, "File"), Level = text(e, "Level"), Version = text(e, "Version") };
				case "_FileExists":
					return new _FileExistsElement { Comment = comment, File = e.InnerText };
				case "_FreeSpace":
					return new _FreeSpaceElement { Comment = comment, DiskSpace = text(e, "Space"), OperatorFS = text(e, "Operator") };
				case "_HDD":
					return new _HDDElement { Comment = comment, Model = text(e, "Model"), Level = nullIfEmpty(texts(e, "Level")), Version = nullIfEmpty(texts(e, "Version")) };
				case "_Ioctl":
					return new _IoctlElement
					{
						Comment = comment,
						Devices = children(e, "Device").ConvertAll(c => new DeviceElement
						{
							Type = parse<DeviceType>(attr(c, "type")),
							HasIndex = attr(c, "index") != null,
							Index = attr(c, "index") == null ? 0 : int.Parse(attr(c, "index"), CultureInfo.InvariantCulture),
							Parameter = c.InnerText
						}).ToArray()
					};
				case "_MemDetect":
					return new _MemDetectElement { Comment = comment, Memory = text(e, "Size"), OperatorMD = text(e, "Operator") };
				case "_OpticalDriveDetection":
					return new _OpticalDriveDetectionElement { Comment = comment, DriveType = nullIfEmpty(texts(e, "Type")), DeviceName = nullIfEmpty(texts(e, "DeviceName")) };
				case "_CPUAddressWidth":
					return new _CPUElement { Comment = comment, CPUTypes = texts(e, "AddressWidth") };
				case "_OS":
					return new _OSElement { Comment = comment, OsNames = texts(e, "OS") };
				case "_OSLang":
					return new _OSLangElement { Comment = comment, Langs = Array.ConvertAll(texts(e, "Lang"), lang) };
				case "_OSNLang":
					return new _OSNLangElement { Comment = comment, Langs = texts(e, "Lang") };
				case "_PnPID":
					return new _PnPIDElement { Comment = comment, PnPId = e.InnerText };
				case "_RegistryKey":
					return new _RegistryKeyElement { Comment = comment, Key = texts(e, "Key") };
				case "_RegistryKeyValue":
					return new _RegistryKeyValueElement
					{
						Comment = comment,
						Type = parse<KeyType>(attr(e, "type")),
						Key = text(e, "Key"),
						KeyName = text(e, "KeyName"),
						KeyValue = text(e, "KeyValue"),
						Level = text(e, "Level"),
						Version = text(e, "Version")
					};
				case "_SupportedSystems":
					return new _SupportedSystemsElement { Comment = comment, System = texts(e, "System") };
				case "_SystemVendor":
					return new _SystemVendorElement { Comment = comment, Name = texts(e, "Name") };
				default:
					throw new InvalidPackageException(e.Name + " is not a valid rule element");
			}
		}

		/// <summary>
		/// Date holds "d1" or "d1, d2" (operator BT), TimeZone holds "z1" or "z1, z2".
		/// </summary>
		private static _FileDateElement readFileDate(XmlElement e, string[] comment)
		{
			XmlElement d = e["Date"];
			string[] dates = d == null ? new string[0] : d.InnerText.Split(',');
			string[] zones = d == null || attr(d, "TimeZone") == null ? new string[0] : attr(d, "TimeZone").Split(',');
			short[] tz = new short[Math.Max(dates.Length, 1)];
			for (int i = 0; i < zones.Length && i < tz.Length; i++)
				tz[i] = short.Parse(zones[i].Trim(), CultureInfo.InvariantCulture);
			return new _FileDateElement
			{
				Comment = comment,
				File = text(e, "File"),
				Date = Array.ConvertAll(dates, date),
				TimeZone = tz,
				OperatorDT = text(e, "Operator")
			};
		}

		#endregion

		#region some auxiliary methods

		private static List<XmlElement> children(XmlElement e, string name)
		{
			List<XmlElement> list = new List<XmlElement>();
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n is XmlElement && (name == null || n.Name == name))
					list.Add((XmlElement)n);
			}
			return list;
		}

		private static string[] texts(XmlElement e, string name)
		{
			return children(e, name).ConvertAll(c => c.InnerText).ToArray();
		}

		private static string text(XmlElement e, string name)
		{
			XmlElement c = e[name];
			return c == null ? null : c.InnerText;
		}

		private static string[] nullIfEmpty(string[] values)
		{
			return values.Length == 0 ? null : values;
		}

		private static string attr(XmlElement e, string name)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : null;
		}

		private static bool flag(XmlElement e, string name)
		{
			bool value;
			return bool.TryParse(attr(e, name), out value) && value;
		}

		private static Language lang(string value)
		{
			return value == null ? Language.EN : parse<Language>(value);
		}

		/// <summary>
		/// An enum value given by number or by name (any case); a missing value is the default.
		/// </summary>
		private static T parse<T>(string value) where T : struct
		{
			if (string.IsNullOrEmpty(value))
				return default(T);
			T result;
			// The exact name first: some enums hold names that differ only in case (CMD and cmd).
			if (!Enum.TryParse(value.Trim(), false, out result) && !Enum.TryParse(value.Trim(), true, out result))
				throw new InvalidPackageException("'" + value + "' is not a valid " + typeof(T).Name);
			return result;
		}

		private static DateTime date(string value)
		{
			return DateTime.Parse(value.Trim(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The comments written just before the element (or, when following is set, just after a
		/// node), in document order; null when there are none.
		/// </summary>
		private static string[] comments(XmlNode node, bool following = false)
		{
			List<string> list = new List<string>();
			XmlNode n = following ? node : node.PreviousSibling;
			while (n != null && (n is XmlComment || n is XmlWhitespace))
			{
				if (n is XmlComment)
					list.Add(n.Value);
				n = following ? n.NextSibling : n.PreviousSibling;
			}
			if (!following)
				list.Reverse();
			return list.Count == 0 ? null : list.ToArray();
		}

		#endregion
	}
}
