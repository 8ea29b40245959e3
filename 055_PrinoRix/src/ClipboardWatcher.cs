/*
 * Watches the Windows clipboard from a hidden, message-only window that runs its own message loop
 * on a background STA thread. Each clipboard update message is turned into a text, link, image or
 * single-file ClipboardItem. The item is checked for duplicates against the previous capture and
 * then stored or merged through ClipboardListHandler. The stored item, minus its bulky content, is
 * then raised as JSON through the static ClipboardChanged event. Start must run before any
 * messages arrive, and Stop only unregisters the listener. The public static counter
 * iManualSetClipboard lets callers suppress the notifications caused by their own clipboard
 * writes.
 */
using PrinoRix.Handlers;
using PrinoRix.Model;
using PrinoRix.Util;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WidgetShared.Utilities;

namespace PrinoRix
{
    /// <summary>
    /// A Form subclass, used only for its window handle and message loop. Its single live instance
    /// is kept in mInstance, which SetVisibleCore sets.
    /// </summary>
    class ClipboardWatcher : Form
    {
        public delegate void EventHandler(string data);
        /// <summary>
        /// Counts upcoming clipboard update messages to swallow. ClipboardHelper sets it to 2
        /// before writing, and WndProc decrements it by one per message instead of recording that
        /// message.
        /// </summary>
        public static int iManualSetClipboard = 0;
        private static ClipboardWatcher mInstance;
        /// <summary>
        /// Clipboard format names. If the clipboard holds any of these formats, the whole change is
        /// ignored.
        /// </summary>
        private string[] clipboardIgnoreTag;
        private string lastContent = string.Empty;
        private object thisLock = new object();
        private ClipboardWatcher()
        {
            // Tags come as one comma-separated string and are split without trimming, so spaces
            // around commas become part of the format name.
            clipboardIgnoreTag = Util.Util.GetClipboardIgnoreTagFromHyp().Split(',');
        }

        /// <summary>
        /// When the watcher is finalized, the form is closed on its own UI thread through Invoke,
        /// because a window must be closed by the thread that created it. It is then disposed, and
        /// the static reference is cleared.
        /// </summary>
        ~ClipboardWatcher()
        {
            if (mInstance != null && mInstance.IsHandleCreated)
            {
                mInstance.Invoke(new MethodInvoker(mInstance.Close));
                mInstance.Dispose();
                mInstance = null;
            }
        }

        /// <summary>
        /// Reads the clipboard image by trying sources in a fixed order: a "PNG" stream, then a
        /// Firefox HTML-info stream, then a "System.Drawing.Bitmap" object, and finally
        /// Clipboard.GetImage. Any exception, including a data stream that is not a MemoryStream,
        /// gives null.
        /// </summary>
        public Bitmap GetImage()
        {
            try
            {
                IDataObject iData = Clipboard.GetDataObject();
                // GetFormats(true) also lists formats that the system can convert to, not only
                // those placed on the clipboard directly.
                if (iData == null || iData.GetFormats(true) == null || iData.GetFormats(true).Length == 0)
                {
                    return null;
                }

                // Only the first format is used to choose the Bitmap branch below. The other
                // branches check the whole list.
                string firstFormat = iData.GetFormats(true).First();
                // PNG is tried first, since when it is present it is preferred over the other
                // formats.
                if (iData.GetFormats(true).Contains("PNG", StringComparer.OrdinalIgnoreCase))
                {
                    LogUtil.Logger.Info("GetImage format PNG");
                    using (MemoryStream stream = (MemoryStream)iData.GetData("PNG"))
                    {
                        if (stream == null)
                        {
                            return null;
                        }

                        stream.Position = 0;

                        // Bitmap needs its stream to stay open while it is alive, so it is built on
                        // a copy that the using block does not dispose.
                        return new Bitmap(new MemoryStream(stream.ToArray()));
                    }
                }
                else if (firstFormat == DataFormats.Bitmap || iData.GetFormats().Contains("text/_moz_htmlinfo", StringComparer.OrdinalIgnoreCase))
                {
                    LogUtil.Logger.Info("GetImage format First == Bitmap");
                    // When only the first format is Bitmap, this stream is usually absent, and the
                    // later fallbacks are tried instead.
                    using (MemoryStream stream = (MemoryStream)iData.GetData("text/_moz_htmlinfo"))
                    {
                        if (stream == null)
                        {
                            return (iData.GetData("System.Drawing.Bitmap") as Bitmap) ?? (Clipboard.GetImage() as Bitmap);
                        }

                        stream.Position = 0;

                        return new Bitmap(new MemoryStream(stream.ToArray()));
                    }
                }
                else if (iData.GetFormats(true).Contains("System.Drawing.Bitmap", StringComparer.OrdinalIgnoreCase))
                {
                    // Reached only when neither PNG nor the first-format or Firefox test matched.
                    return (Bitmap)iData.GetData("System.Drawing.Bitmap");
                }
                else
                {
                    return Clipboard.GetImage() as Bitmap;
                }
            }
            catch
            {
                // Every failure is reported as no image, and SaveClipbaordItem then skips the
                // capture.
                return null;
            }
        }

        /// <summary>
        /// Static, so subscribers receive changes from whichever watcher instance is running. The
        /// argument is the JSON of the stored item with its bulky content removed.
        /// </summary>
        public static event ClipboardWatcher.EventHandler ClipboardChanged;

        /// <summary>
        /// Each call starts a new background STA thread with its own message loop. STA is required
        /// for the OLE-based clipboard calls, and a background thread does not keep the process
        /// alive.
        /// </summary>
        public static void Start()
        {
            var t = new Thread(
               (x) =>
               {
                   // Application.Run shows the form, which calls SetVisibleCore, where the handle
                   // is created and the listener is registered.
                   Application.Run(new ClipboardWatcher());
               })
            {
                Name = "ClipBorad",
                IsBackground = true
            };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// Unregisters the clipboard listener only. The window and its thread keep running, and a
        /// later Start creates a further window and thread.
        /// </summary>
        public static void Stop()
        {
            if (mInstance != null && mInstance.IsHandleCreated)
            {
                NativeMethod.RemoveClipboardFormatListener(mInstance.Handle);
            }
        }
        /// <summary>
        /// Runs when Application.Run makes the form visible. It creates the handle, makes the
        /// window message-only, registers it for clipboard updates, and then keeps the window
        /// hidden.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            CreateHandle();

            mInstance = this;

            // Making it a child of HWND_MESSAGE turns it into a message-only window, which is
            // never shown and receives no broadcast messages.
            NativeMethod.SetParent(mInstance.Handle, NativeMethod.HWND_MESSAGE);
            NativeMethod.AddClipboardFormatListener(mInstance.Handle);
            base.SetVisibleCore(false);
        }

        /// <summary>
        /// This override unregisters the listener and then releases form resources through
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mInstance != null && mInstance.IsHandleCreated)
            {
                NativeMethod.RemoveClipboardFormatListener(mInstance.Handle);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Next window in the older clipboard-viewer chain, which is kept up to date here and
        /// receives forwarded messages. WM_CHANGECBCHAIN (0x030D) and WM_CLIPBOARDUPDATE (0x031D)
        /// are the standard Win32 message ids.
        /// </summary>
        static IntPtr nextClipboardViewer;
        private const int WM_CHANGECBCHAIN = 0x030D;
        public const int WM_CLIPBOARDUPDATE = 0x031D;
        private const int ABSTRACT_LENGTH = 90;
        private const int THUMBNAIL_WIDTH = 176;
        private const int THUMBNAIL_HEIGHT = 95;
        private long lastNotifyTime;
        private Bitmap lastImage;

        /// <summary>
        /// Handles the two clipboard messages and returns without calling the base handler for
        /// them. Every other message goes to the base Form.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Chain maintenance: if the window being removed is our successor, its own
                // successor takes its place. Otherwise the message is passed down the chain.
                case WM_CHANGECBCHAIN:
                    {
                        if (m.WParam == nextClipboardViewer)
                        {
                            nextClipboardViewer = m.LParam;
                        }
                        else
                        {
                            NativeMethod.SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                        }
                        return;
                    }
                case WM_CLIPBOARDUPDATE:
                    {
                        // While the counter is positive, an update is counted off and not
                        // recorded, so the clipboard writes made by ClipboardHelper are not
                        // captured again.
                        if (iManualSetClipboard > 0)
                        {
                            iManualSetClipboard--;
                        }
                        else
                        {
                            OnClipboardChanged();
                        }

                        // Forwarded in both branches, so the next window in the chain also sees
                        // every update.
                        NativeMethod.SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                        return;
                    }
                default:
                    {
                        break;
                    }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Checks clipboard content in priority order: text, then image, then file drop list. Only
        /// the first kind found is recorded. Any exception is logged and the change is dropped.
        /// </summary>
        private void OnClipboardChanged()
        {
            try
            {
                // One matching ignore tag is enough to skip the whole change before any data is
                // read.
                foreach (string tag in clipboardIgnoreTag)
                {
                    if (Clipboard.ContainsData(tag))
                    {
                        LogUtil.Logger.Info("Ignore clipboard as it contains tag:" + tag);
                        return;
                    }
                }

                if (Clipboard.ContainsText())
                {
                    string content = string.Empty;
                    content = Clipboard.GetText();
                    // Util.IsUrl decides whether text is stored as a Link, which keeps its full
                    // content in the JSON events, or as Text, which does not.
                    ContentType type = Util.Util.IsUrl(content) ? ContentType.Link : ContentType.Text;
                    LogUtil.Logger.Info("Get a text clipboard info(" + Util.Util.GetCurrentTicksForJs() + "): length " + (content == null ? 0 : content.Length));
                    SaveClipbaordItem(type, content, "");
                }
                else if (Clipboard.ContainsImage())
                {
                    Bitmap image = GetImage();
                    LogUtil.Logger.Info("Get a image clipboard info(" + Util.Util.GetCurrentTicksForJs() + "): ");
                    SaveClipbaordItem(ContentType.Image, "", "", image);
                }
                else if(Clipboard.ContainsFileDropList())
                {
                    StringCollection files = Clipboard.GetFileDropList();
                    // Only a single dropped item is recorded. Several files, or a directory, are
                    // logged and ignored.
                    if(files.Count == 1)
                    {
                        FileInfo fileInfo = new FileInfo(files[0]);
                        if((fileInfo.Attributes & FileAttributes.Directory) != 0) // ignore directory
                        {
                            LogUtil.Logger.Info("Get a directory clipboard info, ignore it.");
                        }
                        else
                        {
                            // The full path becomes the content used by CopyItem and OpenFile, and
                            // the short name becomes the abstract.
                            SaveClipbaordItem(ContentType.File, fileInfo.FullName, fileInfo.Name);
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info("Get a multiple file clipboard info, ignore it.");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("Could not retrieve data off the clipboard.");
                    return;
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("OnClipboardChanged exception: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the stored item. For images, the abstract is a thumbnail data URI and the content
        /// is the full base64 image. For files, the abstract is the file name. For text, the
        /// abstract is the first 90 characters. The hash is computed from the final content.
        /// </summary>
        ClipboardItem GetClipboardItem(ContentType type, string content, string fileName, Bitmap image = null)
        {
            string abstractInfo = "";
            if (type == ContentType.Image && image != null)
            {
                int thumbnailWidth = THUMBNAIL_WIDTH;
                int thumbnailHeight = THUMBNAIL_HEIGHT;
                // Width to height ratio. The height limit is checked before the width limit.
                float rate = (float)image.Width / (float)image.Height;
                if (image.Height > THUMBNAIL_HEIGHT)
                {
                    // Example: a 1920×1080 image has a ratio of about 1.778, giving a thumbnail of
                    // 168×95.
                    thumbnailWidth = (int)((float)THUMBNAIL_HEIGHT * rate);
                }
                else if (image.Width > THUMBNAIL_WIDTH)
                {
                    // Example: a 400×50 image has a ratio of 8, giving a thumbnail of 176×22.
                    // Images within both limits keep their own size.
                    thumbnailHeight = (int)((float)THUMBNAIL_WIDTH / rate);
                }
                else
                {
                    thumbnailWidth = image.Width;
                    thumbnailHeight = image.Height;
                }

                // The abort callback always returns false and is never used. The format name comes
                // from the source image, because the thumbnail has its own raw format.
                using (Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, () => false, System.IntPtr.Zero))
                {
                    string format = GetImageFormatString(image.RawFormat);
                    abstractInfo = Util.Util.ImageToBase64(thumbnail);
                    abstractInfo = string.Format("data:image/{0};base64,{1}", format, abstractInfo);
                }

                // Replaces the empty content passed in by the caller, so the hash and the stored
                // content both describe the full image.
                content = Util.Util.ImageToBase64(image);
            }
            else if (type == ContentType.File)
            {
                abstractInfo = fileName;
            }
            else
            {
                // Null text is turned into an empty string, so the hash below works on a non-null
                // value.
                if (string.IsNullOrEmpty(content))
                {
                    content = "";
                    abstractInfo = "";
                }
                else
                {
                    abstractInfo = (content.Length > ABSTRACT_LENGTH) ? content.Substring(0, ABSTRACT_LENGTH) : content;
                }
            }

            return new ClipboardItem
            {
                Type = type,
                AbstractInfo = abstractInfo,
                Content = content,
                Time = Util.Util.GetCurrentTicksForJs(),
                Hash = content != null? Util.Util.GetHash(content) : null
            };
        }

        /// <summary>
        /// Maps a GDI+ ImageFormat to the lowercase name used in the data URI by comparing GUID
        /// strings. An unknown format returns "", which gives a URI starting "data:image/;base64,".
        /// </summary>
        string GetImageFormatString(ImageFormat format)
        {
            string formatGuid = format.Guid.ToString();
            if(string.Equals(formatGuid, ImageFormat.MemoryBmp.Guid.ToString()))
                return "memorybmp";
            else if(string.Equals(formatGuid, ImageFormat.Bmp.Guid.ToString()))
                return "bmp";
            else if (string.Equals(formatGuid, ImageFormat.Emf.Guid.ToString()))
                return "emf";
            else if (string.Equals(formatGuid, ImageFormat.Exif.Guid.ToString()))
                return "exif";
            else if (string.Equals(formatGuid, ImageFormat.Gif.Guid.ToString()))
                return "gif";
            else if (string.Equals(formatGuid, ImageFormat.Icon.Guid.ToString()))
                return "icon";
            else if (string.Equals(formatGuid, ImageFormat.Jpeg.Guid.ToString()))
                return "jpeg";
            else if (string.Equals(formatGuid, ImageFormat.Png.Guid.ToString()))
                return "png";
            else if (string.Equals(formatGuid, ImageFormat.Tiff.Guid.ToString()))
                return "tiff";
            else if (string.Equals(formatGuid, ImageFormat.Wmf.Guid.ToString()))
                return "wmf";

            return "";
        }

        /// <summary>
        /// Skips empty input, then decides between three paths: merge into the latest entry, drop
        /// as a duplicate, or store as a new entry. When the item is kept, it records this capture
        /// as the new comparison baseline and raises ClipboardChanged.
        /// </summary>
        private void SaveClipbaordItem(ContentType type, string content, string fileName, Bitmap image = null)
        {
            // Text, link and file items need non-empty content, and image items need a bitmap. The
            // content passed in for an image is always "".
            if((string.IsNullOrEmpty(content) && type != ContentType.Image) || (type == ContentType.Image && image == null))
            {
                LogUtil.Logger.Info("Donnot need save to clipboard as it is null, type:" + type.ToString());
                return;
            }

            try
            {
                bool bNeedSave = true;
                ClipboardItem item = GetClipboardItem(type, content, fileName, image);
                long currentTime = Util.Util.GetCurrentTicksForJs();
                // Images are compared with the previous bitmap, and everything else with the
                // previous text content. The similarity is logged before the decision is made.
                float fSimilar = (type == ContentType.Image ? Util.Util.GetSimilarityForPicture(lastImage, image) : (float)Util.Util.GetSimilarityWith(lastContent, content));
                LogUtil.Logger.Info(string.Format("GetSimilar Info is {0}, tickets: {1}", fSimilar, currentTime - lastNotifyTime));
                // Treated as a repeat when it arrives less than 200 GetCurrentTicksForJs units
                // after the last kept capture, is text or a link, the previous text is non-empty,
                // and the similarity is above zero.
                if (currentTime - lastNotifyTime < 200
                    && type != ContentType.Image && type != ContentType.File && !string.IsNullOrEmpty(lastContent) && fSimilar > 0.0f)
                {
                    // A quick follow-up that is a URL overwrites the newest stored entry under
                    // that entry's id. Any other quick follow-up is discarded.
                    if (Util.Util.IsUrl(content))
                    {
                        int id = ClipboardListHandler.GetInstance().GetLatestId();
                        item.Id = id.ToString();
                        lock (thisLock)
                        {
                            ClipboardListHandler.GetInstance().Update(item);
                        }
                    }
                    else
                    {
                        bNeedSave = false;
                    }
                }
                else if(type == ContentType.Image && lastImage != null && fSimilar== 1.0f)
                {
                    // An image identical to the previous one is dropped, and its bitmap is
                    // disposed here because nothing else keeps it.
                    bNeedSave = false;
                    image.Dispose();
                }
                else
                {
                    // The normal path: the handler stores the item as a new history entry.
                    lock (thisLock)
                    {
                        ClipboardListHandler.GetInstance().UpdateClipboard(item);
                    }
                }

                if (bNeedSave)
                {
                    // The parameter is saved rather than item.Content, so after an image capture
                    // lastContent is "" and the next text capture cannot be merged or dropped as a
                    // repeat.
                    lastContent = content;
                    if (lastImage != null && lastImage != image)
                    {
                        lastImage.Dispose();
                    }
                    lastImage = image;
                    lastNotifyTime = currentTime;
                    ClipboardItem newItem = new ClipboardItem
                    {
                        Time = item.Time,
                        Id = item.Id,
                        Type = item.Type,
                        Content = item.Content,
                        AbstractInfo = item.AbstractInfo,
                        Hash = item.Hash,
                        FrozenStatus = item.FrozenStatus
                    };
                    // Only links and files keep their content in the event, which matches the copy
                    // that ClipboardHelper.GetList builds.
                    if(newItem.Type != ContentType.Link && newItem.Type != ContentType.File)
                    {
                        newItem.Content = "";
                    }

                    // Raised on the watcher's own thread, so subscribers run there unless they
                    // marshal the call elsewhere.
                    ClipboardChanged?.Invoke(newItem.ToJson());
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Save to clipboard database got exception. error message : " + e.Message);
            }
        }

    }
}
