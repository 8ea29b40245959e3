using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.PayloadTypes.SupportDocuments;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;

namespace TalviRio.SupportDocs.Utilities
{
    /// <summary>
    /// A document is secure (shown as protected) when Evritra signed it, by its own signature or
    /// through a Windows security catalog.
    /// </summary>
    public static class DocumentSecurityAgent
    {
        public static SecurityStatus IsFileSecure(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                return SecurityStatus.NotFound;
            }

            try
            {
                if (FileValidator.GetTrustStatus(filePath) == TrustStatus.Trusted || FileValidator.IsCatalogSigned(filePath, out _))
                {
                    return SecurityStatus.Secure;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, $"IsFileSecure {filePath}: {ex.Message}");
            }

            return SecurityStatus.Unsecure;
        }

        /// <summary>
        /// Keeps the files that still exist, the documents that keep a file and the groups that keep
        /// a document; Item2 says how many documents are left and how many of their files are
        /// unprotected.
        /// </summary>
        public static Tuple<List<Group>, string> EnforceSecurityRules(List<Group> groups, RequestType requestType)
        {
            var kept = new List<Group>();
            int documents = 0;
            int unprotected = 0;
            foreach (var group in groups ?? new List<Group>())
            {
                foreach (var document in group.DocumentList ?? new List<Document>())
                {
                    document.FileList = (document.FileList ?? new List<PayloadTypes.SupportDocuments.GetSupportDocuments.File>())
                        .Where(file => IsFileSecure(file.LaunchFile) != SecurityStatus.NotFound).ToList();
                    unprotected += document.FileList.Count(file => !file.IsProtected);
                }

                group.DocumentList = (group.DocumentList ?? new List<Document>()).Where(document => document.FileList.Count > 0).ToList();
                documents += group.DocumentList.Count;
                if (group.DocumentList.Count > 0)
                {
                    kept.Add(group);
                }
            }

            string description = documents > 0
                ? $"{documents} {requestType} document(s) found, {unprotected} file(s) unprotected."
                : $"No {requestType} document left after the security rules.";
            return Tuple.Create(kept, description);
        }
    }
}
