using System;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.IO;
using Telrevex.XmlPackageProcessor.Util;
using Evritra.VantageService.Utilities.LogUtil;

namespace Telrevex.XmlPackageProcessor
{
	class XmlEngine
	{
		/// <summary>
		/// Static state shared by every call, so concurrent validations can overwrite each other's
		/// result.
		/// </summary>
		private static bool validationErrors = false;
		/// <summary>
		/// The detected descriptor version is kept in a shared singleton that SavePackage later
		/// reads.
		/// </summary>
		private static PCDDescriptorVersionValue pcd = PCDDescriptorVersionValue.Instance;

		public XmlEngine()
		{
        }

		#region Private Methods

        // Get PCDDescriptorVersion from the XML Descriptor file.
        private static void getVersion(Stream fsXmlFile)
        {
            string descriptorVersion = null;

            // Counting consumes the stream, so it is rewound before and after.
            fsXmlFile.Position = 0;

            int versionCount = versionNumber(fsXmlFile);

            fsXmlFile.Position = 0;

            // A file with no version marker is treated as version 229.
            if (versionCount == 0)
            {
                pcd.PCDDescriptorVersion = "229";

                return;
            }

            if (versionCount == 1)
            {
                // With exactly one marker, the reader rescans to find it and read its text or
                // pcdDescriptor attribute.
                XmlTextReader reader = new XmlTextReader(fsXmlFile);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.ProcessingInstruction
                        || reader.GetAttribute("pcdDescriptor") != null)
                    {
                        string name = reader.Name;

                        descriptorVersion = reader.GetAttribute("pcdDescriptor") == null ? 
                                            reader.Value : reader.GetAttribute("pcdDescriptor");

                        descriptorVersion = rearrangeVersion(descriptorVersion);

                        if (descriptorVersion != null)
                        {
                            if (isValidVersion(descriptorVersion))
                            {
                                descriptorVersion = descriptorVersion.ToUpper();

                                if (reader.GetAttribute("pcdDescriptor") == null)
                                {
                                    // The first ten characters are skipped and the last one
                                    // dropped to take the value out of the processing instruction
                                    // text.
                                    setVersion(descriptorVersion.Substring(10, descriptorVersion.Length - 1 - 10));
                                }
                                else
                                {
                                    // The attribute form drops only its first character.
                                    setVersion(descriptorVersion.Substring(1, descriptorVersion.Length - 1 ));
                                }
                            }
                            else
                            {
                                pcd.PCDDescriptorVersion = (descriptorVersion.Length > 10 ? descriptorVersion.Substring(10, descriptorVersion.Length - 1 - 10) : descriptorVersion).ToUpper();

                                Logger.Error("version = " +
                                    pcd.PCDDescriptorVersion
                                    + ", It is not a valid version string"
                                    );
                            }
                        }
                    }
                }

                return;
            }

            if (versionCount > 1)
            {
                // Several markers, or an unreadable file, mark the version invalid instead of
                // choosing one.
                pcd.PCDDescriptorVersion = "InvalidVersion";

                Logger.Error("more than one version description");
            }
        }

        // Set the PCD Output's Version.
        private static void setVersion(string version)
        {
            // Strings not listed here leave the current version unchanged.
            if (version == "200")
            {
                pcd.PCDDescriptorVersion = "200";
                return;
            }

            if (version == "229")
            {
                pcd.PCDDescriptorVersion = "229";
                return;
            }

            if (version == "230")
            {
                pcd.PCDDescriptorVersion = "230";
                return;
            }

            if (version == "230X" || version == "230x") 
            {
                pcd.PCDDescriptorVersion = "230X";
                return;
            }

            if (version == "231")
            {
                pcd.PCDDescriptorVersion = "231";
            }
        }

        // Rearrange the string.
        private static string rearrangeVersion(string version)
        {
            // Spaces and tabs are removed, so version = "0230" becomes version="0230" before
            // comparison.
            string[] strArray = version.Split(new char[] { ' ', '\t' });

            version = string.Empty;

            for (int i = 0; i < strArray.Length; i++)
            {
                strArray[i] = strArray[i].Trim();

                version = version + strArray[i];
            }

            return version;
        }
		
        // The function is to calculate how many versions in a XML Descriptor.
		private static int versionNumber(Stream fsXmlFile)//The number of ProcessingInstruction while reading XML Document.
		{
			int versionNumber = 0;

			XmlTextReader reader = new XmlTextReader(fsXmlFile);
			reader.XmlResolver = null;

			try
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.ProcessingInstruction || reader.GetAttribute("pcdDescriptor") != null)
					{
						versionNumber++;
					}
				}
			}
			catch (Exception)
			{
				pcd.PCDDescriptorVersion = "InvalidVersion";

				// if the version is not a number, it is impossible to read the xml file by XmlTextReader.
				return 10;
			}
			return versionNumber;
		}

        // Return true if the descriptor version is valid.
        private static bool isValidVersion(string version)
        {
            bool result = false;

            if (version == null)
            {
                return false;
            }

            version = version.ToLower();

            // Comparison is done in lower case, so 0230X and 0230x are both accepted.
            if (version == "version=\"0229\"" || version == "version=\"0230\"" || version == "version=\"0230x\"" || version == "version=\"0200\"" || version == "0230")
            {
                result = true;
            }
            return result;
        }
		#endregion

		#region Event handlers
		private static void ValidationHandler(object sender, System.Xml.Schema.ValidationEventArgs args)
		{
			Logger.Warn("Error validating XML descriptor: Severity: " + args.Severity.ToString()
				+ " Message : " + args.Message);
			// Warnings as well as errors set the flag, so any reported issue fails validation.
			validationErrors = true;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// This function creates a kind of XML tree, travelling 
		/// in the composition of the passed package element.
		/// The created xml is written in a file.
		/// If the file already existed, it's overwrited
		/// </summary>
		/// <param name="package">the package element to convert</param>
		/// <param name="fileName">output filename</param>
		public static void SavePackage(PackageElement package, string fileName)
		{
			XmlTextWriter output = null;
			
			try
			{
                // for compatibility with older descriptor versions.
                if (pcd.PCDDescriptorVersion == "229" || pcd.PCDDescriptorVersion == "200")
                {
                    pcd.PCDDescriptorVersion = "230";
                }

                output = new XmlTextWriter(fileName, Encoding.UTF8);
				output.Formatting = Formatting.Indented;

				// The writer is closed on both paths, but the file may be left partly written when
				// an error occurs.
				XmlPackageWriter.Write(package, output);
				output.Flush();
				output.Close();
			}
			catch (Exception e)
			{
				if (output != null)
				{
					output.Close();
				}
				Logger.Error("An error ocurred while saving the XML Descriptor in file " + fileName
					+ ",e:" + e.Message);
				throw new PackageConversionException("The package could not be saved, error message: "
					+ e.Message, e);

			}
        }

		/// <summary>
		/// This function creates a kind of package object model, 
		/// given the xml descriptor in form of string
		/// </summary>
		/// <param name="xml">the xml descriptor of the package</param>
		/// <returns>the package instance created loading given xml</returns>
		public static PackageElement LoadPackageFromXml(string xml)
		{
			XmlTextReader input = new XmlTextReader(new StringReader(xml));
			// Clearing the resolver stops external entities and DTDs from being fetched while
			// parsing.
			input.XmlResolver = null;
			PackageElement package = XmlPackageReader.Load(input);

			return package;
        }

        /// <summary>
        /// This function creates a kind of package object model, 
        /// given the xml descriptor file
        /// </summary>
        /// <param name="fsXmlFile">the stream of the xml descriptor of the package</param>
        /// <returns>the package instance created loading given xml</returns>
        public static PackageElement LoadPackage(Stream fsXmlFile)
        {
            // Version detection starts from the beginning whatever the caller's position.
            fsXmlFile.Position = 0;

            // Get PCD Version from the given file.
            getVersion(fsXmlFile);

            fsXmlFile.Position = 0;

            StreamReader sr = new StreamReader(fsXmlFile);
            string xml = sr.ReadToEnd();
            // Closing the reader also closes the caller's stream.
            sr.Close();   
            
            PackageElement package = LoadPackageFromXml(xml);

            return package;
        }

		/// <summary>
		/// Validates an XML according to the schema specified.
		/// </summary>
		/// <param name="xml">the string representation of the xml descriptor</param>
		/// <param name="schemaPath">the path of the location of the schema</param>
		/// <returns>true if the descriptor is ok, false otherwise</returns>
		public static bool Validate(string xml, string schemaPath)
		{
			Logger.Info("Validating XML");
			System.Xml.XmlTextReader afile = null ;
			System.Xml.Schema.XmlSchemaCollection schemaCol = null ;
			try
			{
				afile = new XmlTextReader(schemaPath);
				schemaCol = new System.Xml.Schema.XmlSchemaCollection();
				// The schema is added with an empty target namespace.
				schemaCol.Add("", afile);

				using(System.Xml.XmlValidatingReader valSchema = new System.Xml.XmlValidatingReader (xml, XmlNodeType.Document, null))
				{
					valSchema.Schemas.Add (schemaCol);
					valSchema.ValidationType = ValidationType.Schema;
					valSchema.ValidationEventHandler += new ValidationEventHandler (ValidationHandler);
					
					// The flag is reset just before reading so earlier results do not leak into
					// this one.
					validationErrors = false;
					while (valSchema.Read());
				}

			}
			catch(Exception)
			{
				// Any exception, such as a missing schema or malformed XML, counts as invalid.
				validationErrors = true;
			}

			finally 
			{
				if (afile != null)
					afile.Close();
			}

			return (!validationErrors);
		}

		/// <summary>
		/// Validates an XML according to the schema specified.
		/// </summary>
		/// <param name="reader">an xml reader of the XML descriptor file</param>
		/// <param name="schemaPath">the path of location of the schema</param>
		/// <returns>true if the descriptor is ok, false otherwise</returns>
		public static bool Validate(XmlReader reader, string schemaPath)
		{
			System.Xml.XmlTextReader afile = null;
			System.Xml.Schema.XmlSchemaCollection schemaCol = null;
			System.Xml.XmlValidatingReader valSchema = null;
			
			try
			{
				afile = new XmlTextReader(schemaPath);
				schemaCol = new System.Xml.Schema.XmlSchemaCollection();
				schemaCol.Add("", afile);
				valSchema = new System.Xml.XmlValidatingReader (reader);
				valSchema.Schemas.Add (schemaCol);
				valSchema.ValidationType = ValidationType.Schema;
				valSchema.ValidationEventHandler += new ValidationEventHandler (ValidationHandler);
					
				validationErrors = false;
				while (valSchema.Read());
				valSchema.Close();
			}
			catch (Exception e)
			{
				Logger.Warn("An error ocurred while validating the XML Descriptor, e:" + e.Message);
				validationErrors = true;
			}

			finally 
			{
				if (afile != null)
					afile.Close();
			}

			return (!validationErrors);
		}

		/// <summary>
		/// Gets the xml representation of the given element 
		/// </summary>
		/// <param name="element"> the element to convert</param>
		/// <returns>The xml of the element</returns>
		public static string GetXml(IElement element)
		{
			string result = null;
			try
			{
				StringBuilder sb = new StringBuilder();
				// The writer goes to a StringBuilder, so the output is the element's XML without a
				// file.
				XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
				XmlPackageWriter.writeElement(element, writer);
				writer.Close();
				result = sb.ToString();
			}
			catch (Exception e)
			{
				throw new PackageConversionException("An error ocurred while converting the element to xml: " + e.Message, e);
			}
			return result;

		}
		#endregion
	}
}
