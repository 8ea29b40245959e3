using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.PayloadTypes.SupportDocuments;
using TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument;

namespace TalviRio.SupportDocs.Utilities
{
    /// <summary>
    /// Opens a support document with its default program, but only a PDF or HTML file that exists
    /// inside the folders of the requested kind of document (manuals or warranty terms).
    /// </summary>
    public static class FileLaunchAgent
    {
        private static readonly string[] Extensions = { ".pdf", ".html", ".htm" };

        public static SupportDocumentLaunchResponse LaunchFile(string launchFile, RequestType requestType)
        {
            var folders = requestType == RequestType.warranty
                ? Constants.WarrantyLocations.AllWarrantyDirectories
                : new List<string>
                {
                    Constants.UserManualDirectories.Windows10ThinkLocation,
                    Constants.UserManualDirectories.EvritraNotebookLocation,
                    Constants.UserManualDirectories.LegacyThinkLocation
                };

            string fullPath = string.IsNullOrWhiteSpace(launchFile) ? string.Empty : Path.GetFullPath(launchFile);
            if (!System.IO.File.Exists(fullPath)
                || !Extensions.Contains(Path.GetExtension(fullPath), StringComparer.OrdinalIgnoreCase)
                || !folders.Any(folder => fullPath.StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)))
            {
                return new SupportDocumentLaunchResponse { Result = Result.fail, ResultDescription = $"Not a {requestType} document: {launchFile}" };
            }

            try
            {
                using (Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = fullPath }))
                {
                }

                return new SupportDocumentLaunchResponse { Result = Result.success, ResultDescription = "Launched " + fullPath };
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"LaunchFile {fullPath} failed: {ex.Message}");
                return new SupportDocumentLaunchResponse { Result = Result.fail, ResultDescription = ex.Message };
            }
        }
    }
}
