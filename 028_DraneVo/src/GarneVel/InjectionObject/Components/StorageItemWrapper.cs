/*
 * Wraps one Windows.Storage item so a COM script host can read its attributes, creation time, name
 * and path, and can rename, delete or type-check it. Instances are made internally, for example by
 * FileIO.TryGetItemAsync, along with the dispatcher used for callbacks. Each rename and delete
 * runs on the thread pool and then calls the callback with no arguments, whether or not the
 * operation succeeded. Errors only go to the log.
 */
namespace GarneVel.InjectionObject.Components
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Evritra.VantageService.Utilities.LogUtil;
    using Windows.Storage;
    using WidgetShared.Utilities;

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class StorageItemWrapper
    {
        /// <summary>
        /// Every property and method reads this item on each call; nothing about it is cached.
        /// </summary>
        private Windows.Storage.IStorageItem storageItem;

        private IVantageUiDispatcher uiDispatcher;

        public int Attributes
        {
            get
            {
                // The FileAttributes flags are passed on as their integer value, so the script has
                // to test bits itself.
                return (int)this.storageItem.Attributes;
            }
        }

        public double DateCreated
        {
            get
            {
                // Ticks counts 100-nanosecond intervals of the offset's clock time, not UTC.
                // Current values are near 6.3e17, above 2^53, so as a double they round to
                // multiples of 128 ticks (12.8 microseconds).
                return (double)this.storageItem.DateCreated.Ticks;
            }
        }

        public string Name
        {
            get
            {
                return this.storageItem.Name;
            }
        }

        public string Path
        {
            get
            {
                return this.storageItem.Path;
            }
        }

        /// <summary>
        /// Internal, so scripts cannot create wrappers directly and only get them from host
        /// methods.
        /// </summary>
        internal StorageItemWrapper(Windows.Storage.IStorageItem storageItem, IVantageUiDispatcher dispather)
        {
            this.storageItem = storageItem;
            this.uiDispatcher = dispather;
        }

        public void RenameAsync(string desiredName, object callback)
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        await this.storageItem.RenameAsync(desiredName);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("VantageAPI::RenameAsync() exception: " + ex.Message);
                    }

                    // Reached after both success and failure, so the callback cannot tell whether
                    // the rename happened.
                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback);
                });
        }

        public void RenameAsync2(string desiredName, int option, object callback)
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        // The integer is cast to NameCollisionOption without a check. For example,
                        // 0 gives GenerateUniqueName, 1 ReplaceExisting and 2 FailIfExists.
                        await this.storageItem.RenameAsync(desiredName, (Windows.Storage.NameCollisionOption)option);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("VantageAPI::RenameAsync2() exception: " + ex.Message);
                    }

                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback);
                });
        }

        public void DeleteAsync(object callback)
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        await this.storageItem.DeleteAsync();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("VantageAPI::DeleteAsync() exception: " + ex.Message);
                    }

                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback);
                });
        }

        public void DeleteAsync2(int option, object callback)
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        // The integer maps onto StorageDeleteOption: 0 is Default and 1 is
                        // PermanentDelete.
                        await this.storageItem.DeleteAsync((Windows.Storage.StorageDeleteOption)option);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("VantageAPI::DeleteAsync2() exception: " + ex.Message);
                    }

                    new COMHelper(this.uiDispatcher).InvokeJsCallBack(callback);
                });
        }

        public bool IsOfType(int type)
        {
            // Runs synchronously and returns directly, without a callback. The integer is treated
            // as StorageItemTypes flags, where 1 is File and 2 is Folder.
            return this.storageItem.IsOfType((Windows.Storage.StorageItemTypes)type);
        }
    }
}
