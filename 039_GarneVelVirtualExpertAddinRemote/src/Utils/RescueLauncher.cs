/*
 * Downloads the support applet for a PIN into a new GUID-named temp folder and checks that the
 * response is binary. It writes and re-opens the file, checks its trust through
 * RescueCertificateValidator, and starts it through the shell. ClearDownloadFiles later finds the
 * same folders by their GUID name and the applet file name, so the naming in both methods must
 * stay in step. Every failure maps to a distinct ErrorCode, and only a started process gives
 * WrapperSuccess.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using GarneVel.VirtualExpertAddin.Common;
using Microsoft.Win32;
using Evritra.VantageService.Utilities;

namespace GarneVel.VirtualExpertAddin.RemoteDesktop.Utils
{
    static class RescueLauncher
    {
        /// <summary>
        /// Saved file name, and the name ClearDownloadFiles searches for in the GUID folders.
        /// </summary>
        private const string RescueAppletName = "Support-LogMeInRescue.exe";
        
        internal static ErrorCode DownloadAndLaunchRescue(string pinCode, CancellationToken cancellationToken)
        {
            // The PIN is put into the query as is, which relies on ValidatePin allowing only
            // digits.
            // The add-in setting RescueUrl (HKCU) may point it at another server, e.g. one on this machine.
            string url = (Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Evritra\VantageService\AddinData\VirtualExpertAddin", "RescueUrl", null) as string
                ?? "https://secure.logmeinrescue.com/R?i=2&Code=") + pinCode;
            // GetTempPath ends with a separator, so this gives e.g. %TEMP%\<guid>. Guid's default
            // text format matches the 8-4-4-4-12 pattern in ClearDownloadFiles.
            string tempFolder = Path.Combine(new[] { Path.GetTempPath() + Guid.NewGuid() });
            Directory.CreateDirectory(tempFolder);
            string filePath = Path.Combine(tempFolder, RescueAppletName);

            using (var httpClient = new HttpClient())
            {
                try
                {
                    LogUtil.Logger.Debug("Downloading file from: " + url);
                    // ResponseHeadersRead lets the content type be checked before the body is
                    // read. A cancellation throws OperationCanceledException, which the catch
                    // below reports as FailedDownloadRescue.
                    var response = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).GetAwaiter().GetResult();
                    // A non-success status throws HttpRequestException, which goes to the catch.
                    response.EnsureSuccessStatusCode();
                    // With no Content-Type header, ContentType is null and the
                    // NullReferenceException also lands in the catch.
                    var contentType = response.Content.Headers.ContentType.MediaType;
                    // Anything other than a binary stream, e.g. a text/html error page, is refused
                    // before any file is written.
                    if(!string.Equals(contentType, "application/octet-stream", StringComparison.OrdinalIgnoreCase))
                    {
                        LogUtil.Logger.Error("Download Rescue failed");
                        // Nothing has been written yet, so the empty folder is removed here.
                        DeleteEmptyFolder(tempFolder);
                        return ErrorCode.RemoteDownloadRescueFailed;
                    }
                                
                    // This stream is closed before the file is reopened, so the full content is
                    // flushed before validation reads it.
                    using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        response.Content.CopyToAsync(fileStream).GetAwaiter().GetResult();
                    }
                    // Held open with FileShare.Read through validation and launch, so no other
                    // handle can open the file for writing in between.
                    using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var validator = new RescueCertificateValidator(filePath);
                        if (!validator.IsValid())
                        {
                            // The untrusted file and its folder stay on disk until the next
                            // ClearDownloadFiles.
                            return ErrorCode.UntrustedRescueApplication;
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return ErrorCode.OperationCancelled;
                        }
                        // The pid is discarded because StartSession finds the session by process
                        // name instead.
                        return LaunchRescueProcess(filePath, out _);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("An error occurred while downloading the file: " + ex.Message);
                    // After a partial write the folder is not empty and stays for
                    // ClearDownloadFiles.
                    DeleteEmptyFolder(tempFolder);
                    return ErrorCode.FailedDownloadRescue;
                }
            }
        }

        /// <summary>
        /// Removes the temp folder only if it is empty; a folder holding the applet is left for
        /// ClearDownloadFiles.
        /// </summary>
        private static void DeleteEmptyFolder(string folder)
        {
            try
            {
                // A non-recursive delete throws IOException when files remain, which is what keeps
                // a folder holding the applet.
                Directory.Delete(folder, false);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        
        /// <summary>
        /// Scans only the direct subfolders of the temp folder. A folder is cleared only when its
        /// name is a GUID and it directly holds the applet, and other folders are left alone. A
        /// failure on one folder is logged and the scan goes on, while a failure listing the temp
        /// folder ends the whole scan.
        /// </summary>
        internal static void ClearDownloadFiles()
        {
            string tempFolder = Path.GetTempPath();
            string fileName = RescueAppletName;
            var regex = new Regex(@"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");

            try
            {
                string[] directories = Directory.GetDirectories(tempFolder);

                foreach (string directory in directories)
                {
                    var folderName = new DirectoryInfo(directory).Name;

                    if (regex.IsMatch(folderName))
                    {
                        string[] foundFiles = Directory.GetFiles(directory, fileName, SearchOption.TopDirectoryOnly);
                        if (foundFiles.Length > 0)
                        {
                            try
                            {
                                foreach (string foundFile in foundFiles)
                                {
                                    File.Delete(foundFile);
                                    LogUtil.Logger.Debug($"Deleted: {foundFile}");
                                }
                                // Recursive, so anything else in a matched folder is removed as
                                // well.
                                Directory.Delete(directory, true);
                                LogUtil.Logger.Debug($"Deleted Directory: {directory}");
                            }
                            catch (IOException ioEx)
                            {
                                LogUtil.Logger.Warn($"Unable to delete file or directory {directory}. Error: {ioEx.Message}");
                            }
                            catch (UnauthorizedAccessException uaEx)
                            {
                                LogUtil.Logger.Warn($"No permission to delete file or directory {directory}. Error: {uaEx.Message}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"An error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Launches through the shell. A null return from Process.Start, or a SystemException such
        /// as Win32Exception, gives FailedStartRescueProcess with pid 0.
        /// </summary>
        internal static ErrorCode LaunchRescueProcess(string rescuePath, out int pid)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = rescuePath,
                UseShellExecute = true,
            };

            Process started = null;
            try
            {
                started = Process.Start(startInfo);
            }
            catch (SystemException ex)
            {
                LogUtil.Logger.Error(ex.Message);
            }

            if (started != null)
            {
                LogUtil.Logger.Debug("Rescue is started");
                pid = started.Id;
                return ErrorCode.WrapperSuccess;
            }

            LogUtil.Logger.Debug("Rescue start failed");
            pid = 0;
            return ErrorCode.FailedStartRescueProcess;
        }
    }
}
