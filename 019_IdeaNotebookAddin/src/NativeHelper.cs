using System;
using System.IO;
using Microsoft.Win32;
using SmartInteractAddin.ContractHandlers.PrecisionTouchpad;
using System.Reflection;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;

namespace IdeaNotebookAddin
{
    /// <summary>
    /// Static entry point for driver control codes and raw registry calls. Every DoDeviceIoControl
    /// overload forwards to the shared helper field, so swapping that field changes the behaviour
    /// of all callers at once.
    /// </summary>
    public static class NativeHelper
    {
        //IntPtr is a built-in type that can hold any kind of pointer.Internally, IntPtr is a structure.
        //It has a pointer built into it, then a set of methods on it.It's very safe, automatically expanding to 32 or 64 - bit as necessary, and is provided by default on the platforms it's implemented on.
        //Prior to the introduction of the IntPtr type, the integer type int was typically used to hold pointers,
        //which was not portable and did not support64 - bit address spaces.Use IntPtr instead of int when programming on the .NET Framework.
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern IntPtr CreateFileNative(
            [MarshalAs(UnmanagedType.LPTStr)] string filename,
            [MarshalAs(UnmanagedType.U4)] FileAccess access,
            [MarshalAs(UnmanagedType.U4)] FileShare share,
            IntPtr securityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
            IntPtr templateFile);

        /// <summary>
        /// Where kernel32 is not there (Mono), the driver can't be opened either: the invalid handle is returned.
        /// </summary>
        public static IntPtr CreateFile(string filename, FileAccess access, FileShare share, IntPtr securityAttributes,
            FileMode creationDisposition, FileAttributes flagsAndAttributes, IntPtr templateFile)
        {
            try
            {
                return CreateFileNative(filename, access, share, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return Const.InvalidHandleValue;
            }
        }

        /// <summary>
        /// CloseHandle is meant for handles obtained from CreateFile. Registry key handles must go
        /// through RegCloseKey.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool CloseHandle(IntPtr handle);
        /// <summary>
        /// With asynchronous true, the call returns straight away and the event passed in is
        /// signalled on the next matching change. The watch fires only once, so it has to be
        /// registered again after each signal.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegNotifyChangeKeyValue(
        IntPtr hKey,
        [MarshalAs(UnmanagedType.Bool)] bool watchSubtree,
        RegNotifyChange notifyFilter,
        IntPtr hEvent,
        [MarshalAs(UnmanagedType.Bool)] bool asynchronous);
        /// <summary>
        /// The return value is a Win32 error code, with zero meaning success. Passing IntPtr.Zero
        /// as lpData and zero in lpcbData queries only the size and type of the value.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint RegQueryValueEx(IntPtr hKey, string lpValueName,
        int lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData);
        /// <summary>
        /// This releases a raw key handle. A handle taken from a RegistryKey is still owned by that
        /// RegistryKey, so closing it here as well closes the same handle twice.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// This replaces the shared helper for every caller in the process, not just the current
        /// one. It is not synchronised, so it should be set before any DoDeviceIoControl call is
        /// made.
        /// </summary>
        public static void SetMockHelper(INativeHelper helper)
        {
            NativeHelper.helper = helper;
        }

        #region DeviceIoControl
        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T1">INPUT</typeparam>
        /// <typeparam name="T2">OUTPUT</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="input">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="output">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <param name="returned">A pointer to a variable that receives the size, in bytes, of the data stored into the output buffer.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl<T1, T2>(IntPtr handler, uint ioControlCode, ref T1 input, ref T2 output, out uint returned)
            where T1 : struct
            where T2 : struct
        {
            // The ref input is copied back as well as the output. A driver that writes into the
            // input buffer will therefore change the caller's struct.
            return helper.DoDeviceIoControl<T1, T2>(handler, ioControlCode, ref input, ref output, out returned);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T1">INPUT</typeparam>
        /// <typeparam name="T2">OUTPUT</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="input">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="output">A pointer to the output buffer that is to receive the data returned by the operation. </param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl<T1, T2>(IntPtr handler, uint ioControlCode, ref T1 input, ref T2 output)
            where T1 : struct
            where T2 : struct
        {
            // The byte count the driver returns is discarded here. Callers that need to know how
            // many bytes were written should use the overload with the out parameter.
            return helper.DoDeviceIoControl<T1, T2>(handler, ioControlCode, ref input, ref output);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T1">INPUT</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="input">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="outputBuffer">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <param name="outputBufferSize">The size of the output buffer, in bytes.</param>
        /// <param name="returned">A pointer to a variable that receives the size, in bytes, of the data stored into the output buffer.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl<T1>(IntPtr handler, uint ioControlCode, ref T1 input, IntPtr outputBuffer, uint outputBufferSize, out uint returned)
            where T1 : struct
        {
            // The caller owns outputBuffer and must keep it allocated and at least
            // outputBufferSize bytes long until this call returns.
            return helper.DoDeviceIoControl<T1>(handler, ioControlCode, ref input, outputBuffer, outputBufferSize, out returned);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T1">INPUT</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="input">A pointer to the input buffer that contains the data required to perform the operation</param>
        /// <param name="outputBuffer">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <param name="outputBufferSize">The size of the output buffer, in bytes.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl<T1>(IntPtr handler, uint ioControlCode, ref T1 input, IntPtr outputBuffer, uint outputBufferSize)
            where T1 : struct
        {
            // The byte count is discarded, so a partly filled outputBuffer cannot be told apart
            // from a full one.
            return helper.DoDeviceIoControl<T1>(handler, ioControlCode, ref input, outputBuffer, outputBufferSize);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T2">OUTPUT</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="inputBuffer">A pointer to the input buffer that contains the data required to perform the operation. </param>
        /// <param name="inputBufferSize">The size of the input buffer, in bytes.</param>
        /// <param name="output">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <param name="returned">A pointer to a variable that receives the size, in bytes, of the data stored into the output buffer.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl<T2>(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, ref T2 output, out uint returned)
            where T2 : struct
        {
            // The caller owns inputBuffer. Only the output struct is marshalled to and from
            // unmanaged memory.
            return helper.DoDeviceIoControl<T2>(handler, ioControlCode, inputBuffer, inputBufferSize, ref output, out returned);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T2">The output type</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="inputBuffer">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="inputBufferSize">The size of the input buffer, in bytes.</param>
        /// <param name="output">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl<T2>(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, ref T2 output)
            where T2 : struct
        {
            // The byte count is discarded. On failure, output keeps the value it had before the
            // call.
            return helper.DoDeviceIoControl<T2>(handler, ioControlCode, inputBuffer, inputBufferSize, ref output);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <param name="handler">A handle to the device on which the operation is to be performed. </param>
        /// <param name="ioControlCode">The control code for the operation. </param>
        /// <param name="inputBuffer">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="inputBufferSize">The size of the input buffer, in bytes.</param>
        /// <param name="outputBuffer">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <param name="outputBufferSize">The size of the output buffer, in bytes.</param>
        /// <param name="returned">A pointer to a variable that receives the size, in bytes, of the data stored into the output buffer.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, IntPtr outputBuffer, uint outputBufferSize, out uint returned)
        {
            // If handler is zero or INVALID_HANDLE_VALUE, this returns false with returned set to
            // 0 and never reaches the driver.
            return helper.DoDeviceIoControl(handler, ioControlCode, inputBuffer, inputBufferSize, outputBuffer, outputBufferSize, out returned);
        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <param name="handler">A handle to the device on which the operation is to be performed. </param>
        /// <param name="ioControlCode">The control code for the operation. </param>
        /// <param name="inputBuffer">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="inputBufferSize">The size of the input buffer, in bytes.</param>
        /// <param name="outputBuffer">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <param name="outputBufferSize">The size of the output buffer, in bytes.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public static bool DoDeviceIoControl(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, IntPtr outputBuffer, uint outputBufferSize)
        {
            // Raw buffer variant. No marshalling is done, so the caller is responsible for both
            // buffer lifetimes.
            return helper.DoDeviceIoControl(handler, ioControlCode, inputBuffer, inputBufferSize, outputBuffer, outputBufferSize);
        }
        #endregion

        /// <summary>
        /// Returns the raw handle held by a RegistryKey, or IntPtr.Zero on any failure. The handle
        /// is still owned by the RegistryKey: it stops being valid once that key is disposed or
        /// finalized, so the RegistryKey must stay referenced for as long as the handle is used.
        /// </summary>
        public static IntPtr GetRegistryKeyHandle(RegistryKey pRegistryKey)
        {
            try
            {
                // The handle is read through reflection from the private field "hkey". If that
                // field is missing, this yields null and the method returns IntPtr.Zero instead of
                // throwing.
                var fieldInfo = Type.GetType("Microsoft.Win32.RegistryKey")?.GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
                var safeHandle = (SafeHandle)fieldInfo?.GetValue(pRegistryKey);
                if (safeHandle != null)
                {
                    // DangerousGetHandle does not add a reference to the SafeHandle, so nothing
                    // here keeps the key alive.
                    return safeHandle.DangerousGetHandle();
                }
                return IntPtr.Zero;
            }
            catch(Exception ex)
            {
                // Any failure is only logged at Info level, and the caller sees nothing but
                // IntPtr.Zero.
                LogUtil.Logger.Info($"NativeHelper.GetRegistryKeyHandle: Exception stack trace {ex.StackTrace}, message {ex.Message}");
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The default helper calls the real kernel32 DeviceIoControl. SetMockHelper replaces it.
        /// </summary>
        public static INativeHelper helper = new NativeAgent();
    }
}
