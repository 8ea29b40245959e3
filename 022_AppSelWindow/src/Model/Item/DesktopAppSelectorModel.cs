/*
 * Builds the tree of desktop applications from the common and per-user Start Menu folders through
 * the shell's COM folder interfaces, and serves it through the single shared Instance. LoadApps
 * resolves each folder with GetDirectoryItem, which walks it recursively with GetDesktopItems. It
 * then merges the per-user items into the common root and reorders everything with ReArrange, so
 * folders come before files and the last entry of each level is flagged. While walking, each kept
 * shortcut is resolved to its target and filtered, and every icon is added to the shared ImageList
 * under the item's ImageKey. The remaining members turn shell icons and GDI bitmaps into frozen
 * WPF image sources and free the native handles they create.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using AppSelWindow.AppSelectInterface;
using AppSelWindow.Properties;
using AppSelWindow.Utils;
namespace AppSelWindow.Model.Item
{
    /// <summary>
    /// Desktop Apps Selector
    /// </summary>
    public class DesktopAppSelectorModel
    {
        /// <summary>
        /// Stand Alone of StartMenu Directory
        /// </summary>
        private DirectoryItem _desktopDirItem = null;

        /// <summary>
        /// User Desktop Directory
        /// </summary>
        private DirectoryItem _currentUserDirItem = null;

        /// <summary>
        /// The the ImageLit for icon of Tree Node
        /// </summary>
        private ImageList _imageList = null;

        // Icon Id for system tool from DLL 
        const int ResIdSystemToolsIcon = 109;

        // Icon Id for standalone application from DLL
        const int ResIdWin10StandAloneAppIcon = 19;
        const int ResIdWin8StandAloneAppIcon = 1;

        /// <summary>
        /// Holds the result of the last LoadApps call; it is false until LoadApps has run.
        /// </summary>
        private bool _IsLoaded = false;

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint GetLastError();

        /// <summary>
        /// Frees the HBITMAP handles that Bitmap.GetHbitmap creates in loadBitmap and
        /// GetImageSourceFromBitmap; a handle that is not deleted stays allocated.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Until LoadApps replaces it, the root is an empty placeholder named from the resources.
        /// The image list starts with the large folder icon as its first image.
        /// </summary>
        public DesktopAppSelectorModel()
        {
            _desktopDirItem = new DirectoryItem();
            _desktopDirItem.Name = Resources.strstandaloneapp;
            _imageList = new ImageList();
            Image img = Native.ShellIcon.ShellIcon.GetLargeFolderIcon();
            _imageList.Images.Add(img);

            _currentUserDirItem = new DirectoryItem();
        }

        /// <summary>
        /// Get Stand Alone App Icon for win10
        /// </summary>
        public System.Windows.Media.ImageSource Win10StandaloneApplicationIcon
        {
            get
            {
                // Each read loads a new icon, converts it and disposes the icon, so callers get a
                // new image source every time, or null when the conversion fails.
                System.Drawing.Icon icon = ShellDll.ShellAPI.GetWin10StandloneApplicationsIcon(ResIdWin10StandAloneAppIcon);
                System.Windows.Media.ImageSource imageSource = GetImageSourceFromIcon(icon);
                icon.Dispose();

                return imageSource;
            }
        }

        /// <summary>
        /// Get Stand Alone App Icon for win8
        /// </summary>
        public System.Windows.Media.ImageSource Win8StandaloneApplicationIcon
        {
            get
            {
                // Works like the Win10 getter, but uses the Win8 resource id.
                System.Drawing.Icon icon = ShellDll.ShellAPI.GetWin8StandloneApplicationsIcon(ResIdWin8StandAloneAppIcon);
                System.Windows.Media.ImageSource imageSource = GetImageSourceFromIcon(icon);
                icon.Dispose();

                return imageSource;

            }
        }

        /// <summary>
        /// Get Stand Alone App Icon
        /// </summary>
        public System.Drawing.Image Win10StandaloneApplicationImage
        {
            get
            {
                System.Drawing.Icon icon = ShellDll.ShellAPI.GetWin10StandloneApplicationsIcon(ResIdWin10StandAloneAppIcon);
                // ToBitmap produces a separate Bitmap, so the icon can be disposed right after and
                // the caller owns the returned image.
                Image img = icon.ToBitmap();
                icon.Dispose();

                return img;
            }
        }

        /// <summary>
        /// Get System Tools Icon
        /// </summary>
        public System.Drawing.Image Win10SystemToolsImage
        {
            get
            {
                // Follows the same pattern as Win10StandaloneApplicationImage, using the system
                // tools icon.
                System.Drawing.Icon icon = ShellDll.ShellAPI.GetWin10SystemToolsIcon(ResIdSystemToolsIcon);
                Image img = icon.ToBitmap();
                icon.Dispose();

                return img;
            }
        }

        /// <summary>
        /// Get ImageList for tree view use
        /// </summary>
        public ImageList ImageList
        {
            get { return _imageList; }
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF BitmapSource through a temporary HBITMAP. Null input or
        /// a conversion error gives null. The finally block deletes the handle in every outcome,
        /// including when the catch returns.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            if (source != null)
            {
                // GetHbitmap creates a GDI bitmap handle that is released once converted.
                IntPtr hBitmap = source.GetHbitmap();
                System.Windows.Media.Imaging.BitmapSource bitmapSource = null;
                try
                {
                    bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap
                       (hBitmap, IntPtr.Zero, Int32Rect.Empty,
                          System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception) { return null; }
                finally { DeleteObject(hBitmap); }

                return bitmapSource;
            }
            else
            {
                return null;
            }
        }
        // The Win7 logo of standalone application image
        public BitmapSource Win7StandaloneApplicationIcon
        {
            get
            {
                System.Drawing.Bitmap bitmap = ShellDll.ShellAPI.GetWin7StartMenuImage();
                // A null bitmap from the shell API is passed on as null rather than converted.
                if (bitmap == null)
                {
                    return null;
                }
                else
                {
                    return loadBitmap(bitmap);
                }
            }
        }

        /// <summary>
        /// Create an image from a relative path
        /// </summary>
        public BitmapImage CreateImage(string path)
        {
            // The URI has to be set between BeginInit and EndInit, because BitmapImage rejects
            // property changes after initialization. EndInit starts the load, so a bad path shows
            // up there.
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri(path, UriKind.Relative);
            myBitmapImage.EndInit();

            return myBitmapImage;
        }


        public DirectoryItem DesktopDirectoryItem
        {
            get
            {
                return _desktopDirItem;
            }
        }

        public bool IsLoaded()
        {
            // Reports the outcome of the most recent LoadApps, so a caller can tell whether
            // DesktopDirectoryItem still holds the placeholder.
            return _IsLoaded;
        }

        /// <summary>
        /// The Main Logic of Initialition of DesktopAppSelector
        /// </summary>
        /// <returns></returns>
        public bool LoadApps()
        {
            // Only an exception makes the result false. If the common Start Menu lookup merely
            // returns false, the previous root is kept and the method still reports success.
            bool ret = true;
            try
            {
                DirectoryItem dirItemPublic = new DirectoryItem();
                if (GetDirectoryItem(ShellDll.ShellAPI.CSIDL.COMMON_STARTMENU, ref dirItemPublic))
                {
                    // The common Start Menu becomes the root and the per-user items are appended
                    // to its list. The two lists are simply concatenated; entries with the same
                    // name are not merged.
                    _desktopDirItem = dirItemPublic;

                    //Combin standalone app path
                    DirectoryItem dirItemPrivate = new DirectoryItem();
                    if (GetDirectoryItem(ShellDll.ShellAPI.CSIDL.STARTMENU, ref dirItemPrivate))
                    {
                        foreach (var item in dirItemPrivate.Items)
                        {
                            _desktopDirItem.Items.Add(item);
                        }
                    }

                    // ReArrange returns new directory nodes, so the root's children are replaced
                    // rather than reordered in place. An empty list makes ReArrange throw, which
                    // ends here as a false result.
                    _desktopDirItem.Items = ReArrange(_desktopDirItem.Items);
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            _IsLoaded = ret;
            return ret;
        }

        /// <summary>
        /// Get Directory Items
        /// </summary>
        /// <param name="folderID"></param>
        /// <param name="dirItem"></param>
        /// <returns></returns>
        private bool GetDirectoryItem(ShellDll.ShellAPI.CSIDL folderID, ref DirectoryItem dirItem)
        {
            // Resolves the CSIDL to a PIDL, binds the desktop folder to it and walks it. The
            // result is the first directory found at the top level, with the top level's loose
            // files added to it. Example: a top level of [Programs (folder), Foo.lnk] gives
            // Programs with Foo added to its children.
            bool ret = true;
            DirectoryItem dirResult = new DirectoryItem();

            IntPtr hwnd = IntPtr.Zero;
            try
            {
                System.IntPtr ptrdesktop;
                // The desktop folder is the root from which any PIDL can be bound; its pointer is
                // released after the walk.
                ShellDll.ShellAPI.SHGetDesktopFolder(out ptrdesktop);
                ShellDll.IShellFolder desktopFolder = (ShellDll.IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrdesktop, typeof(ShellDll.IShellFolder));

                int retValue;
                IntPtr pIdl = IntPtr.Zero;
                // 0 is S_OK. Any other result skips the walk while ret stays true, so the caller
                // receives an empty DirectoryItem.
                retValue = ShellDll.ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, folderID, out pIdl);
                if (retValue == 0)
                {
                    try
                    {
                        DirectoryItem startMenuDirItem = new DirectoryItem();
                        StringBuilder pszText = new StringBuilder(260);
                        System.Guid riid = ShellDll.ShellAPI.IID_IShellFolder;
                        System.IntPtr ptr;
                        desktopFolder.BindToObject(pIdl, IntPtr.Zero, ref riid, out ptr);
                        ShellDll.IShellFolder shellFolder = (ShellDll.IShellFolder)Marshal.GetTypedObjectForIUnknown(ptr, typeof(ShellDll.IShellFolder));
                        startMenuDirItem.Items = GetDesktopItems(shellFolder, ptrdesktop);

                        // If no top-level entry is a directory, dirResult stays the empty item
                        // created above and the loose files are dropped.
                        var firstDirectory = startMenuDirItem.Items.Where(x => x.ItemType == ItemType.Directory).ToList().FirstOrDefault();
                        if (firstDirectory != null)
                        {
                            DirectoryItem firstDirItem = firstDirectory as DirectoryItem;
                            if (firstDirItem != null)
                            {
                                foreach (var item in startMenuDirItem.Items)
                                {
                                    if (item.ItemType == ItemType.File)
                                    {
                                        firstDirItem.Items.Add(item);
                                    }

                                    // Every top-level entry, file or folder, is marked expanded.
                                    item.IsExpanded = true;
                                }
                            }

                            dirResult = firstDirItem;
                        }
                    }
                    catch (Exception)
                    {
                        ret = false;
                    }
                    finally
                    {
                        // The PIDL from SHGetSpecialFolderLocation comes from the COM task
                        // allocator, so it is freed here whether or not the walk threw.
                        Marshal.FreeCoTaskMem(pIdl);
                    }
                }

                // Balances the reference returned by SHGetDesktopFolder.
                Marshal.Release(ptrdesktop);
            }
            catch (Exception)
            {
                ret = false;
            }


            // The ref argument is overwritten only on success; on failure the caller's item is
            // left as it was passed.
            if (ret)
            {
                dirItem = dirResult;
            }

            return ret;
        }

        /// <summary>
        /// Rearrange the structure:
        /// Show directory first ,file last
        /// </summary>
        /// <param name="currentItems"></param>
        /// <returns></returns>
        private List<Item> ReArrange(List<Item> currentItems)
        {
            // Directories come first, in their original order. Each is copied into a new, expanded
            // node whose name gets one trailing space ("Accessories" becomes "Accessories ") and
            // whose children are rearranged the same way. Directories with no children are
            // dropped. The copies carry over the icon, image, display icon and type, but not Path
            // or ImageKey.
            var dirOnlyItems = currentItems.Where(x => x.ItemType == ItemType.Directory).ToList();
            List<Item> items = new List<Item>();
            foreach (var el in dirOnlyItems)
            {
                DirectoryItem dirItem = el as DirectoryItem;
                if (dirItem != null)
                {
                    if (dirItem.Items.Count() > 0)
                    {
                        DirectoryItem dir = new DirectoryItem();
                        dir.DisplayIcon = el.DisplayIcon;
                        dir.Icon = el.Icon;
                        dir.Image = el.Image;
                        dir.Type = el.Type;
                        dir.Name = el.Name + ' ';
                        dir.IsExpanded = true;
                        items.Add(dir);


                        dir.Items = ReArrange(dirItem.Items);
                    }
                }
            }

            // Files follow in their original order and are reused as they are, not copied.
            var fileOnlyItems = currentItems.Where(x => x.ItemType == ItemType.File).ToList();
            foreach (var el in fileOnlyItems)
            {
                FileItem fileItem = el as FileItem;
                items.Add(fileItem);
            }


            // Marks the final entry of this level; Last throws InvalidOperationException when the
            // level is empty.
            items.Last().IsLastChild = true;
            return items;
        }

        /// <summary>
        /// Judege the application display name and only choose Microsoft copoperate or Microsoft product as the desktop app item to dispaly
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsSystemFile(string fileName)
        {
            // Missing files give false, as do files whose version resource lacks a company name or
            // description. Both tests are case-sensitive: "Microsoft Corporation" with a
            // description starting "Microsoft" passes, while "microsoft" does not. In this class,
            // the answer only picks which icon a shortcut shows, not whether it is listed.
            if (File.Exists(fileName))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(fileName);
                if (string.IsNullOrEmpty(info.CompanyName) || string.IsNullOrEmpty(info.FileDescription))
                {
                    return false;
                }

                return info.CompanyName.Contains("Microsoft") && info.FileDescription.StartsWith("Microsoft");
            }

            return false;
        }

        /// <summary>
        /// Method for getting desktop apps from the file system
        /// </summary>
        /// <param name="shellFolder"></param>
        /// <param name="pIdl"></param>
        /// <returns></returns>
        private List<Item> GetDesktopItems(ShellDll.IShellFolder shellFolder, IntPtr pIdl)
        {
            // Walks one shell folder, hidden entries included, and returns the children it keeps.
            // Subfolders recurse and are kept only when non-empty. A shortcut is kept when its
            // target is empty, or when it points to an existing .exe that passes the filters
            // below. Each child PIDL from Next is freed once its entry is handled, on every path.
            List<Item> ret = new List<Item>();

            IntPtr pUnkn;
            shellFolder.EnumObjects(IntPtr.Zero, ShellDll.ShellAPI.SHCONTF.FOLDERS | ShellDll.ShellAPI.SHCONTF.NONFOLDERS | ShellDll.ShellAPI.SHCONTF.INCLUDEHIDDEN, out pUnkn);
            object nativepUnkn = Marshal.GetTypedObjectForIUnknown(pUnkn, typeof(ShellDll.IEnumIDList));
            try
            {
                ShellDll.IEnumIDList shellPidls = (ShellDll.IEnumIDList)nativepUnkn;

                // A one-element array, because GetAttributesOf takes an array of PIDLs; Next fills
                // its first slot.
                IntPtr[] rgelt = new IntPtr[1];
                Int32 fetched;
                IntPtr pStrRet = Marshal.AllocCoTaskMem(524);
                StringBuilder pszText = new StringBuilder(260);


                // Next returns 0 (S_OK) while it yields an item and a nonzero value once the
                // enumeration is exhausted, which ends the loop.
                while (shellPidls.Next(1, out rgelt[0], out fetched) == 0)
                {
                    // NORMAL gives the display name used as the tree label.
                    shellFolder.GetDisplayNameOf(rgelt[0], ShellDll.ShellAPI.SHGNO.NORMAL, pStrRet);

                    // When the name cannot be converted, the child is skipped and its PIDL is
                    // freed in the else branch.
                    if (ShellDll.ShellAPI.StrRetToBuf(pStrRet, rgelt[0], pszText, 260) == 0)
                    {
                        // The attribute mask is in/out: it asks for the folder and contents bits
                        // and comes back holding those that apply.
                        ShellDll.ShellAPI.SFGAO sfgao = ShellDll.ShellAPI.SFGAO.CONTENTSMASK | ShellDll.ShellAPI.SFGAO.FOLDER;
                        shellFolder.GetAttributesOf(1, rgelt, ref sfgao);
                        bool isDir = Convert.ToBoolean(sfgao & ShellDll.ShellAPI.SFGAO.FOLDER);
                        bool hasSubFolders = Convert.ToBoolean(sfgao & ShellDll.ShellAPI.SFGAO.CONTENTSMASK);

                        try
                        {
                            if (isDir)
                            {
                                //User Defined Folders
                                if (pszText.ToString() == "Data")
                                {
                                    // A continue inside the try still runs the finally, so the
                                    // skipped child's PIDL is freed.
                                    continue;
                                }

                                System.Guid riid = ShellDll.ShellAPI.IID_IShellFolder;
                                System.IntPtr ptrsubFolder;
                                // The child folder is bound as its own IShellFolder and passed to
                                // the recursive call.
                                shellFolder.BindToObject(rgelt[0], IntPtr.Zero, ref riid, out ptrsubFolder);
                                ShellDll.IShellFolder subFolder = (ShellDll.IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrsubFolder, typeof(ShellDll.IShellFolder));
                                Bitmap img = Native.ShellIcon.ShellIcon.GetSmallFolderIcon();
                                DirectoryItem dirItem = new DirectoryItem()
                                {
                                    Type = AppType.Desktop,
                                    Name = pszText.ToString(),
                                    Path = pszText.ToString(),
                                    Icon = GetImageSourceFromBitmap(img),
                                    Image = img,
                                    ImageKey = Guid.NewGuid(),
                                    Items = GetDesktopItems(subFolder, ptrsubFolder)
                                };

                                // Empty folders are left out of the tree, though their icon is
                                // still added to the image list below.
                                if (dirItem.Items.Count > 0)
                                {
                                    ret.Add(dirItem);
                                }

                                // The image list is keyed by the item's ImageKey string, so each
                                // node's icon can be found by that GUID, which is new for every
                                // item.
                                _imageList.Images.Add(dirItem.ImageKey.ToString(), dirItem.Image);
                            }
                            else
                            {
                                IntPtr pStrRetTargetPath = Marshal.AllocCoTaskMem(524);
                                StringBuilder pszTextTargetPath = new StringBuilder(260);
                                // FORPARSING returns the full file-system path of the shortcut
                                // file, which the shortcut reader needs; the display name fetched
                                // above is not a path.
                                shellFolder.GetDisplayNameOf(rgelt[0], ShellDll.ShellAPI.SHGNO.FORPARSING, pStrRetTargetPath);
                                ShellDll.ShellAPI.StrRetToBuf(pStrRetTargetPath, rgelt[0], pszTextTargetPath, 260);
                                Marshal.FreeCoTaskMem(pStrRetTargetPath);
                                string targetName = string.Empty;
                                string args = string.Empty;
                                // A false result, for a .ini file or a load error, skips the
                                // entry.
                                if (!GetShortcutTargetFile(pszTextTargetPath.ToString(), out targetName, out args))
                                {
                                    continue;
                                }

                                // The test is a lowercase substring match, so a target such as
                                // "C:\App\MyUpdate.exe" is skipped too, because "myupdate.exe"
                                // contains "update.exe".
                                if (targetName.ToLower().Contains("update.exe") || targetName.ToLower().Contains("uninstall.exe"))
                                {
                                    continue;
                                }
                                
                                {
                                    // An empty target keeps the entry, using the shortcut's own
                                    // path and icon.
                                    if (string.IsNullOrEmpty(targetName))
                                    {
                                        System.Drawing.Bitmap img = Native.ShellIcon.ShellIcon.GetSmallIcon(pszTextTargetPath.ToString());
                                        FileItem fileItem = new FileItem()
                                        {
                                            Type = AppType.Desktop,
                                            Name = pszText.ToString(),
                                            Path = pszTextTargetPath.ToString(),
                                            Image = img,
                                            Icon = GetImageSourceFromBitmap(img),
                                            ImageKey = Guid.NewGuid()
                                        };

                                        ret.Add(fileItem);
                                        _imageList.Images.Add(fileItem.ImageKey.ToString(), fileItem.Image);
                                    }
                                    else
                                    {
                                        if (!File.Exists(targetName))
                                        {
                                            // Retries without " (x86)": "C:\Program Files
                                            // (x86)\App\app.exe" becomes "C:\Program
                                            // Files\App\app.exe".
                                            targetName = targetName.Replace(" (x86)", "");
                                        }

                                        // A target that is still missing after the retry drops the
                                        // entry silently.
                                        if (File.Exists(targetName))
                                        {
                                            string ext = System.IO.Path.GetExtension(targetName);
                                            if (!string.IsNullOrEmpty(ext))
                                            {
                                                //add exe file only
                                                if (ext.ToLower() == ".exe")
                                                {
                                                    FileItem fileItem = new FileItem()
                                                    {
                                                        Type = AppType.Desktop,
                                                        Name = pszText.ToString(),
                                                        ImageKey = Guid.NewGuid(),
                                                    };

                                                    // Targets that IsSystemFile accepts take the
                                                    // shortcut's icon; all others take the icon of the
                                                    // executable itself.
                                                    if (IsSystemFile(targetName))
                                                    {
                                                        Bitmap img = Native.ShellIcon.ShellIcon.GetSmallIcon(pszTextTargetPath.ToString());
                                                        fileItem.Icon = GetImageSourceFromBitmap(img);
                                                        fileItem.Image = img;
                                                    }
                                                    else
                                                    {
                                                        Bitmap img = Native.ShellIcon.ShellIcon.GetSmallIcon(targetName);
                                                        fileItem.Icon = GetImageSourceFromBitmap(img);
                                                        fileItem.Image = img;
                                                    }

                                                    fileItem.Path = targetName;
                                                    // If the arguments contain "http" in any case, the
                                                    // entry is dropped. Otherwise, Path becomes the
                                                    // shortcut file and ArgsPath the executable. Without
                                                    // arguments, Path stays the executable.
                                                    if (!string.IsNullOrEmpty(args))
                                                    {
                                                        //Remove link with application by url like web appliction
                                                        if (args.ToLower().Contains("http"))
                                                        {
                                                            continue;
                                                        }

                                                        fileItem.Path = pszTextTargetPath.ToString(); //shortcut path
                                                        fileItem.ArgsPath = targetName;//target path
                                                    }

                                                    ret.Add(fileItem);
                                                    _imageList.Images.Add(fileItem.ImageKey.ToString(), fileItem.Image);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Runs whether the child was kept, skipped by continue or failed.
                            // Because the catch above is empty, an exception for one child drops
                            // only that child and the walk goes on.
                            Marshal.FreeCoTaskMem(rgelt[0]);
                        }
                    }
                    else
                    {
                        Marshal.FreeCoTaskMem(rgelt[0]);
                    }
                }

                // The STRRET buffer is shared by every child and freed once the loop ends.
                Marshal.FreeCoTaskMem(pStrRet);
            }
            finally
            {
                // Releases the enumerator even when the walk throws.
                Marshal.ReleaseComObject(nativepUnkn);
            }

            return ret;
        }

        /// <summary>
        /// Get the target path of the *.lnk file by the shell link API
        /// </summary>
        /// <param name="shortcutPath"></param>
        /// <returns></returns>
        private static string GetShortcutTargetPath(string shortcutPath)
        {
            var shortcut = (IShellLink)new CShellLink();
            ((IPersistFile)shortcut).Load(shortcutPath, 0);

            StringBuilder sb = new StringBuilder(1024);
            shortcut.GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
            return sb.ToString();
        }

        /// <summary>
        /// judge the *.lnk has the right target exe and
        /// Get the target path and the target argments of the shortcut file by API
        /// </summary>
        /// <param name="shortcutFilename"></param>
        /// <param name="path"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool GetShortcutTargetFile(string shortcutFilename, out string path, out string args)
        {
            // Returns false only for a .ini extension or an exception while loading; a missing
            // file still returns true with both outputs empty. The extension test is
            // case-sensitive, so ".INI" passes it and is left to the load.
            bool ret = true;
            path = string.Empty;
            args = string.Empty;
            try
            {
                //filterout desktop.ini
                if (".ini".Equals(System.IO.Path.GetExtension(shortcutFilename)))
                {
                    return false;
                }

                if (File.Exists(shortcutFilename))
                {
                    var shortcut = (IShellLink)new CShellLink();
                    ((IPersistFile)shortcut).Load(shortcutFilename, 0);
                    // ShortcutInfo supplies the target path and arguments of the loaded link.
                    ShortcutInfo info = new ShortcutInfo(shortcutFilename, shortcut);
                    path = info.TargetPath;
                    args = info.Arguments;
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret;
        }

        private string GetPath(IntPtr pidl)
        {
            StringBuilder sb = new StringBuilder(512);
            ShellDll.ShellAPI.SHGetPathFromIDList(pidl, sb);

            return sb.ToString();
        }

        /// <summary>
        /// Method for Getting the each desktop item icon
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        private static System.Windows.Media.ImageSource GetImageSourceFromIcon(System.Drawing.Icon icon)
        {
            // A null icon, an icon with no handle, or a conversion exception all give null.
            // Freezing makes the image read-only, which WPF requires before it can be used on a
            // thread other than the one that created it, as happens when LoadApps runs on a
            // background task.
            try
            {
                if (icon != null)
                {
                    if (icon.Handle == System.IntPtr.Zero)
                    {
                        return null;
                    }

                    var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                                                                                    System.Windows.Int32Rect.Empty,
                                                                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    bitmapSource.Freeze();
                    return bitmapSource;
                }
            }
            catch (System.Exception ex)
            {
                return null;
            }

            return null;
        }
        
        
        /// <summary>
        /// Method for Getting the each desktop item icon to distinguish tree node type in the view
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        private static System.Windows.Media.ImageSource GetImageSourceFromBitmap(Bitmap img)
        {
            // GetHbitmap creates a GDI handle on each call that is released once converted.
            try
            {
                if (img != null)
                {
                    // The inner finally deletes the handle even when the conversion throws, and
                    // the outer catch then turns that exception into null.
                    IntPtr hBitmap = img.GetHbitmap();
                    System.Windows.Media.Imaging.BitmapSource bitmapSource;
                    try
                    {
                        bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                             hBitmap,
                             IntPtr.Zero,
                             Int32Rect.Empty,
                             System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }

                    // Frozen for the same cross-thread reason as in GetImageSourceFromIcon.
                    bitmapSource.Freeze();
                    return bitmapSource;
                }
            }
            catch (System.Exception ex)
            {
                return null;
            }

            return null;
        }

        // static lock for thread-safe. 
        private static object syncRoot = new object();
        /// <summary>
        /// Declared volatile so that a thread seeing a non-null reference also sees a fully built
        /// object. The first access may come from the background task that loads the tree.
        /// </summary>
        private static volatile DesktopAppSelectorModel instance;

        /// <summary>
        /// Signleton instance
        /// </summary>
        public static DesktopAppSelectorModel Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock stops two threads that both saw null
                // from building two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new DesktopAppSelectorModel();
                        }
                    }
                }

                return DesktopAppSelectorModel.instance;
            }
        }
    }
}
