/*
 * Builds one user-guide group from the legacy Think manual menu, which is an XML file stored per
 * language under the legacy manual folder. The preferred language is tried first, and the backup
 * language only when the preferred menu gave no usable guide. The menu is read with a forward-only
 * XmlReader: a guide element opens a Document, and the text of its path and name elements fills in
 * the file and the display name. At the guide's end tag the document is kept only if its PDF
 * exists on disk. A missing menu file is skipped quietly, other failures are logged, and both move
 * on to the next language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using TalviRio.SupportDocs.Utilities;
using File = TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments.File;

namespace TalviRio.SupportDocs.Services.ManualAgents
{
    public class LegacyThinkManualProvider : ISupportDocumentProvider
    {
        public LegacyThinkManualProvider() { }

        /// <summary>
        /// Returns null when neither language yields a guide whose PDF exists. Otherwise it returns
        /// a single group, labelled with the UserGuide string, holding every usable guide from the
        /// first language that had one.
        /// </summary>
        public List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode)
        {
            List<Group> groups = null;
            // With the caller's backup code, for example ("fr-CA", "en"), the menus under menu\fr\
            // and then menu\en\ are tried.
            var languageCodes = new List<string>() { preferredLanguageCode, backupLanguageCode };
            var foundOne = false;
            foreach (var code in languageCodes)
            {
                if (foundOne)
                    break;

                try
                {
                    // Retrieve list of support documents for this device.
                    var brandCode = GetThinkBrandLanguageCode(code);
                    var xmlUri = Path.Combine(Constants.UserManualDirectories.LegacyThinkLocation, $"menu\\{brandCode}\\EvritraUserGuide.xml");
                    // Brazilian Portuguese has its own folder code, "pt-br". When that menu is
                    // missing, the generic "pt" menu is used instead, so "pt-BR" users can still
                    // get the Portuguese guide.
                    if (!System.IO.File.Exists(xmlUri) && brandCode.ToLowerInvariant().Equals("pt-br"))
                    {
                        xmlUri = Path.Combine(Constants.UserManualDirectories.LegacyThinkLocation, "menu\\pt\\EvritraUserGuide.xml");
                    }
                    // ReadAllText throws FileNotFoundException for a missing menu, which is
                    // handled silently below. A missing menu\<code> folder throws
                    // DirectoryNotFoundException instead; that is not a FileNotFoundException, so
                    // it reaches the general handler and is logged as a warning.
                    var supportXml = System.IO.File.ReadAllText(xmlUri);
                    // A blank menu produces no documents, and the loop continues with the backup
                    // language.
                    if (!string.IsNullOrWhiteSpace(supportXml))
                    {
                        var documents = new List<Document>();
                        // Every "&" that does not start an entity reference becomes "&amp;" before
                        // parsing; without this a bare ampersand in the menu text would make XmlReader throw.
                        supportXml = System.Text.RegularExpressions.Regex.Replace(supportXml, @"&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9A-Fa-f]+);)", "&amp;");
                        using (XmlReader reader = XmlReader.Create(new StringReader(supportXml)))
                        {
                            // Holds the name of the element opened most recently, so that a
                            // following Text node can be routed to the path or name handling.
                            // Names are compared in lower case, so "Guide" and "GUIDE" are treated
                            // like "guide".
                            var parentNodeName = string.Empty;
                            Document document = null;
                            while (reader.Read())
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        parentNodeName = reader.Name;
                                        if (reader.Name.ToLowerInvariant() == "guide")
                                        {
                                            // The start of a new guide replaces any document not
                                            // yet closed, so an unfinished guide is dropped.
                                            document = new Document();
                                        }
                                        break;
                                    case XmlNodeType.Text:
                                        if (parentNodeName.ToLowerInvariant() == "path")
                                        {
                                            if (document != null)
                                            {
                                                var xmlPath = reader.Value;
                                                // The path is cut just after ".pdf", so anything
                                                // following it is dropped. The ".pdf" match
                                                // ignores case, and a path that starts with ".pdf"
                                                // (i == 0) is ignored.
                                                int i = xmlPath.IndexOf(".pdf", StringComparison.OrdinalIgnoreCase);
                                                if (i > 0)
                                                {
                                                    FileInfo file = new FileInfo(Path.Combine(
                                                        Constants.UserManualDirectories.LegacyThinkLocation,
                                                        xmlPath.Substring(0, i + 4)));
                                                    if (file.Exists)
                                                    {
                                                        var isProtected = false;
                                                        if (DocumentSecurityAgent.IsFileSecure(file.FullName) == SecurityStatus.Secure)
                                                            isProtected = true;

                                                        // Language is the caller's code, not the folder
                                                        // code, so "nb-NO" is reported rather than "no".
                                                        document.Language = code;
                                                        document.FileList = new List<File>()
                                                        {
                                                            new File()
                                                            {
                                                                IsProtected = isProtected,
                                                                LaunchFile = file.FullName
                                                            }
                                                        };
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Logger.Log(Logger.Level.Error, "Malformed XML. Tried to read in file path prematurely.");
                                            }
                                        }
                                        else if (parentNodeName.ToLowerInvariant() == "name")
                                        {
                                            if (document != null)
                                            {
                                                // Replace is used rather than string.Format, so
                                                // braces in the guide name cannot break the
                                                // formatting. When the format string is missing or
                                                // has no {0}, DisplayName stays empty and the
                                                // UserGuide label is applied at the end tag.
                                                var nameFormat = StringLoader.GetString("SystemNameUserGuide");
                                                if (!string.IsNullOrWhiteSpace(nameFormat) && nameFormat.Contains("{0}"))
                                                {
                                                    document.DisplayName = nameFormat.Replace("{0}", reader.Value);
                                                }
                                            }
                                            else
                                            {
                                                Logger.Log(Logger.Level.Error, "Malformed XML. Tried to read in guide name prematurely.");
                                            }
                                        }
                                        break;
                                    case XmlNodeType.EndElement:
                                        if (reader.Name.ToLowerInvariant() == "guide")
                                        {
                                            if (document != null)
                                            {
                                                if (string.IsNullOrWhiteSpace(document.DisplayName))
                                                {
                                                    document.DisplayName = StringLoader.GetString("UserGuide");
                                                }

                                                // Only a guide whose path resolved to an existing
                                                // PDF is kept. The first such guide sets foundOne,
                                                // which ends the language loop once this menu has
                                                // been read to the end.
                                                if(document.FileList != null && document.FileList.Count > 0)
                                                {
                                                    documents.Add(document);
                                                    foundOne = true;
                                                }

                                                // Clearing the document sends any path or name text
                                                // found outside a guide to the malformed-XML log
                                                // branches.
                                                document = null;
                                            }
                                            else
                                            {
                                                Logger.Log(Logger.Level.Error, "Malformed XML. Empty guide object.");
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        // If no guide was kept, the parsed list is thrown away and groups stays
                        // null, so the backup language gets its turn.
                        if (foundOne)
                        {
                            groups = new List<Group>()
                            {
                                new Group()
                                {
                                    Label = StringLoader.GetString("UserGuide"),
                                    DocumentList = documents
                                }
                            };
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    // Expected failure, do nothing.
                }
                catch (Exception exc)
                {
                    Logger.Log(Logger.Level.Warning, "The user guide was not found on the system in the installed directory." + exc?.Message);
                }
            }
            return groups;
        }

		/// <summary>
		/// Maps a culture name to the folder code used by the legacy menus. Simplified and
		/// Traditional Chinese forms collapse to "zh-CHS" and "zh-CHT", "nb" becomes "no", and any
		/// pt-BR form becomes lower-case "pt-br". Every other code keeps only its first two
		/// letters, so "pt-PT" gives "pt", while Chinese codes such as "zh-SG" are returned
		/// unchanged. A code shorter than two characters makes Substring throw, and the caller's
		/// general handler logs it.
		/// </summary>
		private string GetThinkBrandLanguageCode(string code)
        {
            if(code.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                if (code.StartsWith("zh-hans", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-chs", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-cn",StringComparison.OrdinalIgnoreCase))
                    code = "zh-CHS";
                else if (code.StartsWith("zh-hant", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-cht", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-hk", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-tw", StringComparison.OrdinalIgnoreCase))
                    code = "zh-CHT";
            }
            else if (code.StartsWith("nb", StringComparison.OrdinalIgnoreCase))
                code = "no";
            else if (code.StartsWith("pt-br", StringComparison.OrdinalIgnoreCase))
                code = "pt-br";
            else
                code = code.Substring(0, 2);

            return code;
        }
    }
}
