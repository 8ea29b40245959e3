/*
 * Builds the grouped list of support documents (PDF and HTML files) found under a fixed local
 * manuals directory, for a preferred language with a backup language as fallback.
 * GetApplicableDocuments scans the directory's top-level folders once per candidate folder code,
 * made by GetWindows10LanguageCode plus a table of aliases, and stops trying further codes and
 * languages once something is found. It recognises three layouts: folders ending in _html that
 * hold html_<code> subfolders; folders named by a language code that hold either manuals_ groups
 * and a common subfolder, or loose PDFs; and a top-level common folder whose documents are added
 * to every group. GetDocumentFromFile, GetUserGuideName and GetSystemNameFromFolder turn files and
 * folder names into display names, orders and file entries.
 */
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.PayloadTypes.SupportDocuments;
using TalviRio.SupportDocs.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Document = TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments.Document;
using File = TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments.File;
using Group = TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments.Group;

namespace TalviRio.SupportDocs.Services.ManualAgents
{
    public class Windows10ManualProvider : ISupportDocumentProvider
    {
        /// <summary>
        /// Folder name, matched ignoring case, for documents added to every group. It is recognised
        /// both at the top level of the manuals directory and inside a language folder.
        /// </summary>
        public const string CommonFolderName = "common";

        public Windows10ManualProvider()
        {
        }

        /// <summary>
        /// Returns null when the manuals directory is missing or nothing is found; otherwise a list
        /// of groups, each with its DocumentList sorted by Order. Document.Language holds the
        /// caller's code as passed in, not the converted folder code. Errors while scanning for one
        /// candidate code are logged and the next code is tried. GetWindows10LanguageCode is called
        /// outside that try, so exceptions from it leave this method.
        /// </summary>
        public List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode)
        {
            // Stays null until a group is created, and null is the result that means nothing was
            // found.
            List<Group> supportGroupsWithDocuments = null;
            // Set once any document is found. It stops the search over further folder codes and
            // over the backup language, but the directory scan already running for the current
            // code still finishes.
            var foundDocuments = false;
            // Guards the top-level common folder so that its documents are collected once, not
            // again for every later folder code and language.
            var foundCommonDocuments = false;
            var userManualFolderPath = Constants.UserManualDirectories.Windows10ThinkLocation;
            var userManualLocalDirectory = new DirectoryInfo(userManualFolderPath);
            if (userManualLocalDirectory.Exists)
            {
                // Unlabeled group for documents from _html folders and from loose PDFs in a
                // language folder. If it ends up non-empty, it replaces all other groups at the
                // end.
                var userGuideDocs = new Group()
                {
                    DocumentList = new List<Document>()
                };
                // Documents from the top-level common folder, merged by display name and appended
                // to each group after the scan.
                var commonProcessedDocuments = new List<Document>();
                var localizedStrings = new List<string>
                {
                    preferredLanguageCode,
                    backupLanguageCode
                };
                // The preferred code is tried first; the backup is tried only if the preferred
                // code yields no document.
                foreach (var languageCode in localizedStrings)
                {
                    if (!foundDocuments)
                    {
                        // Examples: "zh-CN" becomes "zh-hans", "nb-NO" becomes "no", "en-US"
                        // becomes "en".
                        var ConvertedLanguageCode=GetWindows10LanguageCode(languageCode);
                        var folderCodes = new List<string>();

                        var preferredLanguageCodeLowered = ConvertedLanguageCode.ToLowerInvariant();
                        folderCodes.Add(preferredLanguageCodeLowered);

                        // The converted code is tried first, then alternative folder names for the
                        // same language, in list order. For "zh-hans" the candidates are zh-hans,
                        // zh-chs, zh-cn, zh-sc and sc. "no" also tries nb, "bu" also tries bg, and
                        // "pt-br" also tries pt.
                        if (preferredLanguageCodeLowered == @"zh-hans")
                        {
                            folderCodes.Add(@"zh-chs");
                            folderCodes.Add(@"zh-cn");
                            folderCodes.Add(@"zh-sc");
                            folderCodes.Add(@"sc");
                        }
                        else if (preferredLanguageCodeLowered == @"zh-hant")
                        {
                            folderCodes.Add(@"zh-cht");
                            folderCodes.Add(@"zh-hk");
                            folderCodes.Add(@"zh-tw");
                            folderCodes.Add(@"zh-tc");
                            folderCodes.Add(@"tc");
                        }
                        else if (preferredLanguageCodeLowered == @"no")
                        {
                            folderCodes.Add(@"nb");
                        }
                        else if (preferredLanguageCodeLowered == @"bu")
                        {
                            folderCodes.Add(@"bg");
                        }
                        else if (preferredLanguageCodeLowered == @"pt-br")
                        {
                            folderCodes.Add(@"pt");
                        }
                        // Candidates are tried in order until one produces a document. Each try
                        // rescans every top-level folder of the manuals directory.
                        foreach (var folderCode in folderCodes)
                        {
                            if (!foundDocuments)
                            {
                                try
                                {
                                    foreach (DirectoryInfo systemLocal in userManualLocalDirectory.GetDirectories())
                                    {
                                        // Ordinal, case-sensitive suffix test. Each such folder
                                        // yields at most one Document, with Order 1, built from
                                        // its html_<code> subfolder.
                                        if (systemLocal.Name.EndsWith("_html"))
                                        {
                                            var document = new Document
                                            {
                                                FileList = new List<File>()
                                            };
                                            document.Language = languageCode;
                                            document.Order = 1;
                                            var subFlders = systemLocal.GetDirectories();
                                            if (subFlders != null && subFlders.Count() > 0)
                                            {
                                                // The subfolder name is compared ignoring case, so
                                                // folder code "de" matches "HTML_de".
                                                var localSystemFolder = subFlders.FirstOrDefault(x => x.Name.Equals(@"html_" + folderCode, StringComparison.OrdinalIgnoreCase));
                                                if (localSystemFolder != null)
                                                {

                                                    // Only PDFs, and HTML files whose name contains
                                                    // "index" (case-sensitive), become files of this
                                                    // Document; any other file is skipped.
                                                    foreach (FileInfo html_fnusr in localSystemFolder.GetFiles())
                                                    {
                                                        if (html_fnusr.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            // IsProtected is true only when
                                                            // DocumentSecurityAgent reports Secure; any other
                                                            // status leaves it false.
                                                            var protectedFlag = false;
                                                            if (DocumentSecurityAgent.IsFileSecure(html_fnusr.FullName) == SecurityStatus.Secure)
                                                            {
                                                                protectedFlag = true;
                                                            }
                                                            document.FileList.Add(new File
                                                            {
                                                                LaunchFile = html_fnusr.FullName,
                                                                Label = StringLoader.GetString("PDF"),
                                                                IsProtected = protectedFlag
                                                            });
                                                            // When there are several PDFs, the display name
                                                            // comes from the last one enumerated.
                                                            document.DisplayName = GetUserGuideName(html_fnusr);

                                                        }
                                                        else if (html_fnusr.Extension.Equals(".html", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            var protectedFlag = false;
                                                            if (DocumentSecurityAgent.IsFileSecure(html_fnusr.FullName) == SecurityStatus.Secure)
                                                            {
                                                                protectedFlag = true;
                                                            }
                                                            if (html_fnusr.Name.Contains("index"))
                                                            {
                                                                document.FileList.Add(new File
                                                                {
                                                                    LaunchFile = html_fnusr.FullName,
                                                                    Label = StringLoader.GetString("HTML"),
                                                                    IsProtected = protectedFlag
                                                                });
                                                            }
                                                        }
                                                    }
                                                        // When no PDF supplied a name, the parent folder
                                                        // name is used instead: "Model_A_html" gives
                                                        // "ModelA".
                                                        if (string.IsNullOrWhiteSpace(document.DisplayName))
                                                        {
                                                            document.DisplayName = GetSystemNameFromFolder(systemLocal.Name);
                                                        }
                                                        // The document is added, and the search counts as
                                                        // successful, whenever the html_<code> folder
                                                        // exists, even if it held no matching file and
                                                        // FileList is empty.
                                                        userGuideDocs.DocumentList.Add(document);
                                                        foundDocuments = true;
                                                    }  //end of local sub dir       
                                                
                                            } // End of if case 
                                        }
                                        else
                                        {
                                            // A top-level folder named exactly like the candidate
                                            // code (ignoring case) is treated as a language
                                            // folder.
                                            if (string.Equals(folderCode, systemLocal.Name, StringComparison.OrdinalIgnoreCase))
                                            {
                                                // This first pass only decides the layout. A
                                                // subfolder whose name starts with "manuals_"
                                                // (case-sensitive prefix) or equals common means the
                                                // grouped layout; otherwise loose PDFs are read.
                                                var subFolderFound = false;
                                                var subFolders = systemLocal.GetDirectories();
                                                foreach (var subFolder in subFolders)
                                                {
                                                    if (subFolder.Name.StartsWith("manuals_") ||
                                                        subFolder.Name.Equals(CommonFolderName, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        subFolderFound = true;
                                                    }
                                                }
                                                if (subFolderFound)
                                                {
                                                    var commonDocuments = new List<Document>();
                                                    foreach (var subFolder in subFolders)
                                                    {
                                                        if (subFolder.Name.StartsWith("manuals_"))
                                                        {
                                                            // The group label is the folder name with every
                                                            // occurrence of "manuals_" removed, e.g.
                                                            // "manuals_Safety" gives "Safety".
                                                            var groupLabel = subFolder.Name.Replace("manuals_", string.Empty);

                                                            var tempGroup = new Group()
                                                            {
                                                                DocumentList = new List<Document>(),
                                                                Label = groupLabel
                                                            };
                                                            foreach (var foundFile in subFolder.GetFiles())
                                                            {
                                                                var tempDoc = GetDocumentFromFile(foundFile, languageCode);
                                                                if (tempDoc != null && !string.IsNullOrWhiteSpace(tempDoc.DisplayName))
                                                                {
                                                                    // Files with the same display name, compared
                                                                    // ignoring case, merge into one Document. For
                                                                    // example, "1_Setup.pdf" and "1_Setup.html" become
                                                                    // one Setup document with a PDF file and an HTML
                                                                    // file; the first file's Order and Language are
                                                                    // kept.
                                                                    var matchingDocWithTheSameDisplayName = tempGroup.DocumentList.
                                                                        FirstOrDefault(item => string.Equals(item.DisplayName, tempDoc.DisplayName, StringComparison.OrdinalIgnoreCase));
                                                                    if (matchingDocWithTheSameDisplayName == null)
                                                                    {
                                                                        tempGroup.DocumentList.Add(tempDoc);
                                                                    }
                                                                    else
                                                                    {
                                                                        matchingDocWithTheSameDisplayName.FileList.AddRange(tempDoc.FileList);
                                                                    }
                                                                }
                                                            }
                                                            // Empty groups are dropped, and a group counts as
                                                            // found only when it holds at least one document.
                                                            if (tempGroup.DocumentList.Count > 0)
                                                            {
                                                                if (supportGroupsWithDocuments == null)
                                                                {
                                                                    supportGroupsWithDocuments = new List<Group>();
                                                                }
                                                                supportGroupsWithDocuments.Add(tempGroup);
                                                                foundDocuments = true;
                                                            }
                                                        }
                                                        else if (subFolder.Name.Equals(CommonFolderName, StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            // Common-subfolder documents are merged in the same
                                                            // way but kept apart until all subfolders are read,
                                                            // so they reach every manuals group whatever the
                                                            // enumeration order.
                                                            foreach (var foundFile in subFolder.GetFiles())
                                                            {
                                                                var tempDoc = GetDocumentFromFile(foundFile, languageCode);
                                                                if (tempDoc != null && !string.IsNullOrWhiteSpace(tempDoc.DisplayName))
                                                                {
                                                                    var matchingDocWithTheSameDisplayName = commonDocuments.
                                                                        FirstOrDefault(item => string.Equals(item.DisplayName, tempDoc.DisplayName, StringComparison.OrdinalIgnoreCase));
                                                                    if (matchingDocWithTheSameDisplayName == null)
                                                                    {
                                                                        commonDocuments.Add(tempDoc);
                                                                        foundDocuments = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        matchingDocWithTheSameDisplayName.FileList.AddRange(tempDoc.FileList);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // For common documents.
                                                    if (commonDocuments != null && commonDocuments.Count > 0)
                                                    {
                                                        // The common documents are appended to every group
                                                        // already in the result; if there is none yet, an
                                                        // unlabeled group is created to hold them. The same
                                                        // Document objects are then shared by those groups.
                                                        if (supportGroupsWithDocuments == null)
                                                        {
                                                            supportGroupsWithDocuments = new List<Group>();
                                                        }
                                                        if (supportGroupsWithDocuments.Count == 0)
                                                        {
                                                            supportGroupsWithDocuments.Add(new Group()
                                                            {
                                                                DocumentList = new List<Document>()
                                                            });
                                                        }
                                                        foreach (var supportGroup in supportGroupsWithDocuments)
                                                        {
                                                            if (supportGroup.DocumentList != null)
                                                            {
                                                                supportGroup.DocumentList.AddRange(commonDocuments);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Flat layout: each PDF directly in the language
                                                    // folder becomes its own Document with Order 1,
                                                    // named by GetUserGuideName. Non-PDF files are
                                                    // ignored.
                                                    foreach (FileInfo html_fnusr in systemLocal.GetFiles())
                                                    {
                                                        if (html_fnusr.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            var protectedFlag = false;
                                                            if (DocumentSecurityAgent.IsFileSecure(html_fnusr.FullName) == SecurityStatus.Secure)
                                                            {
                                                                protectedFlag = true;
                                                            }
                                                            userGuideDocs.DocumentList.Add(new Document()
                                                            {
                                                                Language = languageCode,
                                                                Order = 1,
                                                                DisplayName = GetUserGuideName(html_fnusr),
                                                                FileList = new List<File>() {
                                                                new File{
                                                                LaunchFile = html_fnusr.FullName,
                                                                Label = StringLoader.GetString("PDF"),
                                                                IsProtected = protectedFlag } }
                                                            });

                                                            foundDocuments = true;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (string.Equals(CommonFolderName, systemLocal.Name, StringComparison.OrdinalIgnoreCase) &&
                                                !foundCommonDocuments)
                                            {
                                                // Top-level common folder: read during the scan for
                                                // whichever candidate reaches it first, using that
                                                // iteration's language code, with documents merged
                                                // by display name.
                                                foreach (var foundFile in systemLocal.GetFiles())
                                                {
                                                    var tempDoc = GetDocumentFromFile(foundFile, languageCode);
                                                    if (tempDoc != null && !string.IsNullOrWhiteSpace(tempDoc.DisplayName))
                                                    {
                                                        var matchingDocWithTheSameDisplayName = commonProcessedDocuments.
                                                            FirstOrDefault(item => string.Equals(item.DisplayName, tempDoc.DisplayName, StringComparison.OrdinalIgnoreCase));
                                                        if (matchingDocWithTheSameDisplayName == null)
                                                        {
                                                            commonProcessedDocuments.Add(tempDoc);
                                                        }
                                                        else
                                                        {
                                                            matchingDocWithTheSameDisplayName.FileList.AddRange(tempDoc.FileList);
                                                        }
                                                        // Set only after a usable document is read, so a
                                                        // common folder holding no PDF or HTML file is read
                                                        // again for later candidates.
                                                        foundCommonDocuments = true;
                                                    }
                                                }
                                            }
                                        }
                                    }//end of local dir loop
                                }catch (Exception ex)
                                {
                                    Logger.Log(Logger.Level.Error, "The user guide was not found on the system in the appdata folder,"+ ex.Message); //manual not available on system in appdata folder
                                }
                            }
                        }
                    }
                }
                // Documents from _html folders or loose PDFs take precedence. If there are any,
                // the result becomes a single group holding them, and groups built from manuals_
                // folders are dropped.
                if (userGuideDocs != null && userGuideDocs.DocumentList != null && userGuideDocs.DocumentList.Count > 0)
                {
                    supportGroupsWithDocuments = new List<Group>() { userGuideDocs };
                }
                // Top-level common documents go into every remaining group, or into a new
                // unlabeled group if there is none.
                if (commonProcessedDocuments != null && commonProcessedDocuments.Count > 0)
                {
                    if (supportGroupsWithDocuments == null)
                    {
                        supportGroupsWithDocuments = new List<Group>();
                    }
                    if (supportGroupsWithDocuments.Count == 0)
                    {
                        supportGroupsWithDocuments.Add(new Group()
                        {
                            DocumentList = new List<Document>()
                        });
                    }
                    foreach (var supportGroup in supportGroupsWithDocuments)
                    {
                        if (supportGroup.DocumentList != null)
                        {
                            supportGroup.DocumentList.AddRange(commonProcessedDocuments);
                        }
                    }
                }
                if (supportGroupsWithDocuments != null)
                {
                    // Sorts each group by Order, ascending. List.Sort is not stable, so documents
                    // with equal Order may come out in any relative order.
                    foreach (var supportGroup in supportGroupsWithDocuments)
                    {
                        if (supportGroup.DocumentList != null && supportGroup.DocumentList.Count > 0)
                        {
                            supportGroup.DocumentList.Sort((item1, item2) => item1.Order.CompareTo(item2.Order));
                        }
                    }
                }
            }
            // Either null or a list holding at least one group; an empty list is not returned,
            // because each place that creates the list also adds a group to it.
            return supportGroupsWithDocuments;
        }

        /// <summary>
        /// Maps a language tag to the code used for manual folders by case-insensitive prefix: zh
        /// variants become zh-hans or zh-hant, nb and no become no, bg becomes bu, any sr becomes
        /// sr-latn, pt-br stays pt-br, and anything else becomes its first two characters. A zh
        /// code matching neither list, such as "zh-SG", is returned unchanged. A null code throws;
        /// so does a code shorter than two characters that matches no prefix.
        /// </summary>
        private string GetWindows10LanguageCode(string code)
        {
            if (code.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {

                if (code.StartsWith("zh-hans", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-chs", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-cn", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-sc", StringComparison.OrdinalIgnoreCase))
                {
                    code = "zh-hans";
                }
                else if (code.StartsWith("zh-hant", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-cht", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-hk", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-tw", StringComparison.OrdinalIgnoreCase) ||
                    code.StartsWith("zh-tc", StringComparison.OrdinalIgnoreCase))
                {
                    code = "zh-hant";
                }
            }
            else if (code.StartsWith("nb", StringComparison.OrdinalIgnoreCase) ||
                 code.StartsWith("no", StringComparison.OrdinalIgnoreCase))
            {
                code = "no";
            }
            else if (code.StartsWith("bg", StringComparison.OrdinalIgnoreCase))
            {
                code = "bu";
            }
            else if (code.StartsWith("sr", StringComparison.OrdinalIgnoreCase))
            {
                code = "sr-latn";
            }
            else if (code.StartsWith("pt-br", StringComparison.OrdinalIgnoreCase))
            {
                code = "pt-br";
            }
            else
            {
                // For example, "fr-CA" gives "fr", and "pt-PT" gives "pt", which the pt-br alias
                // list also reaches.
                code = code.Substring(0, 2);
            }

            return code;
        }
        /// <summary>
        /// Builds a display name from a PDF file name. The text before the first "UserGuide"
        /// (case-sensitive), with underscores turned into spaces, is placed into the
        /// "SystemNameUserGuide" string at {0}. Example: "Model_A_UserGuide.pdf" gives the prefix
        /// "Model A ", trailing space kept.
        /// </summary>
        private string GetUserGuideName(FileInfo pdf)
        {
            //Eg8_20_8LST_20_20_ACN_20_20_LAPTOP__20_20_20UserGuide.pdf
            var displayName=pdf.Name;
            var userGuideStr = "UserGuide";
            // A name without "UserGuide" is returned whole, extension included, e.g. "Guide.pdf".
            if (displayName.Contains(userGuideStr))
            {
                var index = displayName.IndexOf(userGuideStr);
                if (index != -1)
                {
                    displayName = displayName.Substring(0, index).Replace("_", " ");
                    // A file named "UserGuide.pdf" has an empty prefix and gets the "UserGuide"
                    // string alone.
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = StringLoader.GetString("UserGuide");
                    }
                    else
                    {
                        var userGuideStrFormat = StringLoader.GetString("SystemNameUserGuide");
                        // If the format string is blank or has no {0}, the bare space-separated
                        // prefix is used as the name.
                        if (!string.IsNullOrWhiteSpace(userGuideStrFormat) && userGuideStrFormat.Contains(@"{0}"))
                        {
                            displayName = userGuideStrFormat.Replace("{0}", displayName);
                        }
                    }
                }
            }
            return displayName;
        }

        /// <summary>
        /// Keeps the text before the first "_html" and deletes underscores instead of turning them
        /// into spaces, so "Model_A_html" gives "ModelA". A name without "_html" is returned
        /// unchanged.
        /// </summary>
        private string GetSystemNameFromFolder(string folderName) // must contain _html
        {
            var returnString = folderName;
            if (returnString.Contains("_html"))
            {
                var index = returnString.IndexOf("_html");
                if (index != -1)
                {
                    returnString = returnString.Substring(0, index).Replace("_", "");
                }
            }
            return returnString;
        }
        /// <summary>
        /// Turns one .pdf, .html or .htm file into a Document with a single file entry. It returns
        /// null for a null or missing file and for any other extension; callers skip null results
        /// and blank names.
        /// </summary>
        private Document GetDocumentFromFile(FileInfo file, string isoLanguageCode)
        {
            Document returnDoc = null;
            var contentTypeKey = string.Empty;
            var ignoreFile = false;

            if (file != null && file.Exists)
            {
                if (file.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    contentTypeKey = StringLoader.GetString("PDF");
                }
                else if (file.Extension.Equals(".html", StringComparison.OrdinalIgnoreCase) ||
                    file.Extension.Equals(".htm", StringComparison.OrdinalIgnoreCase))
                {
                    contentTypeKey = StringLoader.GetString("HTML");
                }
                else
                {
                    ignoreFile = true;
                }
                if (!ignoreFile)
                {
                    var displayName = file.Name;
                    var order = 0;
                    // A number before the first underscore becomes Order and is cut from the name.
                    // For example, "2_Safety Guide.pdf" gives Order 2 and display name "Safety
                    // Guide". Names without an underscore get Order 0.
                    if (displayName.Contains("_"))
                    {
                        // If the text before the first underscore is not an int, as in
                        // "Quick_Start.pdf", the parse throws. The error is logged, Order stays 0
                        // and the name stays whole, giving "Quick_Start".
                        try
                        {
                            var index = displayName.IndexOf("_");
                            order = int.Parse(displayName.Substring(0, index));
                            displayName = displayName.Substring(index + 1);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(Logger.Level.Error, "Error parsing order value in " + displayName + ex.Message);
                        }
                    }
                    // Removes every occurrence of the extension text, not only the trailing one.
                    displayName = displayName.Replace(file.Extension, string.Empty);
                    var protectedFlag = false;
                    if (DocumentSecurityAgent.IsFileSecure(file.FullName) == SecurityStatus.Secure)
                    {
                        protectedFlag = true;
                    }
                    // Language records the caller's code, and the single file is labelled with the
                    // string StringLoader returns for "PDF" or "HTML".
                    returnDoc = new Document()
                    {
                        DisplayName = displayName,
                        Language = isoLanguageCode,
                        Order = order,
                        FileList = new List<File>()
                        {
                            new File()
                            {
                                IsProtected = protectedFlag,
                                LaunchFile = file.FullName,
                                Label = contentTypeKey,
                            }
                         }
                    };
                }
            }
            return returnDoc;
        }
    }
}
