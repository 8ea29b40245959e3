/*
 * Backs a COM-visible clipboard-history interface. It reads and edits the item list owned by
 * ClipboardListHandler, writes chosen items back to the Windows clipboard, and opens recorded
 * files, web links and images. New entries arrive from ClipboardWatcher through its static
 * ClipboardChanged event, which the constructor forwards to the UI dispatcher as a
 * "clipboardChanged" event. ListenClipboard starts the watcher and a twelve-hour cleanup timer,
 * and RemoveListenClipboard stops both. Images are opened by writing them as PNG files into a
 * per-user temp folder, which is emptied on construction, on start, on stop, on finalization and
 * on each timer tick.
 */
using PrinoRix.Handlers;
using PrinoRix.Model;
using PrinoRix.Util;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using WidgetShared.Utilities;

namespace PrinoRix
{
    /// <summary>
    /// Exposed to COM with no generated class interface. Every public method catches its own
    /// exceptions, logs them, and reports failure through a false return or a "fail" status instead
    /// of throwing.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ClipboardHelper : EventListener
    {
        /// <summary>
        /// Guards the calls into ClipboardListHandler that this helper makes. ClipboardWatcher
        /// locks its own separate object, so this lock orders only calls made through this
        /// instance.
        /// </summary>
        private object thisLock = new object();
        /// <summary>
        /// Reused on every GetList call: ItemList is cleared and refilled, and Status is
        /// overwritten, before the whole object is serialized.
        /// </summary>
        private ClipboardList clipboardList = new ClipboardList
        {
            ItemList = new List<ClipboardItem>(),
            Status = "success"
        };

        /// <summary>
        /// Relative path that is combined with the user's LocalApplicationData folder. OpenImage
        /// writes PNG files here, and ClearTempFolder empties it.
        /// </summary>
        private const string tempFolderPath = @"Evritra\Vantage\AddinData\BatteryWidgetAddin\temp";
        /// <summary>
        /// Each constant is the decimal text of a file's first byte followed by the decimal text of
        /// its second byte, matching the string that IsPicture builds.
        /// </summary>
        private const string FILECLASS_JPG = "255216";
        private const string FILECLASS_GIF = "7173";
        private const string FILECLASS_BMP = "6677";
        private const string FILECLASS_PNG = "13780";
        /// <summary>
        /// Created by OnTimeClearTempFolder, so it stays null until ListenClipboard has run once.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// The handler is added to a static event, so every instance built adds one more
        /// subscriber, and each of them dispatches every change it receives.
        /// </summary>
        public ClipboardHelper(IVantageUiDispatcher dispatcher) : base(dispatcher)
        {
            ClipboardWatcher.ClipboardChanged += data =>
            {
                DispatchEvent("clipboardChanged", data);
            };

            ClearTempFolder();
        }

        /// <summary>
        /// Empties the temp folder when the garbage collector finalizes the helper, so image files
        /// written by OpenImage do not outlive it.
        /// </summary>
        ~ClipboardHelper()
        {
            ClearTempFolder();
        }

        /// <summary>
        /// The folder is cleared before the watcher starts, so each listening session begins with
        /// no leftover image files.
        /// </summary>
        public void ListenClipboard()
        {
            ClearTempFolder();

            ClipboardWatcher.Start();
            OnTimeClearTempFolder();
        }

        /// <summary>
        /// Stopping the watcher only unregisters its clipboard listener. The timer is stopped but
        /// kept, and the next ListenClipboard replaces it with a new one.
        /// </summary>
        public void RemoveListenClipboard()
        {
            ClipboardWatcher.Stop();

            ClearTempFolder();
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Returns the history as JSON. Frozen flags are reset and the list is sorted by time under
        /// the lock, then the list is copied into the reused clipboardList. If any step throws,
        /// Status becomes "fail" and whatever was copied so far is still serialized.
        /// </summary>
        public string GetList()
        {
            try
            {
                lock(thisLock)
                {
                    ClipboardListHandler.GetInstance().ResetFrozenStatus();
                    ClipboardListHandler.GetInstance().SortClipboardListByTime();
                }

                // Items are copied rather than shared, so blanking Content below leaves the stored
                // list unchanged.
                clipboardList.ItemList.Clear();
                foreach(var item in ClipboardListHandler.GetInstance().clipboardList)
                {
                    // Only Link and File items keep their content in the JSON. Text items send
                    // just their abstract, and image items send just their thumbnail data URI,
                    // which keeps the payload small.
                    string content = item.Type == ContentType.Link || item.Type == ContentType.File ? item.Content : "";
                    var newItem = new ClipboardItem
                    {
                        AbstractInfo = item.AbstractInfo,
                        Content = content,
                        FrozenStatus = item.FrozenStatus,
                        Hash = item.Hash,
                        Id = item.Id,
                        Time = item.Time,
                        Type = item.Type
                    };
                    clipboardList.ItemList.Add(newItem);
                }

                clipboardList.Status = "success";
            }
            catch(Exception e)
            {
                LogUtil.Logger.Info("GetList exception, message: " + e.Message);
                clipboardList.Status = "fail";
            }

            return clipboardList.ToJson();
        }

        /// <summary>
        /// Puts a stored item back on the system clipboard. Returns false for an empty id, an
        /// unknown id, a file item with no path, a file that cannot be confirmed to exist, or an
        /// exception. Returns true otherwise.
        /// </summary>
        public bool CopyItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                LogUtil.Logger.Info("CopyItem id is null");
                return false;
            }

            bool ret = false;
            try
            {
                // The search compares the trimmed argument with stored ids exactly, so case and
                // inner whitespace must match.
                ClipboardItem item = ClipboardListHandler.GetInstance().clipboardList.Find(t => t.Id.Equals(id.Trim()));
                if (item == null)
                {
                    LogUtil.Logger.Info("CopyItem get item null, id: " + id);
                    return false;
                }

                switch (item.Type)
                {
                    case ContentType.Text:
                    case ContentType.Link:
                        {
                            // Setting the counter to 2 makes ClipboardWatcher.WndProc consume the
                            // next two clipboard update messages, so this write is not recorded
                            // again as a new history entry.
                            ClipboardWatcher.iManualSetClipboard = 2;
                            // The data is kept after the process exits, and the call is retried up
                            // to 10 times, 200 ms apart, if the clipboard is held by another
                            // process.
                            Clipboard.SetDataObject(item.Content, true, 10, 200);
                            break;
                        }
                    case ContentType.Image:
                        {
                            ClipboardWatcher.iManualSetClipboard = 2;
                            // Content for an image item is the base64 of the full image. If
                            // decoding gives null, nothing is placed on the clipboard.
                            using (Image image = Util.Util.Base64ToImage(item.Content))
                            {
                                if (image != null)
                                {
                                    Clipboard.SetDataObject(image, true, 10, 200);
                                }
                            }
                            break;
                        }
                    case ContentType.File:
                        {
                            // File items store the full path as their content, which is set when
                            // ClipboardWatcher records a single dropped file.
                            if (string.IsNullOrEmpty(item.Content))
                            {
                                LogUtil.Logger.Info("CopyItem fail, get file content null, id: " + id);
                                return false;
                            }

                            bool bExist = false;
                            // bExist starts as false, so unless the wrapped File.Exists call has
                            // set it, the file is treated as missing and the copy is refused.
                            Util.Util.CallWithTimeout(1000, () => 
                            {
                                bExist = File.Exists(item.Content);
                            });
                            if (!bExist)
                            {
                                LogUtil.Logger.Info("CopyItem fail, file is not exist, file name: " + item.Content);
                                return false;
                            }

                            // The path is placed on the clipboard as a one-entry file drop list,
                            // so pasting acts like pasting the file itself.
                            StringCollection files = new StringCollection();
                            files.Add(item.Content);
                            ClipboardWatcher.iManualSetClipboard = 2;
                            Clipboard.SetFileDropList(files);
                            break;
                        }
                }

                ret = true;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Info("CopyItem exception: " + e.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Deletes one history entry. When the id is the newest entry's id, the system clipboard is
        /// cleared first, so the deleted content is not still there to paste.
        /// </summary>
        public bool DeleteItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                LogUtil.Logger.Info("DeleteItem id is null");
                return false;
            }

            bool ret = false;
            try
            {
                // GetLatestId returns a number. Both sides are compared as trimmed strings, so an
                // id of " 12 " matches a latest id of 12.
                if (id.Trim().Equals(ClipboardListHandler.GetInstance().GetLatestId().ToString().Trim()))
                {
                    Clipboard.Clear();
                }

                lock (thisLock)
                {
                    ret = ClipboardListHandler.GetInstance().Delete(id);
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Info("DeleteItem got exception, message: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Empties both the system clipboard and the stored history. Returns false if either step
        /// throws, and in that case the clipboard may already have been cleared.
        /// </summary>
        public bool ClearList()
        {
            try
            {
                Clipboard.Clear();
                lock (thisLock)
                {
                    ClipboardListHandler.GetInstance().ClearList();
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ClearList got exception, message: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Marks an item as frozen rather than removing it, so RevertDeleteItem can restore it.
        /// GetList resets all frozen flags before building its list.
        /// </summary>
        public bool PreDeleteItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                LogUtil.Logger.Info("PreDeleteItem id is null");
                return false;
            }

            bool ret = false;
            try
            {
                lock (thisLock)
                {
                    ret = ClipboardListHandler.GetInstance().UpdateFrozenStatus(id, true);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("PreDeleteItem got exception, message: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Reverses PreDeleteItem by clearing the frozen flag for the given id. Returns the
        /// handler's result, or false if it throws.
        /// </summary>
        public bool RevertDeleteItem(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                LogUtil.Logger.Info("RevertDeleteItem id is null");
                return false;
            }

            bool ret = false;
            try
            {
                lock (thisLock)
                {
                    ret = ClipboardListHandler.GetInstance().UpdateFrozenStatus(id, false);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("RevertDeleteItem got exception, message: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Opens only paths recorded as File items in the history, through the shell's default
        /// handler. If launching throws, it falls back to the system Open With dialog and returns
        /// whether that dialog could be started.
        /// </summary>
        public bool OpenFile(string fileName)
        {
            bool ret = false;
            // Paths that are not recorded, and empty paths, are refused before the file system is
            // touched.
            if (!IsRecordedFile(fileName))
            {
                LogUtil.Logger.Info("OpenFile error, file is not in clipboard list, filename: " + fileName);
                return false;
            }

            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    Process.Start(fileName);
                    ret = true;
                }
                else
                {
                    LogUtil.Logger.Info("OpenFile error, file not exist, filename: " + fileName);
                }
            }
            catch (Exception e)
            {
                // Any launch failure, such as a missing file association, reaches this fallback.
                // An existence failure does not reach it and only returns false.
                LogUtil.Logger.Info("OpenFile exception, show open with dialog: " + e.Message);
                ret = ShowOpenWithDialog(fileName);
            }

            return ret;
        }

        /// <summary>
        /// Only URLs that TryGetWebUri accepts as http or https are passed to the shell, so other
        /// schemes are never started.
        /// </summary>
        public bool OpenUrl(string url)
        {
            try
            {
                Uri uri;
                if (!TryGetWebUri(url, out uri))
                {
                    LogUtil.Logger.Info("OpenUrl error, not a web link: " + url);
                    return false;
                }

                Process.Start(uri.AbsoluteUri);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("OpenUrl exception: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Writes an image item to the temp folder as "&lt;id&gt;.png" and opens it. Returns false
        /// for an unknown id, an undecodable image or an exception. An item that is not an image,
        /// or has no content, skips the body and returns true.
        /// </summary>
        public bool OpenImage(string id)
        {
            try
            {
                ClipboardItem item = ClipboardListHandler.GetInstance().clipboardList.Find(t => t.Id.Equals(id.Trim()));
                if (item == null)
                {
                    LogUtil.Logger.Info("OpenImage get item null, id: " + id);
                    return false;
                }

                if (item.Type == ContentType.Image && !string.IsNullOrEmpty(item.Content))
                {
                    // The folder is created on demand, because ClearTempFolder may have removed
                    // its contents, or the folder itself, at any time.
                    string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), tempFolderPath);
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // Named after the id, so opening the same item again overwrites its earlier
                    // file instead of adding a new one.
                    string path = Path.Combine(folderPath, id + ".png");
                    Image image = Util.Util.Base64ToImage(item.Content);
                    if (image == null)
                    {
                        LogUtil.Logger.Warn("convert content to image failed!, id: " + id);
                        return false;
                    }

                    using (Bitmap bitmap = new Bitmap(image))
                    {
                        // The old file is deleted before saving, so Bitmap.Save writes into a
                        // fresh file instead of over an existing one.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        bitmap.Save(path, ImageFormat.Png);
                    }

                    OpenImageFile(path);
                }

                // Reached even when OpenImageFile refuses the file or fails to launch it, since
                // that method reports nothing back.
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("OpenImage exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Matches the path against File items ignoring case, following how Windows compares paths.
        /// For example, "C:\A.txt" matches a stored "c:\a.txt".
        /// </summary>
        private bool IsRecordedFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            ClipboardItem item = ClipboardListHandler.GetInstance().clipboardList.Find(t => t.Type == ContentType.File
                && string.Equals(t.Content, fileName, StringComparison.OrdinalIgnoreCase));
            return item != null;
        }

        private static bool TryGetWebUri(string url, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            string text = url.Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }

            // Any text that already contains "://" but failed the check above has a scheme other
            // than http or https, so it is not rewritten.
            if (text.Contains("://") || !Uri.TryCreate(Uri.UriSchemeHttp + "://" + text, UriKind.Absolute, out uri))
            {
                uri = null;
                return false;
            }

            return uri.Scheme == Uri.UriSchemeHttp;
        }

        /// <summary>
        /// Starts OpenWith.exe from the system directory with the path as its argument. Returns
        /// true once the process has started, whatever the user then picks.
        /// </summary>
        private bool ShowOpenWithDialog(string fileName)
        {
            try
            {
                Process.Start(Path.Combine(Environment.SystemDirectory, "OpenWith.exe"), fileName);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ShowOpenWithDialog exception: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// AutoReset makes the timer fire again and again. Elapsed runs on a thread-pool thread, so
        /// ClearTempFolder may run at the same time as OpenImage is writing a file.
        /// </summary>
        private void OnTimeClearTempFolder()
        {
            timer = new System.Timers.Timer();
            timer.AutoReset = true;
            // 43,200,000 ms is 12 hours between cleanups.
            timer.Interval = 43200000;
            timer.Elapsed += (sender, e) =>
            {
                LogUtil.Logger.Info("Timer to clear temp folder");
                ClearTempFolder();
            };

            timer.Start();
        }

        /// <summary>
        /// Empties the folder under LocalApplicationData that OpenImage writes to.
        /// </summary>
        private void ClearTempFolder()
        {
            Util.Util.ClearFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), tempFolderPath));
        }

        /// <summary>
        /// Checks the file's leading bytes rather than its extension. A file shorter than two bytes
        /// makes ReadByte throw, which is caught and gives false.
        /// </summary>
        private bool IsPicture(string fileName)
        {
            bool ret = false;
            try
            {
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader bReader = new BinaryReader(fileStream))
                    {
                        // Each byte is turned into its decimal text and the two texts are joined,
                        // to match the form of the FILECLASS constants.
                        byte[] fileClass = new byte[2];
                        fileClass[0] = bReader.ReadByte();
                        string fileType = fileClass[0].ToString();
                        fileClass[1] = bReader.ReadByte();
                        fileType += fileClass[1].ToString();
                        if (fileType.Equals(FILECLASS_JPG) || fileType.Equals(FILECLASS_GIF)
                            || fileType.Equals(FILECLASS_BMP) || fileType.Equals(FILECLASS_PNG))
                        {
                            ret = true;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Info("Check IsPicture exception: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Launches the saved image with the default viewer, but only when its header matches a
        /// known picture type. If that launch throws, it starts rundll32 with the Windows Photo
        /// Viewer entry point in full-screen mode, and a failure there is only logged.
        /// </summary>
        private void OpenImageFile(string fileName)
        {
            if (IsPicture(fileName))
            {
                try
                {
                    Process.Start(fileName);
                }
                catch(Exception e)
                {
                    LogUtil.Logger.Info("OpenImageFile by default exception, try to open it by system photo viewer:" + e.Message);

                    try
                    {
                        // The DLL path is quoted because Program Files contains a space. The image
                        // path is passed after the entry point name.
                        string param = string.Format(@"""{0}\Windows Photo Viewer\PhotoViewer.dll"", ImageView_Fullscreen  {1} ", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), fileName);
                        Process.Start(Path.Combine(Environment.SystemDirectory, "rundll32.exe"), param);
                    }
                    catch(Exception e1)
                    {
                        LogUtil.Logger.Info("OpenImageFile with system photo viewer exception" + e1.Message);
                    }
                }
            }
        }
    }
}
