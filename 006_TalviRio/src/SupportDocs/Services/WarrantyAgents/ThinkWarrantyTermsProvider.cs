/*
 * Finds the local warranty terms PDF and returns it as a single group holding one document. It
 * tries the preferred language and then the backup, each mapped to one or more folder names. For
 * each folder name it checks every configured warranty directory, and the first existing file ends
 * the whole search. The file's protection status comes from DocumentSecurityAgent, and one
 * localized WarrantyTerms string labels the group, the document and the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using TalviRio.SupportDocs.Utilities;
using File = TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments.File;

namespace TalviRio.SupportDocs.Services.WarrantyAgents
{
    public class ThinkWarrantyTermsProvider : ISupportDocumentProvider
    {
        public ThinkWarrantyTermsProvider() { }

        public List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode)
        {
            List<Group> groups = null;
            // The try covers the whole search. An exception, for example from a code too short for
            // Substring, is logged and null is returned without trying the backup language.
            try
            {
                // Retrieve local warranty terms.
                var languageCodes = new List<string>() { preferredLanguageCode, backupLanguageCode };
                // groups becomes non-null only when a file is found, so the same test at each of
                // the three loop levels stops the search at the first match.
                foreach (var code in languageCodes)
                {
                    if (groups != null)
                        break;

                    var languageLocations = GetWarrantyLanguageCodes(code);
                    foreach (var languageLocation in languageLocations)
                    {
                        if (groups != null)
                            break;

                        var warrantyFileName = $"{languageLocation}\\{Constants.WarrantyLocations.WarrantyFileName}";
                        foreach (var warrantyDirectory in Constants.WarrantyLocations.AllWarrantyDirectories)
                        {
                            if (groups != null)
                                break;

                            FileInfo file = new FileInfo(Path.Combine(warrantyDirectory, warrantyFileName));
                            if (file != null && file.Exists)
                            {
                                var isProtected = false;
                                if (DocumentSecurityAgent.IsFileSecure(file.FullName) == SecurityStatus.Secure)
                                    isProtected = true;

                                var label = StringLoader.GetString("WarrantyTerms");
                                groups = new List<Group>()
                                {
                                    new Group()
                                    {
                                        Label = label,
                                        DocumentList = new List<Document>()
                                        {
                                            new Document()
                                            {
                                                // The document reuses the group label. Language
                                                // records the caller's code rather than the name of
                                                // the folder that held the file.
                                                DisplayName = label,
                                                Language = code,
                                                Order = 1,
                                                FileList = new List<File>()
                                                {
                                                    new File()
                                                    {
                                                        IsProtected = isProtected,
                                                        Label = label,
                                                        LaunchFile = file.FullName
                                                    }
                                                }
                                            }
                                        }
                                    }
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "Unable to load warranty terms, " + e.Message);
            }
            return groups;
        }

        /// <summary>
        /// Maps a culture name to the warranty folder names to try, in order. Simplified and
        /// Traditional Chinese forms give "zh-CHS" or "zh-CHT". Any other Chinese code, such as
        /// "zh-SG", gives an empty list, so nothing is searched for it. Norwegian Bokmål gives "no"
        /// and "nb", and every other code gives its first two letters, so "pt-BR" gives "pt".
        /// </summary>
        private List<string> GetWarrantyLanguageCodes(string code)
        {
            var returnList = new List<string>();

            if (code.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                if (code.StartsWith("zh-hans", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-chs", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-cn", StringComparison.OrdinalIgnoreCase))
                    returnList.Add("zh-CHS");
                else if (code.StartsWith("zh-hant", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-cht", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-hk", StringComparison.OrdinalIgnoreCase)
                    || code.StartsWith("zh-tw", StringComparison.OrdinalIgnoreCase))
                    returnList.Add("zh-CHT");
            }
            else if(code.StartsWith("nb", StringComparison.OrdinalIgnoreCase))
            {
                returnList.Add("no");
                returnList.Add("nb");
            }
            else
            {
                returnList.Add(code.Substring(0, 2));
            }

            return returnList;
        }


    }
}
