/*
 * Reports, for each drive that DriveInfo.GetDrives lists, its name, a type that says "OS" when the
 * drive holds the Windows folder, its label, and a BitLocker state read from the shell property
 * System.Volume.BitLockerProtection. The same class also launches the BitLocker Control Panel page
 * through the base launcher. GetBitLockerStatus calls GetVolumeList, which asks
 * CheckIfSystemVolume and GetDriveEncryptionStatus about each drive. Each encryption query
 * initializes COM on the calling thread, creates a shell item for the drive, looks up the property
 * key and reads the value. It then frees the native buffers, releases the item and uninitializes
 * COM. Failures are logged and show up as empty or null fields.
 */
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using SecurityCenter.Services.WinProps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;

namespace SecurityCenter.Services
{
    class BitLockerControlAgent : LaunchSupportedApplication
    {
        /// <summary>
        /// Read once per instance. CheckIfSystemVolume treats a drive as the OS volume when this
        /// path starts with the drive name.
        /// </summary>
        private string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        /// <summary>
        /// Launch sees isSystem32App, so it runs control.exe from the system folder with the
        /// canonical name of the BitLocker Control Panel page. exeFullPath stays unset because that
        /// branch never reads it.
        /// </summary>
        public BitLockerControlAgent()
        {
            isSystem32App = true;
            exeFileName = "control.exe";
            launchParam = "/name Microsoft.BitLockerDriveEncryption";
        }

        /// <summary>
        /// An exception from the drive walk is logged. The returned object then keeps whatever
        /// VolumeList it was constructed with, so callers still get an object when enumeration
        /// fails.
        /// </summary>
        public BitLocker GetBitLockerStatus()
        {
            BitLocker dataToReturn = new BitLocker();
            try
            {
                VolumeStatus[] volumeStatusArray = GetVolumeList();
                dataToReturn.VolumeList = volumeStatusArray;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "GetBitLockerStatus failed for exception, error message: " + e.Message);
            }
            return dataToReturn;
        }

        /// <summary>
        /// Builds one entry per listed drive, in the same order. A drive that throws partway
        /// through still gets an entry, carrying the fields set before the throw.
        /// </summary>
        private VolumeStatus[] GetVolumeList()
        {
            List<VolumeStatus> volumeStatuses = new List<VolumeStatus>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                VolumeStatus item = new VolumeStatus();
                try
                {
                    item.VolumeName = drive.Name;
                    // Example: with Windows at C:\Windows, drive C:\ is typed "OS", while D:\ gets
                    // its DriveType name, such as "Fixed" or "Removable".
                    item.VolumeType = CheckIfSystemVolume(drive.Name) ? "OS" : drive.DriveType.ToString();
                    // Null means the protection state could not be read. True and false come from
                    // the shell property.
                    item.Encrypted = GetDriveEncryptionStatus(item.VolumeName);
                    // VolumeLabel throws on a drive that is not ready, such as an empty card
                    // reader, so the label is left empty there.
                    item.VolumeLabel = drive.IsReady ? drive.VolumeLabel : string.Empty;
                    volumeStatuses.Add(item);
                }
                catch (Exception)
                {
                    // Fields assigned before the exception stay on the item. Only the label is
                    // reset, and the drive is still reported.
                    item.VolumeLabel = string.Empty;
                    volumeStatuses.Add(item);
                    continue;
                }
            }
            return volumeStatuses.ToArray();
        }

        /// <summary>
        /// Returns true or false from the volume's protection property, and null when the name is
        /// unusable or a COM or shell step fails. Each call sets up and tears down COM itself.
        /// </summary>
        private bool? GetDriveEncryptionStatus(string volumeName)
        {
            // A name shorter than two characters cannot hold a drive letter and colon.
            if (string.IsNullOrEmpty(volumeName) || volumeName.Length < 2)
            {
                Logger.Log(Logger.Level.Error, "GetDriveEncryptionStatus failed for volume name not available. " + volumeName);
                return null;
            }

            // The expectation of volumeName is like "D:'. '\\' will break SHCreateItemFromParsingName.
            volumeName = volumeName.Substring(0, 2);
            // Example: "C:\" has become "C:" above. The result stays null unless GetProperty
            // succeeds.
            bool? result = null;
            bool comInitialized = false;
            // Both native buffers start at zero so finally can tell which ones were allocated and
            // not yet freed.
            IntPtr pPropertyKey = IntPtr.Zero;
            IntPtr pPropertyValue = IntPtr.Zero;
            IShellItem2 shellItem = null;
            try
            {
                // The thread joins a single-threaded apartment. comInitialized records whether
                // this call reported success, and only then does finally call CoUninitialize,
                // keeping the two paired.
                HRESULT coInit = (HRESULT)NativeMethods.CoInitializeEx(IntPtr.Zero, COINIT.COINIT_APARTMENTTHREADED | COINIT.COINIT_DISABLE_OLE1DDE);
                comInitialized = coInit.Success;
                // The item is requested through the IShellItem2 interface ID, which is the
                // interface that offers GetProperty.
                HRESULT hr = NativeMethods.SHCreateItemFromParsingName(
                    volumeName,
                    IntPtr.Zero,
                    typeof(IShellItem2).GUID,
                    out shellItem);

                if (hr.Success)
                {
                    // Native buffer sized for a PROPERTYKEY. PSGetPropertyKeyFromName writes the
                    // key for the named property into it, and the same pointer is then passed to
                    // GetProperty.
                    pPropertyKey = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(PROPERTYKEY)));
                    hr = NativeMethods.PSGetPropertyKeyFromName(
                        "System.Volume.BitLockerProtection",
                        pPropertyKey);

                    if (hr.Success)
                    {
                        PROPERTYKEY structPropertyKey = (PROPERTYKEY)Marshal.PtrToStructure(pPropertyKey, typeof(PROPERTYKEY));
                        // GetProperty fills this PROPVARIANT-sized buffer, which is then copied
                        // into a managed struct so its integer field can be read.
                        pPropertyValue = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(PROPVARIANT)));
                        hr = shellItem.GetProperty(pPropertyKey, pPropertyValue);
                        if (hr.Success)
                        {
                            PROPVARIANT structPropertyValue = (PROPVARIANT)Marshal.PtrToStructure(pPropertyValue, typeof(PROPVARIANT));
                            BitLockervolumeStatus value = (BitLockervolumeStatus)structPropertyValue.intVal;
                            // FullyEncrypted, the two decryption states and the wipe state count
                            // as encrypted. Every other value, including values outside the enum,
                            // gives false.
                            switch (value)
                            {
                                case BitLockervolumeStatus.FullyEncrypted:
                                case BitLockervolumeStatus.DecryptionInProgress:
                                case BitLockervolumeStatus.DecryptionSuspended:
                                case BitLockervolumeStatus.FullyEncryptedWipeInProgress:
                                    result = true;
                                    break;
                                default:
                                    result = false;
                                    break;
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.Level.Error, $"GetDriveEncryptionStatus drive GetProperty failed. {hr.ToString()}");
                        }

                        // These frees run when GetProperty returns; otherwise the finally block
                        // below frees the memory.
                        Marshal.FreeCoTaskMem(pPropertyValue);
                        Marshal.FreeCoTaskMem(pPropertyKey);
                        // Zeroing the pointers keeps finally from freeing the same buffers a
                        // second time.
                        pPropertyValue = IntPtr.Zero;
                        pPropertyKey = IntPtr.Zero;
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Error, $"GetDriveEncryptionStatus PSGetPropertyKeyFromName failed. {hr.ToString()}");
                    }
                }
                else
                {
                    Logger.Log(Logger.Level.Error, $"GetDriveEncryptionStatus SHCreateItemFromParsingName failed. {hr.ToString()}");
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "GetDriveEncryptionStatus exception: " + e.Message);
            }
            finally
            {
                // Runs on every path, including an exception between an allocation and the frees
                // above.
                if (pPropertyValue != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pPropertyValue);
                if (pPropertyKey != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pPropertyKey);
                // The shell item belongs to this apartment, so it is released before COM is.
                if (shellItem != null)
                    Marshal.ReleaseComObject(shellItem);
                if (comInitialized)
                    NativeMethods.CoUninitialize();
            }
            return result;
        }

        /// <summary>
        /// Example: windowsPath "C:\Windows" starts with "C:\", so the C drive is the system
        /// volume. A null or empty name gives false.
        /// </summary>
        private bool CheckIfSystemVolume(string volumeName)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(volumeName))
            {
                if (windowsPath.StartsWith(volumeName))
                    result = true;
            }

            return result;
        }
    }
}
