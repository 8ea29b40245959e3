/*
 * Exposes file operations to a script host through COM: a save dialog, plain text reads and
 * writes, and lookups and creation of files under local data folders. Each public method reports
 * its result by handing it to a caller-supplied callback through COMHelper.InvokeJsCallBack
 * instead of returning it. Failures are logged and turned into a null or false result, or into a
 * message for a separate exception callback. The dispatcher given at construction is passed to
 * every COMHelper and to each StorageItemWrapper built here.
 */
namespace GarneVel.InjectionObject.Components
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Evritra.VantageService.Utilities.LogUtil;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using Windows.Security.Cryptography;
    using Windows.Storage;
    using Windows.Storage.Streams;
    using WidgetShared.Utilities;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// File IO Api object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class FileIO
    {
        /// <summary>
        /// UI dispatcher object service.
        /// </summary>
        private IVantageUiDispatcher uiDispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileIO"/> class.
        /// </summary>
        /// <param name="dispather">Injected dispather.</param>
        public FileIO(IVantageUiDispatcher dispather)
        {
            // Every callback in this class, and every StorageItemWrapper made by TryGetItemAsync,
            // uses this same dispatcher instance.
            this.uiDispatcher = dispather;
        }

        /// <summary>
        /// Gets LocalPath.
        /// Get add-in Local folder.
        /// </summary>
        public string LocalPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\Vantage\AddinData\BatteryWidgetAddin\");

        /// <summary>
        /// Returns at once. The chosen path, or null if the dialog is cancelled, reaches the
        /// callback later. The dialog and the callback both run inside the delegate given to
        /// uiDispatcher.RunAsync, not on the thread-pool thread that Task.Run starts.
        /// </summary>
        public void ShowPickSaveFileAsync(string title, string fileName, string filter, object callback)
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        await this.uiDispatcher.RunAsync(() =>
                        {
                            var filePath = this.ShowSaveFileDialog(title, fileName, filter);
                            new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, filePath);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions that surface from awaiting RunAsync land here. The
                        // callback then gets null, so a failure looks the same as a cancelled
                        // dialog.
                        LogUtil.Logger.Error("VantageAPI::ShowPickSaveFileAsync() exception: " + ex.Message);
                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, new object[] { null });
                    }
                });
        }

        /// <summary>
        /// The method contains no await, so the whole file is read on the caller's thread before
        /// the returned Task completes. The callback gets the text, or null when the path is empty,
        /// the file does not exist, or reading throws.
        /// </summary>
        public async Task ReadTextAsync(string filePath, object callback)
        {
            try
            {
                // File.Exists is false for directories and for paths the process cannot check, so
                // those cases also yield null rather than an exception.
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    string content = File.ReadAllText(filePath);
                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, content);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("VantageAPI::ReadTextAsync() exception: $" + ex.Message);
            }

            new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, new object[] { null });
        }

        /// <summary>
        /// The callback gets true after a successful write and false otherwise. An empty string
        /// counts as failure, so writing "" never truncates a file; it just reports false without
        /// touching the disk.
        /// </summary>
        public async Task WriteTextAsync(string filePath, string content, object callback)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(content))
                {
                    // Creates the file or overwrites it completely. A relative filePath resolves
                    // against the process's current directory.
                    File.WriteAllText(filePath, content);
                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("VantageAPI::WriteTextAsync() exception: " + ex.Message);
            }

            new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, false);
        }

        /// <summary>
        /// To get a file or folder from LocalFolder.
        /// </summary>
        /// <param name="name">Name of the file or folder to find</param>
        /// <param name="callback">Callback.</param>
        public void TryGetItemAsync(string name, object callback)
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        // The name is looked up in ApplicationData.Current.LocalFolder. The other
                        // methods here use the user's LocalApplicationData path instead. A missing
                        // item gives null, and a found one is wrapped so the script can rename,
                        // delete or inspect it.
                        IStorageItem item = await ApplicationData.Current.LocalFolder.TryGetItemAsync(name);
                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, item == null ? null : new StorageItemWrapper(item, this.uiDispatcher));
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("VantageAPI::TryGetItemAsync() exception: " + ex.Message);
                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, new object[] { null });
                    }
                });
        }

        /// <summary>
        /// Try get file in Local folder.
        /// </summary>
        /// <param name="fileName">Name of the File that to get</param>
        /// <param name="callback">Callback.</param>
        /// <param name="exceptionCallback">Callback for exception.</param>
        public void GetLocalFolderFileAsync(string fileName, object callback, object exceptionCallback)
        {
            Task.Run(() =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // The file is looked up directly under the user's LocalApplicationData
                            // folder, not under LocalPath.
                            string localPath =
                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            // Path.Combine returns fileName unchanged when it is rooted, so an
                            // absolute name is checked as-is. For example, "a\b.json" becomes
                            // LocalApplicationData\a\b.json. On success the callback gets that
                            // path as the filePath property of a JSON object from
                            // SerializeUtil.ToJson.
                            if (File.Exists(Path.Combine(localPath, fileName)))
                            {
                                string json = SerializeUtil.ToJson(new { filePath = Path.Combine(localPath, fileName) });
                                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, json);
                                return;
                            }
                        }

                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, new object[] { null });
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error($"VantageAPI::GetLocalFolderFileAsync() exception: ${ex.Message}");
                        // Errors go to exceptionCallback with the message text. The normal
                        // callback is not called in this case.
                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(exceptionCallback, ex.Message);
                    }
                });
        }

        /// <summary>
        /// Create a file in the local folder.
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="createOption">option to create or replace existing file: generateUniqueName, replaceExisting</param>
        /// <param name="callback">Callback for invoke</param>
        /// <param name="exceptionCallback">Callback for exption</param>
        public void CreateLocalFolderFileAsync(string fileName, string createOption, object callback, object exceptionCallback)
        {
            Task.Run(() =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(createOption))
                        {
                            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
                            // The match is case-sensitive, so "ReplaceExisting" or
                            // "generateUniqueName" both fall through and the callback receives
                            // null.
                            if (createOption.Equals("replaceExisting", StringComparison.InvariantCulture))
                            {
                                // File.Create makes the file or truncates an existing one to zero
                                // length. Closing the returned stream straight away releases the
                                // handle so the script can open the path later.
                                File.Create(filePath).Close();
                                string json = SerializeUtil.ToJson(new { filePath });
                                new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, json);
                                return;
                            }

                            // Not support other option now.
                        }

                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback, new object[] { null });
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error($"VantageAPI::CreateLocalFolderFileAsync() exception: ${ex.Message}");
                        new COMHelper(this.uiDispatcher).InvokeJsCallBack(exceptionCallback, ex.Message);
                    }
                });
        }

        /// <summary>
        /// Runs modally on the calling thread and starts in the user's Documents (Personal) folder.
        /// The using block disposes the dialog whichever way it closes.
        /// </summary>
        private string ShowSaveFileDialog(string title, string fileName, string filter)
        {
            using (var dlg = new SaveFileDialog()
            {
                Title = title,
                Filter = filter,
                FileName = fileName,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.FileName;
                }

                return null;
            }
        }
    }
}
