using System;
using System.CodeDom;
using System.Xml;

using Evritra.VantageService.Utilities;

namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Package XML File Writer.
    /// </summary>
	internal class XmlPackageWriter
	{
		//version information contoller
		private static PCDDescriptorVersionValue pcd;
		/// <summary>
		/// These flags are static and shared by every call. pcd is set only by writePackage, and
		/// writeSeverity reads it, so writePackage must run first.
		/// </summary>
		private static bool canChange = false;
		private static bool hasOr = false;
        private static bool hasCpu = false;
        private static bool hasOther = false;
        private static bool hasFileExists = false;
		#region Pubic writing methods

		/// <summary>
		/// Write the whole document of PCD
		/// </summary>
		/// <param name="package">A Package element contains all fields can be saved in an xml file</param>
		/// <param name="writer">XmlTextWriter points to the file to be saved</param>
		public static void Write(PackageElement package,XmlTextWriter writer)
		{
            LogUtil.Logger.Info("Saving XML Descriptor");

			writer.WriteStartDocument();

			writePackage(package, writer);

			writer.WriteEndDocument();

            LogUtil.Logger.Info("XML Descriptor saved");
		}

		#region

		/// <summary>
		/// Write the Package element with XmlTextWriter.
		/// </summary>
		/// <param name="package">The Package element in the XML file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writePackage(PackageElement package,XmlTextWriter writer)
		{
			//descriptor version confirm

			pcd = PCDDescriptorVersionValue.Instance;

			//the info to be saved must not be null.
			if(package != null)
			{
                LogUtil.Logger.Info("Writing Package Element");

				//comment.
				if(package.Comment != null)
				{
					// Package comments are written before the Package start tag, at document
					// level.
					foreach(string str in package.Comment)
						writer.WriteComment(str);
				}

				//start the Package node.
				writer.WriteStartElement("Package");
				//packge name attribute.
				writer.WriteAttributeString("name", package.Name);
				//package id attribute.

				// When you numbering mini-descriptor name, you should write id to lower case. Or will cause the failure of morphing
				writer.WriteAttributeString("id",package.Id.ToLower());

                // The priority attribute is written only for descriptor 230X, accepted in either
                // case, and it precedes version.
                if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
                {
                    writer.WriteAttributeString("priority", package.Priority);
                }
                //package version attribute.
                writer.WriteAttributeString("version", package.Version);

                //204 PCD descriptor
                if (pcd.PCDDescriptorVersion != "230X" && pcd.PCDDescriptorVersion != "230x")
                {
                    //package hide attribute.
                    writer.WriteAttributeString("hide", package.Hide.ToString());

                    //pcd descriptor version.
                    writer.WriteAttributeString("pcdDescriptor", "0" + pcd.PCDDescriptorVersion.ToString());
                }
                //package RequireUserInteraction attribute.
                writer.WriteAttributeString("requireUserInteraction", package.RequireUserInteraction.ToString());
				//write the title element.
				writeTitle(package.Title,writer);
				//write the detectversion element.
				writeDetectVersion(package.DetectVersion,writer);
				//write the summary element.
				writeSummary(package.Summary,writer);
                //V300
                if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
                {
                    //write the url element.
                    writeURL(package.Url, writer);
                    //write the extrasImages element.
                    writeExtrasImages(package.ExtrasImages, writer);
                }
				//write the severity element.
				writeSeverity(package.Severity,writer,package.SeverityOverride);
                //write the severity override element.
                writeSeverityOverride(package.SeverityOverride, writer);
				//write the vendor element.
                if (package.Vendor.VendorValue.Trim().Length > 0)
                {
                    // This is reached only when the vendor text is not blank after trimming.
                    // package.Vendor and its VendorValue must be non-null, because the check
                    // dereferences both.
                    writeVendor(package.Vendor, writer);
                }
				//write the extractCMD element.
				writeExtractCommand(package.ExtractCommand,writer);

				//write the release date element.
				if(package.ReleaseDate.Date.ToString().Length > 0)
				{
					writeReleaseDate(package.ReleaseDate,writer);
				}

				if(package.DiskSpaceNeeded.Space.ToString().Length > 0)
				{
					writeDiskSpaceNeeded(package.DiskSpaceNeeded,writer);
				}
				// Reboot is written for every version, in this position between DiskSpaceNeeded
				// and TargetApps.
				writeReboot(package.Reboot,writer);
				//write the target applications elements.
				writeTargetApps(package.TargetApps,writer);
				//write the preload element.
				writePreload(package.Preload,writer);
				// Install, ManualInstall and Uninstall are written only for versions 230, 200 and
				// 231. The match is exact, so 230X and every other value omit them.
				if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "200" || pcd.PCDDescriptorVersion == "231")
				{
					//write the install element.
					writeInstall(package.Install,writer);
					//write the other install element.
					writeManualInstall(package.ManualInstall,writer);
					//write the Uninstall element.
					writeUnistall(package.Uninstall,writer);
				}
				//write the detect install element.
				writeDetectInstall(package.DetectInstall,writer);
				//write the dependencies element.
				writeDependencies(package.Dependencies,writer);
				//write the files element.
				writeFiles(package.Files,writer);

				//write the PubulishingInfo element.
				writePublishingInfo(package.PublishingInfo,writer);

				//end the package node.
				writer.WriteEndElement();
			}

		}

		/// <summary>
		/// Write the Title element with XmlTextWriter.
		/// </summary>
		/// <param name="title">The Title element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeTitle(TitleElement title,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(title != null)
			{
                LogUtil.Logger.Info("Writing Title Element");

				//Write the Title node.
				writer.WriteStartElement(title.ElementName);

				//the title's node has an attribute named default.
				writer.WriteAttributeString("default",title.Default.ToString());

				//save the writing information.
				foreach(DescElement desc in title.Descs)
				{
					//write the Desc node.
					writer.WriteStartElement("Desc");
					//the Desc node has an attribute id.
					writer.WriteAttributeString("id",desc.Id.ToString());
					//write the value of the Desc node.
					writer.WriteString(desc.Value);
					//End writing Desc element.
					writer.WriteEndElement();
				}
				//End writing title element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the DetectVersion element with XmlTextWriter.
		/// </summary>
		/// <param name="detectVersion">The DetectVersion element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeDetectVersion(DetectVersionElement detectVersion,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(detectVersion != null)
			{
				// DetectVersion is written only when at least one of its three lists is non-empty.
				// All three arrays must be non-null for this check.
				if(detectVersion.DetectFileVersion.Length > 0 || detectVersion.DetectInfVersion.Length > 0 || detectVersion.DetectRegistryVersion.Length > 0)
				{
                    LogUtil.Logger.Info("Writing DetectVersion Element");

					//Write the DetectVersion node.
					writer.WriteStartElement(detectVersion.ElementName);

					//the DetectVersion's node has an attribute named type.
					writer.WriteAttributeString("type",detectVersion.Type.ToString());

					// The type attribute picks which single kind of child is written. A type with
					// no case writes an empty DetectVersion element.
					switch(detectVersion.Type)
					{
					case DetectVersionType.File:

						for(int index = 0;index < detectVersion.DetectFileVersion.Length;index++)
						{
							//Write the File element.
							writer.WriteStartElement("File");
							// The redirect attribute is written only when it is set.
							if(detectVersion.DetectFileVersion[index].Redirect != null)
							{
								writer.WriteAttributeString("redirect",detectVersion.DetectFileVersion[index].Redirect);
							}
							//Write the value of the File element.
							writer.WriteString(detectVersion.DetectFileVersion[index].FilePath);
							//Write the end of the File element.
							writer.WriteEndElement();
						}
						break;

					case DetectVersionType.Inf:

						for(int index = 0;index < detectVersion.DetectInfVersion.Length;index++)
						{
							//Write the _PnPID element.
							writer.WriteStartElement("_PnPID");
							//Write the value of the _PnPID element.
							writer.WriteCData(detectVersion.DetectInfVersion[index].PnPID);
							//Write the end of the _PnPID element.
							writer.WriteEndElement();
						}
						break;

					case DetectVersionType.Registry:

						for(int index = 0;index < detectVersion.DetectRegistryVersion.Length;index++)
						{
							//Write the Registry element.
							writer.WriteStartElement("Registry");
							// As for files, redirect appears only when non-null.
							if(detectVersion.DetectRegistryVersion[index].Redirect != null)
							{
								writer.WriteAttributeString("redirect",detectVersion.DetectRegistryVersion[index].Redirect);
							}
							//Write the Key element.
							writer.WriteStartElement("Key");
							//The value of the Key element.
							writer.WriteString(detectVersion.DetectRegistryVersion[index].Key);
							//Write the end of the Key element.
							writer.WriteEndElement();
							//Write the ValueName element.
							writer.WriteStartElement("ValueName");
							//Write the value of the ValueName element.
							writer.WriteString(detectVersion.DetectRegistryVersion[index].ValueName);
							//Write the end of the ValueName element.
							writer.WriteEndElement();
							//Write the end of the Registry element.
							writer.WriteEndElement();
						}
						break;

					case DetectVersionType.ServiceName:
						// The loop bound and each element both come from DetectServiceVersion.
						for(int index = 0;index < detectVersion.DetectServiceVersion.Length;index++)
						{
							//Write the ServiceName element.
							writer.WriteStartElement("ServiceName");
							//Write the value of the ServiceName element.
							writer.WriteCData(detectVersion.DetectServiceVersion[index].ServiceName);
							//Write the end of the ServiceName element.
							writer.WriteEndElement();
						}
						break;
					}

					//Write the end of the DetectVersion element.
					writer.WriteEndElement();
				}

			}
		}

		/// <summary>
		/// Write the Summary element with XmlTextWriter.
		/// </summary>
		/// <param name="summary">The Summary element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeSummary(SummaryElement summary,XmlTextWriter writer)
		{
			//there must be some info for saving.
			if(summary != null)
			{
                LogUtil.Logger.Info("Writing Summary Element");

				//Write the Summary node.
				writer.WriteStartElement(summary.ElementName);

				//the node has a default attribute.
				writer.WriteAttributeString("default",summary.Default.ToString());

				//save all information.
				foreach(TextElement desc in summary.Descs)
				{
					//Write the Desc node.
					writer.WriteStartElement("Desc");
					//the node has an attribute id.
					writer.WriteAttributeString("id",desc.Id.ToString());
					//Write the value of the Desc node.
					writer.WriteString(desc.Desc);
					//Write the end of the Desc element.
					writer.WriteEndElement();
				}
				//Write the end of the Summary element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Severity element with XmlTextWriter.
		/// </summary>
		/// <param name="severity">The Severity element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeSeverity(SeverityElement severity,XmlTextWriter writer, SeverityOverrideElement so)
		{
            // For descriptor version 230X (either case) the severity type is forced to Extra. This
            // assigns to the caller's element, so its Type stays Extra after the call.
            if (severity != null && (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x"))
            {
                // Mutating the element here also affects the type that is written just below.
                severity.Type = SeverityType.Extra;
            }
            //there must be some information for saving.
            if (severity != null)
			{
                LogUtil.Logger.Info("Writing Severity Element");

				//Write the Severity node.
				writer.WriteStartElement(severity.ElementName);

				//the Severity node has an attribute named type
				writer.WriteAttributeString("type",((int)severity.Type).ToString());

				//end write the Severity element.
				writer.WriteEndElement();
			}
			//Write comment
			if (so != null)
			{
				// Override comments are written only when both a severity and an override are
				// given. They land after the Severity element and before the SeverityOverride
				// element that writePackage writes next.
				if (severity != null)
				{
					if (severity.SeverityOverridecomment != null)
					{
						foreach(string str in severity.SeverityOverridecomment)
							writer.WriteComment(str);
					}
				}
			}
		}

        /// <summary>
		/// Write the SeverityOverride element with XmlTextWriter.
		/// </summary>
		/// <param name="so">The SeverityOverride element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeSeverityOverride(SeverityOverrideElement so, XmlTextWriter writer)
        {
            if (so != null)
            {
                LogUtil.Logger.Info("Writing SeverityOverride Element");

                //Write the SeverityOverride node.
                writer.WriteStartElement(so.ElementName);

                //the SeverityOverride node has an attribute named type
                writer.WriteAttributeString("type", ((int)so.Type).ToString());


                // The rule is nested inside SeverityOverride, after its type attribute.
                writeRule(so.Rule, writer);

                //end write the SeverityOverride element.
                writer.WriteEndElement();
            }
        }

		/// <summary>
		/// Write the Vendor element with XmlTextWriter.
		/// </summary>
		/// <param name="vendor">The Vendor element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeVendor(VendorElement vendor,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(vendor != null)
			{
                LogUtil.Logger.Info("Writing Vendor Element");

				//Write the Vendor node.
				writer.WriteStartElement(vendor.ElementName);

				//write the value of the Vendor node.
				writer.WriteString(vendor.VendorValue);

				//end write the Vendor element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the ExtractCommand element with XmlTextWriter.
		/// </summary>
		/// <param name="ec">The ExtractCommand element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeExtractCommand(ExtractCommandElement ec,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(ec != null)
			{
                LogUtil.Logger.Info("Writing ExtractCommand Element");

				//Write the ExtractCommand node.
				writer.WriteStartElement(ec.ElementName);

				//Write the value of the ExtractCommand node.
				writer.WriteString(ec.Command);

				//End write the ExtractCommand element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the ReleaseDate element with XmlTextWriter.
		/// </summary>
		/// <param name="rd">The ReleaseDate element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeReleaseDate(ReleaseDateElement rd,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(rd != null)
			{
                LogUtil.Logger.Info("Writing ReleaseDate Element");

				//Write the ReleaseDate node.
				writer.WriteStartElement(rd.ElementName);

				//Convoke the func of numberToString to format the date time.
				string dateValue = numberToString(rd.Date.Year,4);
				// Month and day are padded to two digits, so month 3 becomes "03".
				dateValue += "-" + numberToString(rd.Date.Month,2);
				dateValue += "-" + numberToString(rd.Date.Day,2);

				//write the value of the node.
				writer.WriteString(dateValue);

				//Write the end of the ReleaseDate.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the DiskSpaceNeeded element with XmlTextWriter.
		/// </summary>
		/// <param name="dsn">The DiskSpaceNeeded element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeDiskSpaceNeeded(DiskSpaceNeededElement dsn,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(dsn != null)
			{
                LogUtil.Logger.Info("Writing DiskSpaceNeeded Element");

				//Write the DiskSpaceNeeded node.
				writer.WriteStartElement(dsn.ElementName);

				//save the value of the DiskSpaceNeeded element.
				writer.WriteString(dsn.Space.ToString());

				//Write the end of the DiskSpaceNeeded Element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Reboot element with XmlTextWriter.
		/// </summary>
		/// <param name="reboot">The Reboot element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeReboot(RebootElement reboot,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(reboot != null)
			{
                LogUtil.Logger.Info("Writing Reboot Element");

				//Write the Reboot node.
				writer.WriteStartElement(reboot.ElementName);

				//save the attribute.
				writer.WriteAttributeString("type",((int)reboot.Type).ToString());

				//Write the end of the Reboot Element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the TargetApps element with XmlTextWriter.
		/// </summary>
		/// <param name="ta">The TargetApps element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeTargetApps(TargetAppsElement ta,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(ta!=null&&ta.Names.Length>0)
			{
                LogUtil.Logger.Info("Writing TargetApps Element");

				//Write the TargetApps node.
				writer.WriteStartElement(ta.ElementName);

				//save all information set up by user.
				foreach(string name in ta.Names)
				{
					//Write the Name node.
					writer.WriteStartElement("Name");

					//save the value of the Name.
					writer.WriteString(name);

					//Write the end of the Name element.
					writer.WriteEndElement();
				}

				//Write the end of the TargetApps element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Preload element with XmlTextWriter.
		/// </summary>
		/// <param name="preload">The Preload element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writePreload(PreloadElement preload,XmlTextWriter writer)
		{
			//there must be a PreloadElemnet object.
			if(preload != null)
			{
                LogUtil.Logger.Info("Writing Preload Element");

				//Write the Preload node.
				writer.WriteStartElement(preload.ElementName);

				//Write the value of the node.
				writer.WriteString(preload.Comment);

				//End write the Preload element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the ExtrasImages element with XmlTextWriter.
		/// </summary>
		/// <param name="extras">The ExtrasImages element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeExtrasImages(ExtrasImagesElement extras,XmlTextWriter writer)
		{
			//there must be a ExtrasImagesElemnet object.
			if(extras != null)
			{
                LogUtil.Logger.Info("Writing Extras Images element");

				//Write the ExtrasImages node.
				writer.WriteStartElement(extras.ElementName);

				//Write the default attribute.
				writer.WriteAttributeString("default",extras.Default.ToString());

				if(extras.ImageFiles != null)
				{
					foreach(FileElement file in extras.ImageFiles)
					{
						//write the value of the file.
						writeFile(file,FileListType.ExtrasImage,writer);
					}
				}


				//End write the ExtrasImages element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the URL element with XmlTextWriter.
		/// </summary>
		/// <param name="url">The URL element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeURL(URLElement url,XmlTextWriter writer)
		{
			//there must be a URLElemnet object.
			if(url != null)
			{
                LogUtil.Logger.Info("Writing URL Element");

				//Write the URL node.
				writer.WriteStartElement(url.ElementName);

				//Write the default attribute.
				writer.WriteAttributeString("default",url.Default.ToString());

				if(url.Descs != null)
				{
					foreach(UrlTextElement text in url.Descs)
					{
						//write the value of the url.
						writeURLTextElement(text,writer);
					}
				}

				//End write the URL element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the URL Text element with XmlTextWriter.
		/// </summary>
		/// <param name="url">The URL Text element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeURLTextElement(UrlTextElement url,XmlTextWriter writer)
		{
			//there must be an object to write.
			if(url != null)
			{
				//Write the Desc node.
				writer.WriteStartElement("Desc");

				//Write the id attribute.
				writer.WriteAttributeString("id",url.Id.ToString());

				//Write the value of the URL Text.
				writer.WriteString(url.Desc);

				//End write the Desc element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the ManualInstall element with XmlTextWriter.
		/// </summary>
		/// <param name="manualInstall">The manualInstall element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeManualInstall(ManualInstallElement manualInstall,XmlTextWriter writer)
		{
			//write only there are cmdlines.
			if(manualInstall != null)
			{
				// ManualInstall is skipped entirely when it has no command lines.
				if(manualInstall.Cmdline!=null&&manualInstall.Cmdline.Length>0)
				{
                    LogUtil.Logger.Info("Writing ManualInstall Element");

					//Write the manualInstall node.
					writer.WriteStartElement(manualInstall.ElementName);

					//save the attributes
					writer.WriteAttributeString("type",manualInstall.Type.ToString());
					// default is written unconditionally here, unlike Uninstall, which omits
					// NULLTYPE.
					writer.WriteAttributeString("default",manualInstall.Default.ToString());

					//save the command lines.
					foreach(CmdlineElement cmd in manualInstall.Cmdline)
					{
						writeCmdLine(cmd,writer);
					}

					//Write the end of the manualInstall element.
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Write the Install element with XmlTextWriter.
		/// </summary>
		/// <param name="install">The Install element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeInstall(InstallElement install,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(install != null)
			{
                LogUtil.Logger.Info("Writing Install Element");

				//Write the Install node.
				writer.WriteStartElement(install.ElementName);

				//the install node has some attributes.
				if (install.RCfailure != null)
				{
					//write the rcfailure attribute.
					writer.WriteAttributeString("rcfailure",install.RCfailure);
				}
				else if (install.RC != null)
					writer.WriteAttributeString("rc",install.RC);
				// rccancel is written only when it is non-empty and ValidateReturnCode accepts it.
				if (install.RCcancel != "" && Telrevex.Util.StringUtilities.ValidateReturnCode(install.RCcancel))
				{
					//write the rccancel attribute.
					writer.WriteAttributeString("rccancel",install.RCcancel);
				}
				writer.WriteAttributeString("type",install.Type.ToString());
				writer.WriteAttributeString("default",install.Default.ToString());
				// Command lines take precedence over INFCmd, so at most one of the two lists is
				// written.
				if(install.Cmdline!=null)
				{
					foreach(CmdlineElement cmd in install.Cmdline)
					{
						//save all of the command lines.
						writeCmdLine(cmd,writer);
					}
				}
				else if(install.INFCmd != null)
				{
					foreach(INFCmdElement inf in install.INFCmd)
					{
						//save all of the INFCmd.
						writeINFCmd(inf,writer);
					}
				}
				//Write the end of the Install element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Uninstall element with XmlTextWriter.
		/// </summary>
		/// <param name="uninstall">The Uninstall element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeUnistall(UninstallElement uninstall,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(uninstall != null)
			{
                LogUtil.Logger.Info("Writing Uninstall Element");

				//Write the Unistall node.
				writer.WriteStartElement(uninstall.ElementName);

				// The precedence is Cmdline, then PNPID, then Command. A non-null but empty
				// Cmdline does not fall through and leaves an empty Uninstall element with no
				// attributes.
				if(uninstall.Cmdline != null)
				{
					if(uninstall.Cmdline.Length > 0)
					{
						//Write the nodes.
						writer.WriteAttributeString("rc",uninstall.RC);
						writer.WriteAttributeString("type",uninstall.Type.ToString());
						// The default attribute is omitted when it is Language.NULLTYPE.
						if(uninstall.Default != Language.NULLTYPE)
						writer.WriteAttributeString("default",uninstall.Default.ToString());
						foreach(CmdlineElement cmd in uninstall.Cmdline)
						{
							writeCmdLine(cmd,writer);
						}
					}
				}
				else if(uninstall.PNPID != null)
				{
					// An empty PNPID array likewise yields a bare Uninstall element.
					if(uninstall.PNPID.Length > 0)
					{
						writer.WriteAttributeString("rc",uninstall.RC);
						writer.WriteAttributeString("type",uninstall.Type.ToString());
						// The PnP IDs are written as CDATA children.
						foreach(string pnp in uninstall.PNPID)
						{
							//Write the PnPIDs element.
							writer.WriteStartElement("PnPID");
							//save the value of the node.
							writer.WriteCData(pnp);
							//Write the end of the PnPIDs element.
							writer.WriteEndElement();
						}
					}
				}
				else if(uninstall.Command != null && uninstall.Command.Length>0)
				{
					//Write the nodes.
					writer.WriteAttributeString("rc",uninstall.RC);
					writer.WriteAttributeString("type",uninstall.Type.ToString());
					foreach(string cpd in uninstall.Command)
					{
						writeElementText("Command",cpd,writer);
					}
				}

				//End write the Unistall element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the DetectInstall element with XmlTextWriter.
		/// </summary>
		/// <param name="di">The DetectInstall element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeDetectInstall(DetectInstallElement di,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(di != null)
			{
                LogUtil.Logger.Info("Writing DetectInstall Element");

				//Write comment
				if(di.Comment != null)
				{
					foreach(string str in di.Comment)
						writer.WriteComment(str);
				}

				//Write the DetectInstall node.
				writer.WriteStartElement(di.ElementName);

				//save the And or Or element.
				writeRule(di.Rule,writer);

				//End write the DetectInstall element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Dependencies element with XmlTextWriter.
		/// </summary>
		/// <param name="dependencies">The Dependencies element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeDependencies(DependenciesElement dependencies,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(dependencies != null)
			{
                LogUtil.Logger.Info("Writing Dependencies Element");

				//Write comment
				if(dependencies.Comment != null)
				{
					foreach(string str in dependencies.Comment)
						writer.WriteComment(str);
				}

				//Write the Dependencies node.
				writer.WriteStartElement(dependencies.ElementName);

				//save the And or Or element.
				writeRule(dependencies.Rule,writer);

				//End write the Dependencies element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Files element with XmlTextWriter.
		/// </summary>
		/// <param name="files">The Files element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFiles(FilesElement files,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(files != null)
			{
                LogUtil.Logger.Info("Writing Files Element");


				//Write the Files node.
				writer.WriteStartElement(files.ElementName);
				// The Files element is always written. Its children are written only when at least
				// one list is non-empty, in the order Installer, Readme, License, External,
				// AppIcons.
				if(files.Installers != null && files.Installers.Count >0 ||
					files.Readmes != null && files.Readmes.Count > 0 ||
					files.Licenses != null && files.Licenses.Count > 0 ||
					files.AppIcons != null && files.AppIcons.Count > 0 ||
					files.Externals != null && files.Externals.Count > 0)
				{
					//save the Installer element.
					writeFileList(files.Installers,writer);

					//save the Readme element.
					writeFileList(files.Readmes,writer);

					//save the License element.
					writeFileList(files.Licenses,writer);

					//save the External element.
					writeFileList(files.Externals,writer);

					//write ApplicationIco
					writeFileList(files.AppIcons,writer);

				}
				//Save the end of the Files element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Publishing Info element with XmlTextWriter.
		/// </summary>
		/// <param name="pi">The Publishing Info element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writePublishingInfo(PublishingInfoElement pi,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(pi != null)
			{
                LogUtil.Logger.Info("Writing PublishingInfo Element");

				//Write the PublishingInfo node.
				writer.WriteStartElement(pi.ElementName);

				//start the MTMs node.
				writer.WriteStartElement("MTMs");

				//save the MTMs element.
				if(pi != null)
				{
					// MTMs, OSs and OSLangs wrappers are always written, even when their arrays
					// are null or empty.
					writeElementsTexts("MTM",pi.MTMs,writer);
				}

				//End write the MTMs element.
				writer.WriteEndElement();

				//Start the OSs node.
				writer.WriteStartElement("OSs");

				//save the OSs element.
				if(pi != null)
				{
					writeElementsTexts("OS",pi.OSs,writer);
				}

				//end write the OSs element.
				writer.WriteEndElement();

				//Start the OSLangs node.
				writer.WriteStartElement("OSLangs");

				//save the OSLangs element.
				if(pi != null)
				{
					// Languages are written through the enum's ToString, so the element text is
					// the member name.
					writeLanguages(pi.OSLangs,"OSLang",writer);
				}

				//Write the end of the OSLangs element.
				writer.WriteEndElement();

				//Write the end of the PublishingInfo element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the AddRemovePrograms element with XmlTextWriter.
		/// </summary>
		/// <param name="addRemovePrograms">The AddRemovePrograms element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeAddRemovePrograms(_AddRemoveProgramsElement addRemovePrograms,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(addRemovePrograms != null)
			{
				//comment.
				if(addRemovePrograms.Comment != null)
				{
					foreach(string str in addRemovePrograms.Comment)
						writer.WriteComment(str);
				}

				//Write the AddRemovePrograms node.
				writer.WriteStartElement(addRemovePrograms.ElementName);

				//save the Id element.
				writeElementsTexts("Id",addRemovePrograms.Id,writer);

				//Write the end of the AddRemovePrograms element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Bios element with XmlTextWriter.
		/// </summary>
		/// <param name="bios">The Bios element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeBios(_BiosElement bios,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(bios != null)
			{
				//comment.
				if(bios.Comment != null)
				{
					foreach(string str in bios.Comment)
						writer.WriteComment(str);
				}

				//Write the bios node.
				writer.WriteStartElement(bios.ElementName);

				//save the level element.
				if(bios.Level != null)
				{
					writeElementsTexts("Level",bios.Level,writer);
				}

				//Write the end of the bios element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the BiosDate element with XmlTextWriter.
		/// </summary>
		/// <param name="biosDate">The BiosDate element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeBiosDate(_BiosDateElement biosDate,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(biosDate != null)
			{
				//comment.
				if(biosDate.Comment != null)
				{
					foreach(string str in biosDate.Comment)
						writer.WriteComment(str);
				}

				//Write the BiosDate node.
				writer.WriteStartElement(biosDate.ElementName);

				// Each date uses the yyyy-MM-dd format, so dates are zero-padded.
				if(biosDate.Date != null)
				{
					foreach(DateTime date in biosDate.Date)
					{
						//Write the Date node.
						writer.WriteStartElement("Date");
						//write the value of the element.
						writer.WriteString(date.ToString("yyyy-MM-dd"));
						//Write the end of the Date element.
						writer.WriteEndElement();
					}
				}

				//Write the end of the BiosDate element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Coreq element with XmlTextWriter.
		/// </summary>
		/// <param name="coreq">The Coreq element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeCoreq(_CoreqElement coreq,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(coreq != null)
			{
				//comment.
				if(coreq.Comment != null)
				{
					foreach(string str in coreq.Comment)
						writer.WriteComment(str);
				}

				//Write the Coreq node.
				writer.WriteStartElement(coreq.ElementName);

				//save the attribute
				writer.WriteAttributeString("name",coreq.Name);

				//save the value.
				if(coreq.Level != null)
				{
					// Level takes precedence over Version, and at most one of them is written.
					writeElementText("Level",coreq.Level,writer);
				}
				else if(coreq.Version != null)
				{
					writeElementText("Version",coreq.Version,writer);
				}

				//Write the end of the Coreq element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Driver element with XmlTextWriter.
		/// </summary>
		/// <param name="driver">The Driver element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeDriver(_DriverElement driver,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(driver != null)
			{
				//comment.
				if(driver.Comment != null)
				{
					foreach(string str in driver.Comment)
						writer.WriteComment(str);
				}

				//Wirte the Driver node.
				writer.WriteStartElement(driver.ElementName);

				//save the element one of ServiceName or File.
				if(driver.ServiceName != null)
				{
					// ServiceName takes precedence over File. Level is likewise preferred to
					// Version further down.
					writeElementText("ServiceName",driver.ServiceName,writer);
				}
				else if(driver.File != null)
				{
					writeElementText("File",driver.File,writer);
				}

				//save the date element.
				if(driver.HasDate)
				{
					// Date is written only when HasDate is true.
					writeElementText("Date",driver.Date.ToString("yyyy-MM-dd"),writer);
				}

				//save the element one of Version or Level.
				if(driver.Level != null)
				{
					writeElementText("Level",driver.Level,writer);
				}
				else if(driver.Version != null)
				{
					writeElementText("Version",driver.Version,writer);
				}

				//Write the end of the Driver element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the EmbeddedControllerVersion element with XmlTextWriter.
		/// </summary>
		/// <param name="ecv">The EmbeddedControllerVersion element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeEmbeddedControllerVersion(_EmbeddedControllerVersionElement ecv,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(ecv != null)
			{
				//comment.
				if(ecv.Comment != null)
				{
					foreach(string str in ecv.Comment)
						writer.WriteComment(str);
				}

				//Write the EmbeddedControllerVersion node.
				writer.WriteStartElement(ecv.ElementName);

				//save the Level element.
				if(ecv.Level != null)
				{
					// Level and Version lists here are independent, and both may be written.
					writeElementsTexts("Level",ecv.Level,writer);
				}

				//save the Version element.
				if(ecv.Version != null)
				{
					writeElementsTexts("Version",ecv.Version,writer);
				}

				//Write the end of the EmbeddedControllerVersion element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Firmware element with XmlTextWriter.
		/// </summary>
		/// <param name="fme">The Firmware element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFirmware(_FirmwareElement fme,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(fme != null)
			{
				//comment.
				if(fme.Comment != null)
				{
					foreach(string str in fme.Comment)
						writer.WriteComment(str);
				}

				//Write the Firmware node.
				writer.WriteStartElement(fme.ElementName);

				//save the Version element.
				if(fme.Version != null)
				{
					writeElementText("Version",fme.Version,writer);
				}

				//Write the end of the Firmware element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the WindowsBuildVersion element with XmlTextWriter.
		/// </summary>
		/// <param name="wb">The WindowsBuildVersion element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeWindowsBuildVersion(_WindowsBuildVersionElement wb,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(wb!= null)
			{
				//comment.
				if(wb.Comment != null)
				{
					foreach(string str in wb.Comment)
						writer.WriteComment(str);
				}

				//Write the WindowsBuildVersion node.
				writer.WriteStartElement(wb.ElementName);

				//save the Level element.
				if(wb.Level != null)
				{
					writeElementsTexts("Level",wb.Level,writer);
				}

				//save the Version element.
				if(wb.Version != null)
				{
					writeElementsTexts("Version",wb.Version,writer);
				}

				//Write the end of the WindowsBuildVersion element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the ExternalDetection element with XmlTextWriter.
		/// </summary>
		/// <param name="externalDetection">The ExternalDetection element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeExternalDetection(_ExternalDetectionElement externalDetection,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(externalDetection != null)
			{
				//comment.
				if(externalDetection.Comment != null)
				{
					foreach(string str in externalDetection.Comment)
						writer.WriteComment(str);
				}

				//Write the ExternalDetection node.
				writer.WriteStartElement(externalDetection.ElementName);

				//save the attribute
				writer.WriteAttributeString("rc",externalDetection.RC);

				//save the value.
				writer.WriteString(externalDetection.Value);

				//Write the end of the ExternalDetection element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the FileDate element with XmlTextWriter.
		/// </summary>
		/// <param name="fileDate">The FileDate element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFileDate(_FileDateElement fileDate,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(fileDate != null)
			{
				//comment.
				if(fileDate.Comment != null)
				{
					foreach(string str in fileDate.Comment)
						writer.WriteComment(str);
				}

				// The BT branch reads two entries from both Date and TimeZone, while any other
				// operator reads only the first. The arrays must be at least that long.
				DateTime[] dates = fileDate.Date;
				short[] tm = fileDate.TimeZone;
				//Write the FileDate node.
				writer.WriteStartElement(fileDate.ElementName);

				//Write the File element.
				writeElementText("File",fileDate.File,writer);

				//start the Date node.
				writer.WriteStartElement("Date");

				// Any operator other than BT writes one time zone and one date. BT writes a
				// comma-separated pair of each.
				if (!Telrevex.Util.StringUtilities.Compare(fileDate.OperatorDT, "BT", true))
				{
					// Time zones outside -12..13 are written as 0. For example, 14 becomes "0" and
					// -5 stays "-5".
					if(tm[0] >= -12 && tm[0] <= 13)
						writer.WriteAttributeString("TimeZone", tm[0].ToString());
					else
						writer.WriteAttributeString("TimeZone", 0.ToString());
					writer.WriteString(getDateString(dates[0]));
				}
				else
				{
					string tmpstr = "";
					// The pair is built as "first, second". For example, -5 and 14 give "-5, 0".
					if(tm[0] >= -12 && tm[0] <= 13)
						tmpstr = tmpstr + tm[0].ToString();
					else
						tmpstr = tmpstr + 0.ToString();
					tmpstr = tmpstr + ", ";
					if(tm[1] >= -12 && tm[1] <= 13)
						tmpstr = tmpstr + tm[1].ToString();
					else
						tmpstr = tmpstr + 0.ToString();

					writer.WriteAttributeString("TimeZone", tmpstr);
					// The dates are joined the same way as the zones, with no zero padding, e.g.
					// "7-3-9, 7-4-10".
					writer.WriteString(getDateString(dates[0])+", " + getDateString(dates[1]));
				}

				//End write the Date element.
				writer.WriteEndElement();

				//save the Operator element.
				if(fileDate.OperatorDT != null)
				{
					writeElementText("Operator",fileDate.OperatorDT,writer);
				}


				//Write the end of the FileDate node.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the FileVersion element with XmlTextWriter.
		/// </summary>
		/// <param name="fileVersion">The FileVersion element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFileVersion(_FileVersionElement fileVersion,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(fileVersion != null)
			{
				//comment.
				if(fileVersion.Comment != null)
				{
					foreach(string str in fileVersion.Comment)
						writer.WriteComment(str);
				}

				//Write the FileVersion node.
				writer.WriteStartElement(fileVersion.ElementName);

				//Write the File element.
				writeElementText("File",fileVersion.File,writer);

				//save the element one of Level or Version.
				if(fileVersion.Level != null)
				{
					writeElementText("Level",fileVersion.Level,writer);
				}
				else if(fileVersion.Version != null)
				{
					writeElementText("Version",fileVersion.Version,writer);
				}

				//Write the end of the FileVersion node.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the FileExists element with XmlTextWriter.
		/// </summary>
		/// <param name="fileExists">The FileExists element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFileExists(_FileExistsElement fileExists,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(fileExists != null)
			{
				//comment.
				if(fileExists.Comment != null)
				{
					foreach(string str in fileExists.Comment)
						writer.WriteComment(str);
				}

				//Write the FileExists node.
				writer.WriteStartElement(fileExists.ElementName);

				//Write the value of the FileExists node.
				writer.WriteString(fileExists.File);

				//Write the end of the FileExists element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the FreeSpace element with XmlTextWriter.
		/// </summary>
		/// <param name="freeSpace">The FreeSpace element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFreeSpace(_FreeSpaceElement freeSpace,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(freeSpace != null)
			{
				//comment.
				if(freeSpace.Comment != null)
				{
					foreach(string str in freeSpace.Comment)
						writer.WriteComment(str);
				}

				//Write the FreeSpace node.
				writer.WriteStartElement(freeSpace.ElementName);

				//save the Space element.
				if(freeSpace.DiskSpace != null)
				{
					// Space is optional, but Operator is always written, even when null.
					writeElementText("Space",freeSpace.DiskSpace,writer);
				}

				//save the Operator element.
				writeElementText("Operator",freeSpace.OperatorFS,writer);

				//Write the end of the FreeSpace element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the HDD element with XmlTextWriter.
		/// </summary>
		/// <param name="hDD">The HDD element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeHDD(_HDDElement hDD,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(hDD != null)
			{
				//comment.
				if(hDD.Comment != null)
				{
					foreach(string str in hDD.Comment)
						writer.WriteComment(str);
				}

				//Write the HDD node.
				writer.WriteStartElement(hDD.ElementName);

				//save the Model element.
				writeElementText("Model",hDD.Model,writer);

				//save the element one of Level or Version.
				if(hDD.Level != null)
				{
					writeElementsTexts("Level",hDD.Level,writer);
				}
				else if(hDD.Version != null)
				{
					writeElementsTexts("Version",hDD.Version,writer);
				}

				//Write the end of the HDD element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the Ioctl element with XmlTextWriter.
		/// </summary>
		/// <param name="ioctl">The Ioctl element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeIoctl(_IoctlElement ioctl,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(ioctl != null)
			{
                LogUtil.Logger.Info("Writing Ioctl Element");

				//comment.
				if(ioctl.Comment != null)
				{
					foreach(string str in ioctl.Comment)
						writer.WriteComment(str);
				}
				//Write the Ioctl node.
				writer.WriteStartElement(ioctl.ElementName);

				// Devices must be non-null, since it is enumerated without a check.
				foreach(DeviceElement device in ioctl.Devices)
				{
					//Write the Device node.
					writer.WriteStartElement("Device");

					//save the attribute.
					writer.WriteAttributeString("type",device.Type.ToString());

					//save the index attribute
					if(device.HasIndex)
					{
						// The index attribute is written only when HasIndex is true.
						writer.WriteAttributeString("index",device.Index.ToString());
					}

					//save the value
					writer.WriteString(device.Parameter);

					//Write the end of the Device element.
					writer.WriteEndElement();
				}
				//Write the end of the Ioctl element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the MemDetect element with XmlTextWriter.
		/// </summary>
		/// <param name="memDetect">The MemDetect element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeMemDetect(_MemDetectElement memDetect,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(memDetect != null)
			{
				//comment.
				if(memDetect.Comment != null)
				{
					foreach(string str in memDetect.Comment)
						writer.WriteComment(str);
				}

				//Write the MemDetect node.
				writer.WriteStartElement(memDetect.ElementName);

				//save the Size element.
				if(memDetect.Memory != null)
				{
					// Size is optional, but Operator is always written.
					writeElementText("Size",memDetect.Memory,writer);
				}

				//save the Operator element.
				writeElementText("Operator",memDetect.OperatorMD,writer);

				//Write the end of the memDetect element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the OpticalDriveDetection element with XmlTextWriter.
		/// </summary>
		/// <param name="odd">The OpticalDriveDetection element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeOpticalDriveDetection(_OpticalDriveDetectionElement odd,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(odd != null)
			{
				//comment.
				if(odd.Comment != null)
				{
					foreach(string str in odd.Comment)
						writer.WriteComment(str);
				}

				//Write the OpticalDriveDetection node.
				writer.WriteStartElement(odd.ElementName);

				//save the DriveType element.
				if(odd.DriveType != null)
				{
					writeElementsTexts("Type",odd.DriveType,writer);
				}

				//save the DeviceName element.
				if(odd.DeviceName != null)
				{
					writeElementsTexts("DeviceName",odd.DeviceName,writer);
				}

				//Write the end of the OpticalDriveDetection element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the CPUAddressWidth element with XmlTextWriter.
		/// </summary>
		/// <param name="cpuArchitecture">The CPUAddressWidth element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeCPUAddressWidth(_CPUElement cpuArchitecture, XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(cpuArchitecture != null)
			{
				//comment.
				if(cpuArchitecture.Comment != null)
				{
					foreach(string str in cpuArchitecture.Comment)
						writer.WriteComment(str);
				}

				//Write the CPUAddressWidth node.
				writer.WriteStartElement(cpuArchitecture.ElementName);

				//save the AddressWidth elements.
				writeElementsTexts("AddressWidth",cpuArchitecture.CPUTypes,writer);

				//Write the end of the CPUAddressWidth element.
				writer.WriteEndElement();
			}
		}
		/// <summary>
		/// Write the OS element with XmlTextWriter.
		/// </summary>
		/// <param name="oS">The OS element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeOS(_OSElement oS,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(oS != null)
			{
				//comment.
				if(oS.Comment != null)
				{
					foreach(string str in oS.Comment)
						writer.WriteComment(str);
				}

				//Write the OS node.
				writer.WriteStartElement(oS.ElementName);

				//save the OS element.
				writeElementsTexts("OS",oS.OsNames,writer);

				//Write the end of the OS element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the OSLang element with XmlTextWriter.
		/// </summary>
		/// <param name="oSLang">The OSLang element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeOSLang(_OSLangElement oSLang,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(oSLang != null)
			{
				//comment.
				if(oSLang.Comment != null)
				{
					foreach(string str in oSLang.Comment)
						writer.WriteComment(str);
				}

				//Write the OSLang node.
				writer.WriteStartElement(oSLang.ElementName);

				foreach(Language lang in oSLang.Langs)
				{
					// Each language is written as its enum member name.
					writeElementText("Lang",lang.ToString(),writer);
				}


				//Write the end of the OSLang element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the OSNLang element with XmlTextWriter.
		/// </summary>
		/// <param name="oSNLang">The OSNLang element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeOSNLang(_OSNLangElement oSNLang,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(oSNLang != null)
			{
				//comment.
				if(oSNLang.Comment != null)
				{
					foreach(string str in oSNLang.Comment)
						writer.WriteComment(str);
				}

				//Write the OSNLang node.
				writer.WriteStartElement(oSNLang.ElementName);

				foreach(string lang in oSNLang.Langs)
				{
					writeElementText("Lang",lang.ToString(),writer);
				}


				//Write the end of the OSNLang element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the PnPID element with XmlTextWriter.
		/// </summary>
		/// <param name="pnPID">The PnPID element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writePnPID(_PnPIDElement pnPID,XmlTextWriter writer)
		{
			//there must be some information for writing.
			if(pnPID != null)
			{
				//comment.
				if(pnPID.Comment != null)
				{
					foreach(string str in pnPID.Comment)
						writer.WriteComment(str);
				}

				//Write the PnPID node.
				writer.WriteStartElement(pnPID.ElementName);

				//save the value.
				writer.WriteCData(pnPID.PnPId);

				//Write the end of the PnPID element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the RegistryKey element with XmlTextWriter.
		/// </summary>
		/// <param name="registryKey">The RegistryKey element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeRegistryKey(_RegistryKeyElement registryKey,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(registryKey != null)
			{
				//comment.
				if(registryKey.Comment != null)
				{
					foreach(string str in registryKey.Comment)
						writer.WriteComment(str);
				}

				//Write the RegistryKey node.
				writer.WriteStartElement(registryKey.ElementName);

				//save the Key elements.
				writeElementsTexts("Key",registryKey.Key,writer);

				//Write the end of the RegistryKey element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the RegistryKeyValue element with XmlTextWriter.
		/// </summary>
		/// <param name="registryKeyValue">The RegistryKeyValue element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeRegistryKeyValue(_RegistryKeyValueElement registryKeyValue,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(registryKeyValue != null)
			{
				//comment.
				if(registryKeyValue.Comment != null)
				{
					foreach(string str in registryKeyValue.Comment)
						writer.WriteComment(str);
				}

				//Write the RegistryKeyValue node.
				writer.WriteStartElement(registryKeyValue.ElementName);

				//attribute.
				writer.WriteAttributeString("type",registryKeyValue.Type.ToString());

				//save the key element.
				writeElementText("Key",registryKeyValue.Key,writer);

				//save the keyName element.
				writeElementText("KeyName",registryKeyValue.KeyName,writer);

				//save the element one of KeyValue or Level or Version.
				if(registryKeyValue.KeyValue != null)
				{
					// The precedence is KeyValue, then Level, then Version, and only the first one
					// that is non-null is written.
					writeElementText("KeyValue",registryKeyValue.KeyValue,writer);
				}
				else if(registryKeyValue.Level != null)
				{
					writeElementText("Level",registryKeyValue.Level,writer);
				}
				else if(registryKeyValue.Version != null)
				{
					writeElementText("Version",registryKeyValue.Version,writer);
				}

				//Write the end of the RegistryKeyValue element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the SupportedSystems element with XmlTextWriter.
		/// </summary>
		/// <param name="supportedSystems">The SupportedSystems element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeSupportedSystems(_SupportedSystemsElement supportedSystems,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(supportedSystems != null)
			{
				//comment.
				if(supportedSystems.Comment != null)
				{
					foreach(string str in supportedSystems.Comment)
						writer.WriteComment(str);
				}

				//Write the SupportedSystems node.
				writer.WriteStartElement(supportedSystems.ElementName);

				//save the System element.
				writeElementsTexts("System",supportedSystems.System,writer);

				//Write the end of the SupportedSystems element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the SystemVendor element with XmlTextWriter.
		/// </summary>
		/// <param name="systemVendor">The SystemVendor element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeSystemVendor(_SystemVendorElement systemVendor,XmlTextWriter writer)
		{
			//there must be some information for saving.
			if(systemVendor != null)
			{
				//comment.
				if(systemVendor.Comment != null)
				{
					foreach(string str in systemVendor.Comment)
						writer.WriteComment(str);
				}

				//Write the SystemVendor node.
				writer.WriteStartElement(systemVendor.ElementName);

				//save the Name element.
				writeElementsTexts("Name",systemVendor.Name,writer);

				//Write the end of the SystemVendor element.
				writer.WriteEndElement();
			}
		}


		#endregion

		#endregion

		#region Private friendly methods

		/// <summary>
		/// Write the FileList element with XmlTextWriter.
		/// </summary>
		/// <param name="list">The FileList element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		private static void writeFileList(FileList list,XmlTextWriter writer)
		{
			if(list != null)
			{
				// Empty lists write nothing, not even their wrapper element.
				if(list.Count > 0)
				{
					//Write the appropriate node.
					writer.WriteStartElement(list.Type.ToString());

					// Only License and Readme lists carry a default attribute.
					if(list.Type == FileListType.License || list.Type == FileListType.Readme)
					{
						writer.WriteAttributeString("default",list.Default.ToString());
					}
					//write each value of the FileList element.
					foreach(object file in list)
					{
						// Every item in the list must be a FileElement, or the cast throws.
						writeFile((FileElement)file,list.Type,writer);
					}

					//Write the end of the appropriate element.
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Write the File element with XmlTextWriter.
		/// </summary>
		/// <param name="file">The File element in the PCD file.</param>
		/// <param name="listType">The type of the FileList who contains the file</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeFile(FileElement file,FileListType listType,XmlTextWriter writer)
		{
			if(file != null)
			{
				//start the file node.
				writer.WriteStartElement(file.ElementName);

				//id for some special type of filelist.
				if(listType == FileListType.License ||
					listType == FileListType.Readme ||
					listType == FileListType.ExtrasImage)
				{
					// Only License, Readme and ExtrasImage files carry an id attribute.
					writer.WriteAttributeString("id",file.Id.ToString());
				}

				//Write the name element.
				writer.WriteStartElement("Name");

				//save the file name.
				writer.WriteString(file.Name.ToLower());

				//end write the Name element.
				writer.WriteEndElement();

				//the Installer file element and the External file element must
				//have a CRC or a Size element either both.
				if(listType == FileListType.Installer || listType == FileListType.External || listType == FileListType.ExtrasImage)
				{
					// Installer, External and ExtrasImage files always get both CRC and Size. This
					// overwrites IsExist on the caller's FileElement, so its earlier value is lost
					// after saving.
					file.IsExist = RMLicenseCRCSizeType.Exist;
				}

				//save the appropriate Element
				switch(file.IsExist)
				{
					//save the CRC element
				case RMLicenseCRCSizeType.CRCExist:
					//start the CRC node.
					writer.WriteStartElement("CRC");
					//save the value.
					writer.WriteString(file.CRC);
					//end writing teh CRC element.
					writer.WriteEndElement();
					break;

					//save the Size element.
				case RMLicenseCRCSizeType.SizeExist:
					//start the Size node.
					writer.WriteStartElement("Size");
					// A size of -1 produces an empty Size element instead of the text "-1".
					if(file.Size == -1)
					{
						writer.WriteEndElement();
					}
					else
					{
						//save the value.
						writer.WriteString(file.Size.ToString());
						//end writing the Size element.
						writer.WriteEndElement();
					}
					break;

					//save the CRC and Size element.
				case RMLicenseCRCSizeType.Exist:
					//start the CRC node.
					writer.WriteStartElement("CRC");
					//save the value.
					writer.WriteString(file.CRC);
					//end writing teh CRC element.
					writer.WriteEndElement();
					//start the Size node.
					writer.WriteStartElement("Size");
					// A size of -1 produces an empty Size element here too, after the CRC element.
					if(file.Size == -1)
					{
						writer.WriteEndElement();
					}
					else
					{
						//save the value.
						writer.WriteString(file.Size.ToString());
						//end writing the Size element.
						writer.WriteEndElement();
					}
					break;
				}

				//end writing the File element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the CmdLine element with XmlTextWriter.
		/// </summary>
		/// <param name="cmd">The Cmdline element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeCmdLine(CmdlineElement cmd,XmlTextWriter writer)
		{
			if(cmd != null)
			{
				//Write the cmdline node.
				writer.WriteStartElement("Cmdline");

				//save the attribute.
				writer.WriteAttributeString("id",cmd.Id.ToString());

				//if the cmdline element has a context attribute
				if(cmd.UserContext)
				{
					//write it
					writer.WriteAttributeString("context","user");
				}
				//save the CMD line.
				writer.WriteString(cmd.Commad);

				//End write the CmdLine element.
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Write the INFCmd element with XmlTextWriter.
		/// </summary>
		/// <param name="inf">The INFCmd element in the PCD file.</param>
		/// <param name="writer">An XmlTextWriter object points to the XML file.</param>
		public static void writeINFCmd(INFCmdElement inf,XmlTextWriter writer)
		{
			if(inf != null)
			{
				//Write the INFCmd node.
				writer.WriteStartElement("INFCmd");

				//Write the id attribute.
				writer.WriteAttributeString("id",inf.Id.ToString());

				//save the INFfile element.
				writeElementText("INFfile",inf.INFfile,writer);

				//save the Mfg element.
				writeElementText("Mfg",inf.MFG,writer);

				//sace the DeviceDesc element.
				writeElementsTexts("DeviceDesc",inf.DeviceDesc,writer);

				//Write the end of the INFCmd element.
				writer.WriteEndElement();
			}
		}

		#endregion

		#region some auxiliary methods

		private static void writeElementsTexts(string elementName,string[] texts,XmlTextWriter writer)
		{
			// A null array or null name writes nothing. A null entry inside the array still
			// produces an empty element.
			if(texts != null && elementName != null)
			{
				//save all of the elements
				foreach(string str in texts)
				{
					writeElementText(elementName,str,writer);
				}
			}
		}

		private static void writeElementText(string elementName,string text,XmlTextWriter writer)
		{
			//Write the start node.
			writer.WriteStartElement(elementName);

			//save the value.
			writer.WriteString(text);

			//end the element.
			writer.WriteEndElement();
		}

		private static void writeLanguages(Language[] langs,string elementName,XmlTextWriter writer)
		{
			// A null array or null name writes nothing.
			if(langs != null && elementName != null)
			{
				foreach(Language lang in langs)
				{
					writer.WriteStartElement(elementName);

					writer.WriteString(lang.ToString());

					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Left-pads with zeros up to length and never truncates. For example, (7,2) gives "07",
		/// (2024,2) stays "2024", and (-5,2) stays "-5" because it is already two characters.
		/// </summary>
		private static string numberToString(int n,int length)
		{
			//get the value of the int
			string str = n.ToString();

			//format the value's length
			while(str.Length < length)
			{
				str = "0" + str;
			}

			//return
			return str;
		}

		/// <summary>
		/// No zero padding is added, so month 3 gives "3", unlike numberToString and the yyyy-MM-dd
		/// formats used elsewhere.
		/// </summary>
		private static string getDateString(DateTime date)
		{
			return date.Year.ToString() + "-" + date.Month.ToString() + "-" + date.Day.ToString();
		}

		#endregion

		#region "Rule" element writting methods

		/// <summary>
		/// Write the method detecting element.
		/// </summary>
		/// <param name="rule">The method element.</param>
		/// <param name="writer">The XmlTextWriter object points to the XML file.</param>
		public static void writeMethod(IRule rule,XmlTextWriter writer)
		{
			//decide which element to write.
			switch(rule.ElementName)
			{
			// The cast must match ElementName, or an InvalidCastException is thrown. Names not
			// listed here are skipped without output.
			case "_AddRemovePrograms":
				writeAddRemovePrograms((_AddRemoveProgramsElement)rule,writer);
				break;

			case "_Bios":
				writeBios((_BiosElement)rule,writer);
				break;

			case "_BiosDate":
				writeBiosDate((_BiosDateElement)rule,writer);
				break;

			case "_Coreq":
				writeCoreq((_CoreqElement)rule,writer);
				break;

			case "_Driver":
				writeDriver((_DriverElement)rule,writer);
				break;

			case "_EmbeddedControllerVersion":
				writeEmbeddedControllerVersion((_EmbeddedControllerVersionElement)rule,writer);
				break;

			case "_Firmware":
				writeFirmware((_FirmwareElement)rule,writer);
				break;

			case "_WindowsBuildVersion":
				writeWindowsBuildVersion((_WindowsBuildVersionElement)rule,writer);
				break;

			case "_ExternalDetection":
				writeExternalDetection((_ExternalDetectionElement)rule,writer);
				break;

			case "_FileDate":
				writeFileDate((_FileDateElement)rule,writer);
				break;

			case "_FileVersion":
				writeFileVersion((_FileVersionElement)rule,writer);
				break;

			case "_FileExists":
				writeFileExists((_FileExistsElement)rule,writer);
				break;

			case "_FreeSpace":
				writeFreeSpace((_FreeSpaceElement)rule,writer);
				break;

			case "_HDD":
				writeHDD((_HDDElement)rule,writer);
				break;

			case "_Ioctl":
				writeIoctl((_IoctlElement)rule,writer);
				break;

			case "_MemDetect":
				writeMemDetect((_MemDetectElement)rule,writer);
				break;

			case "_OpticalDriveDetection":
				writeOpticalDriveDetection((_OpticalDriveDetectionElement)rule,writer);
				break;

			case "_OS":
				writeOS((_OSElement)rule,writer);
				break;

			case "_OSLang":
				writeOSLang((_OSLangElement)rule,writer);
				break;

			case "_OSNLang":
				writeOSNLang((_OSNLangElement)rule,writer);
				break;

			case "_PnPID":
				writePnPID((_PnPIDElement)rule,writer);
				break;

			case "_RegistryKey":
				writeRegistryKey((_RegistryKeyElement)rule,writer);
				break;

			case "_RegistryKeyValue":
				writeRegistryKeyValue((_RegistryKeyValueElement)rule,writer);
				break;

			case "_SupportedSystems":
				writeSupportedSystems((_SupportedSystemsElement)rule,writer);
				break;

            case "_CPUAddressWidth":
                writeCPUAddressWidth((_CPUElement)rule, writer);
                break;
			case "_SystemVendor":
				writeSystemVendor((_SystemVendorElement)rule,writer);
				break;
			}
		}

		/// <summary>
		/// Write the logical element.
		/// </summary>
		/// <param name="rule">The logical element.</param>
		/// <param name="writer">The XmlTextWriter object points to the XML file.</param>
		public static void writeRule(IRule rule,XmlTextWriter writer)
		{
			//make sure there is some information to save.
			if(rule != null)
			{
				//it is a logical element.
				if(rule.RuleType == RuleType.LogicalElement && ((ILogicalEnclosure)rule).Rules != null)
				{
					// Comments are emitted before the logical element starts, so they appear as
					// siblings just before it rather than inside it.
					writeLogicalComment(rule,writer);

					//start the logical element.
					writer.WriteStartElement(rule.ElementName);

					//save the other elements if exists
					foreach(object element in ((ILogicalEnclosure)rule).Rules)
					{
						// Recurses for nested logical elements. Every child must implement IRule,
						// or the cast throws.
						writeRule((IRule)element,writer);
					}

					//end save the rule element.
					writer.WriteEndElement();
				}
				else if(rule.RuleType == RuleType.Require)
				{
					// Rules given with no enclosing element are written back the same way.
					foreach(object element in ((ILogicalEnclosure)rule).Rules)
						writeRule((IRule)element,writer);
				}
				else
				{
					//write method element.
					writeMethod(rule,writer);
				}
			}
		}

		/// <summary>
		/// Writes only the comments of an And, Or or Not element. Any other logical name writes
		/// nothing. The element itself is opened by writeRule.
		/// </summary>
		public static void writeLogicalComment(IRule rule,XmlTextWriter writer)
		{
			//decide which kind of logical element to save
			switch(rule.ElementName)
			{
				//and element
			case "And":
				writeAnd((AndElement)rule,writer);
				break;

				//or element
			case "Or":
				writeOr((OrElement)rule,writer);
				break;

				//not element
			case "Not":
				writeNot((NotElement)rule,writer);
				break;
			}
		}
		public static void writeAnd(AndElement and,XmlTextWriter writer)
		{
			if(and != null)
			{
				//comments.
				if(and.Comment != null)
				{
					foreach(string str in and.Comment)
						writer.WriteComment(str);
				}
			}
		}

		/// <summary>
		/// Only the first PnPID or FileExists child whose OrComment is set has its comments
		/// written. The break then stops the scan. Children with a null OrComment are passed over.
		/// </summary>
		public static void writeOr(OrElement or,XmlTextWriter writer)
		{
			if(or != null)
			{
				foreach(IRule rule in or.Rules)
				{
					if(hasGroup(rule))
					{
						if(rule.ElementName == "_FileExists")
						{
							// hasGroup has already guaranteed this type, so the cast cannot fail
							// here.
							_FileExistsElement ruleFileExists = (_FileExistsElement)rule as _FileExistsElement;
							if(ruleFileExists.OrComment != null)
							{
								{
									foreach(string str in ruleFileExists.OrComment)
										writer.WriteComment(str);
								}
								break;
							}
						}
						else
						{
							// Every child that reaches this branch is a _PnPIDElement, because
							// hasGroup accepts only that type and _FileExistsElement, and the
							// FileExists case is handled above.
							_PnPIDElement rulePnpid = (_PnPIDElement)rule as _PnPIDElement;
							if(rulePnpid.OrComment != null)
							{
								foreach(string str in rulePnpid.OrComment)
									writer.WriteComment(str);
								break;
							}
						}
					}
				}
				//comments.
				if(or.Comment != null)
				{
					foreach(string str in or.Comment)
						writer.WriteComment(str);
				}

			}
		}

		/// <summary>
		/// Marks the rule types whose OrComment writeOr may emit.
		/// </summary>
		public static bool hasGroup(IRule rule)
		{
			if(rule is _PnPIDElement)return true;
			if(rule is _FileExistsElement)return true;
			return false;
		}

		public static void writeNot(NotElement not,XmlTextWriter writer)
		{
			if(not != null)
			{
				//comments.
				if(not.Comment != null)
				{
					foreach(string str in not.Comment)
						writer.WriteComment(str);
				}
			}
		}

		public static void writeElement(IElement element,XmlTextWriter writer)
		{
			// Any IRule goes to writeRule and returns, so the name switch below never sees rule
			// elements.
			if(element != null) //15/3/12 Writing elements wrongly - never should be an IRule and Something Else!
				if ((element is IRule))
				{
					writeRule(element as IRule, writer);
					return;
				}
			if(element != null)
			{
				switch(element.ElementName)
				{
				case "Package":
					writePackage(element as PackageElement,writer);
					break;
				case "Title":
					writeTitle(element as TitleElement,writer);
					break;
				case "Summary":
					writeSummary(element as SummaryElement,writer);
					break;
				case "Severity":
					// Both casts are applied to the same element, so when the name is "Severity"
					// the override argument is whatever the as-cast to SeverityOverrideElement
					// yields.
					writeSeverity(element as SeverityElement,writer, element as SeverityOverrideElement);
					break;
                case "SeverityOverride":
                    writeSeverityOverride(element as SeverityOverrideElement, writer);
                    break;
				case "Vendor":
					writeVendor(element as VendorElement,writer);
					break;
				case "ExtractCommand":
					writeExtractCommand(element as ExtractCommandElement,writer);
					break;
				case "ReleaseDate":
					writeReleaseDate(element as ReleaseDateElement,writer);
					break;
				case "DiskSpaceNeeded":
					writeDiskSpaceNeeded(element as DiskSpaceNeededElement,writer);
					break;
				case "Reboot":
					writeReboot(element as RebootElement,writer);
					break;
				case "TargetApps":
					writeTargetApps(element as TargetAppsElement,writer);
					break;
				case "Preload":
					writePreload(element as PreloadElement,writer);
					break;
				case "Install":
					writeInstall(element as InstallElement,writer);
					break;
				// The case label is the string "Unistall", so only an element with exactly that
				// name reaches writeUnistall.
				case "Unistall":
					writeUnistall(element as UninstallElement,writer);
					break;
				case "DetectInstall":
					writeDetectInstall(element as DetectInstallElement,writer);
					break;
				case "Dependencies":
					writeDependencies(element as DependenciesElement,writer);
					break;
				case "Files":
					writeFiles(element as FilesElement,writer);
					break;
				case "PublishingInfo":
					writePublishingInfo(element as PublishingInfoElement,writer);
					break;

				// The case label is "CmdLine", while writeCmdLine itself emits "Cmdline".
				case "CmdLine":
					writeCmdLine(element as CmdlineElement,writer);
					break;

				case "INFCmd":
					writeINFCmd(element as INFCmdElement,writer);
					break;
				}
			}
		}


		#endregion

	}
}
