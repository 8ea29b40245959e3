/*
 * Builds support-document groups from PDF manuals stored under the Evritra notebook manual folder.
 * Each subfolder becomes one group named after the folder. When there are no subfolders, the
 * folder itself becomes a single unnamed group. For each group the preferred language is tried
 * first, and the backup language only when the preferred one matched nothing in that folder. Files
 * are picked by a prefix from GetEvritraAndIdeaBrandLanguageCode and placed in a fixed display
 * order by their name suffix, and each chosen file is checked through DocumentSecurityAgent so the
 * result carries its protection status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using TalviRio.SupportDocs.Utilities;
using File = TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments.File;

namespace TalviRio.SupportDocs.Services.ManualAgents
{
    public class EvritraAndIdeaManualProvider : ISupportDocumentProvider
    {
        public EvritraAndIdeaManualProvider() { }
        /// <summary>
        /// Returns null when the manual folder is missing, and an empty list when the folder exists
        /// but no group yields a recognised PDF. Otherwise it returns one group per folder that
        /// holds at least one matching file.
        /// </summary>
        public List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode)
        {
            List<Group> groups = null;
            if (Directory.Exists(Constants.UserManualDirectories.EvritraNotebookLocation))
            {
                groups = new List<Group>();
                List<Tuple<string, string>> directoryList = new List<Tuple<string, string>>();

                DirectoryInfo mainDir = new DirectoryInfo(Constants.UserManualDirectories.EvritraNotebookLocation);
                if (mainDir != null)
                {
                    var subDirs = mainDir.GetDirectories();

                    // A folder without subfolders is searched directly and gets a null label, so
                    // manuals placed flat in the root still form a group.
                    if (subDirs != null && subDirs.Count() > 0)
                    {
                        foreach (var subDir in subDirs)
                        {
                            directoryList.Add(new Tuple<string, string>(subDir.FullName, subDir.Name));
                        }
                    }
                    else
                    {
                        directoryList.Add(new Tuple<string, string>(Constants.UserManualDirectories.EvritraNotebookLocation, null));
                    }

                    var languageCodes = new List<string>() { preferredLanguageCode, backupLanguageCode };

                    foreach (var directoryItem in directoryList)
                    {
                        // Item1 is either a subfolder's FullName or the root location itself; when
                        // it is a rooted path, Path.Combine returns it unchanged, so the root is
                        // not prefixed twice.
                        DirectoryInfo subDir = new DirectoryInfo(Path.Combine(Constants.UserManualDirectories.EvritraNotebookLocation,
                            directoryItem.Item1));
                        if (subDir != null)
                        {
                            Group group = new Group()
                            {
                                Label = directoryItem.Item2,
                                DocumentList = new List<Document>()
                            };

                            // Reset for every group, so each folder falls back to the backup
                            // language on its own: one folder may list preferred-language files
                            // while another lists backup ones.
                            var foundDocument = false;
                            foreach (var code in languageCodes)
                            {
                                // The check sits only at the top of the language loop, so every
                                // recognised file of the first matching language is added before
                                // the backup language is skipped.
                                if (foundDocument)
                                    break;

                                var brandCode = GetEvritraAndIdeaBrandLanguageCode(code);
                                // The pattern is the mapped code followed by a wildcard, so for
                                // "de-CH" it is "de-DE*.pdf", which matches both "de-DE.pdf" and
                                // suffixed files such as "de-DEGEL.pdf".
                                var files = subDir.GetFiles(brandCode + "*.pdf");
                                if (files != null)
                                {
                                    foreach (var file in files)
                                    {
                                        var validFile = true;
                                        var label = string.Empty;
                                        var order = 0;
                                        // The bare "<code>.pdf" file is the user guide and sorts
                                        // first, and the suffixes below give orders 2 to 6. A file
                                        // that matches the prefix but none of these names is
                                        // skipped.
                                        if (string.Equals(file.Name, brandCode + ".pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            label = StringLoader.GetString("UserGuide");
                                            order = 1;
                                        }
                                        else if (file.Name.EndsWith("GEL.pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            label = StringLoader.GetString("SafetyAndGeneralInformation");
                                            order = 2;
                                        }
                                        else if (file.Name.EndsWith("LLW.pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            label = StringLoader.GetString("EvritraLimitedWarranty");
                                            order = 3;
                                        }
                                        else if (file.Name.EndsWith("Win10QSG.pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            label = StringLoader.GetString("StartingWindows10");
                                            order = 4;
                                        }
                                        else if (file.Name.EndsWith("IPIG.pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            label = StringLoader.GetString("ImportantProductInfo");
                                            order = 5;
                                        }
                                        else if (file.Name.EndsWith("CRU.pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            label = StringLoader.GetString("CustomerReplacementGuide");
                                            order = 6;
                                        }
                                        else
                                        {
                                            validFile = false;
                                        }

                                        if (validFile)
                                        {
                                            // isProtected is true only when the security check
                                            // returns Secure; any other status leaves the file
                                            // listed as unprotected.
                                            var isProtected = false;
                                            if (DocumentSecurityAgent.IsFileSecure(file.FullName) == SecurityStatus.Secure)
                                                isProtected = true;

                                            // Language records the caller's code that found the
                                            // file, not the mapped brand code used in the file
                                            // name.
                                            var doc = new Document()
                                            {
                                                DisplayName = label,
                                                Language = code,
                                                Order = order,
                                                FileList = new List<File>()
                                                {
                                                    new File(){IsProtected = isProtected, LaunchFile = file.FullName }
                                                }
                                            };

                                            group.DocumentList.Add(doc);
                                            foundDocument = true;
                                        }
                                    }
                                }
                            }

                            // Folders with no recognised file are dropped. The rest are sorted by
                            // Order, so a user guide (1) comes before the safety notice (2) and
                            // the warranty (3) whatever order GetFiles returned.
                            if (group.DocumentList.Count > 0)
                            {
                                group.DocumentList.Sort((item1, item2) => { return item1.Order.CompareTo(item2.Order); });
                                groups.Add(group);
                            }
                        }
                    }
                }
            }
            return groups;
        }
        /// <summary>
        /// Maps a culture name to the prefix used in these manual file names. Chinese and
        /// Portuguese are matched on longer prefixes, and every other code is cut to its first two
        /// letters and looked up in the switch. A code shorter than two characters makes Substring
        /// throw, and a null code throws on StartsWith.
        /// </summary>
        private string GetEvritraAndIdeaBrandLanguageCode(string code)
        {
            if(code.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                // zh-hant-hk must be tested before zh-hant, because zh-hant is its prefix:
                // "zh-Hant-HK" becomes "zh-HK" and "zh-Hant-TW" becomes "zh-TW". A Chinese code
                // matching none of the three, such as "zh-CN", is returned unchanged.
                if(code.StartsWith("zh-hans", StringComparison.OrdinalIgnoreCase))
                    code = "zh-CN";
                else if (code.StartsWith("zh-hant-hk", StringComparison.OrdinalIgnoreCase))
                    code = "zh-HK";
                else if (code.StartsWith("zh-hant", StringComparison.OrdinalIgnoreCase))
                    code = "zh-TW";
            }
            else if (code.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
            {
                // Only a pt-BR prefix keeps Brazil; any other Portuguese code, such as "pt-AO",
                // maps to "pt-PT".
                if (code.StartsWith("pt-BR", StringComparison.OrdinalIgnoreCase))
                    code = "pt-BR";
                else
                    code = "pt-PT";
            }
            else
            {
                // The region part is dropped here, so "fr-CA" and "fr-FR" both become "fr" and
                // then "fr-FR", while "nb-NO" comes back as "nb-NO".
                code = code.Substring(0, 2);
                switch (code)
                {
                    case "ar":
                        return "ar-SA";
                    case "bg":
                        return "bg-BG";
                    case "cs":
                        return "cs-CZ";
                    case "da":
                        return "da-DK";
                    case "de":
                        return "de-DE";
                    case "el":
                        return "el-GR";
                    case "en":
                        return "en-US";
                    case "es":
                        return "es-ES";
                    case "fi":
                        return "fi-FI";
                    case "fr":
                        return "fr-FR";
                    case "he":
                        return "he-IL";
                    case "hr":
                        return "hr-HR";
                    case "hu":
                        return "hu-HU";
                    case "it":
                        return "it-IT";
                    case "ja":
                        return "ja-JP";
                    case "ko":
                        return "ko-KR";
                    case "nb":
                        return "nb-NO";
                    case "nl":
                        return "nl-NL";
                    case "pl":
                        return "pl-PL";
                    case "ro":
                        return "ro-RO";
                    case "ru":
                        return "ru-RU";
                    case "sk":
                        return "sk-SK";
                    case "sl":
                        return "sl-SI";
                    case "sr":
                        return "sr-CS";
                    case "sv":
                        return "sv-SE";
                    case "tr":
                        return "tr-TR";
                    case "uk":
                        return "uk-UA";
                    // A language with no entry returns just its two letters; for example "ga-IE"
                    // gives "ga", so only files starting with those letters can match.
                    default:
                        return code;
                }
            }
            return code;
        }
    }
}
