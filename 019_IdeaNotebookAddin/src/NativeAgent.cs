/*
 * Sends control codes to device drivers through kernel32 DeviceIoControl and implements
 * INativeHelper. The typed overloads copy struct arguments into unmanaged blocks from AllocHGlobal
 * and pass them to the raw pointer overload. That overload rejects a zero or invalid handle, makes
 * the call, and logs the Win32 error when it fails. Only after a successful call are the blocks
 * copied back into the ref parameters; the blocks are then freed. The overloads without a returned
 * parameter call their siblings and discard the byte count.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;

namespace IdeaNotebookAddin
{
    public class NativeAgent : INativeHelper
    {
        /*https://learn.microsoft.com/en-us/windows/win32/api/ioapiset/nf-ioapiset-deviceiocontrol*/
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        # pragma warning disable CS1591
        public static extern bool DeviceIoControl(
        IntPtr hDevice,
        uint dwIoControlCode,
        IntPtr lpInBuffer,
        uint nInBufferSize,
        IntPtr lpOutBuffer,
        uint nOutBufferSize,
        out uint lpBytesReturned,
        IntPtr lpOverlapped);
        # pragma warning restore CS1591

        /// <summary>
        /// Each struct gets its own block sized by Marshal.SizeOf; for example, a struct of two
        /// uints gives 8 bytes, passed as both pointer and size.
        /// </summary>
        public bool DoDeviceIoControl<T1, T2>(IntPtr handler, uint ioControlCode, ref T1 input, ref T2 output, out uint returned)
        {
            int sizeInput = Marshal.SizeOf(input);

            IntPtr pInput = Marshal.AllocHGlobal(sizeInput);
            // The block is freshly allocated, so there is no old structure to release and
            // fDeleteOld is false.
            Marshal.StructureToPtr(input, pInput, false);

            int sizeOutput = Marshal.SizeOf(output);
            IntPtr pOutput = Marshal.AllocHGlobal(sizeOutput);
            // The output struct is marshaled as well as allocated, so the driver starts from the
            // caller's current output values rather than from uninitialized memory.
            Marshal.StructureToPtr(output, pOutput, false);

            // The handle check, the native call and the failure log all happen in the raw pointer
            // overload.
            bool returnCode = DoDeviceIoControl(handler, ioControlCode, pInput, (uint)sizeInput, pOutput, (uint)sizeOutput, out returned);

            // When the call fails, input and output keep their values from before the call.
            if (returnCode)
            {
                if (pInput != IntPtr.Zero)
                {
                    // The input block is read back too, so any bytes the call left there reach the
                    // caller.
                    input = (T1)Marshal.PtrToStructure(pInput, typeof(T1));
                }
                if (pOutput != IntPtr.Zero)
                {
                    //write clients’ code to read all the bits from the buffer back into the .NET structure
                    output = (T2)Marshal.PtrToStructure(pOutput, typeof(T2));
                }
            }
            // Both blocks are freed whatever the call returned, so they must not be used after
            // this point.
            if (pInput != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pInput);
            }
            if (pOutput != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pOutput);
            }
            return returnCode;

        }

        /// <summary>
        /// Send a control code directly to a specified device driver, causing the corresponding device to perform the corresponding operation.
        /// </summary>
        /// <typeparam name="T1">The input type</typeparam>
        /// <typeparam name="T2">The output type</typeparam>
        /// <param name="handler">A handle to the device on which the operation is to be performed.</param>
        /// <param name="ioControlCode">The control code for the operation.</param>
        /// <param name="input">A pointer to the input buffer that contains the data required to perform the operation.</param>
        /// <param name="output">A pointer to the output buffer that is to receive the data returned by the operation.</param>
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public bool DoDeviceIoControl<T1, T2>(IntPtr handler, uint ioControlCode, ref T1 input, ref T2 output)
        {
            uint returned;
            // The byte count is received and then dropped.
            return DoDeviceIoControl(handler, ioControlCode, ref input, ref output, out returned);
        }

        /// <summary>
        /// Only the input is marshaled; outputBuffer is passed through as it is, so the caller owns
        /// that buffer, sets its size and reads its contents.
        /// </summary>
        public bool DoDeviceIoControl<T1>(IntPtr handler, uint ioControlCode, ref T1 input, IntPtr outputBuffer, uint outputBufferSize, out uint returned)
        {
            int sizeInput = Marshal.SizeOf(input);
            IntPtr pInput = Marshal.AllocHGlobal(sizeInput);
            Marshal.StructureToPtr(input, pInput, false);

            bool returnCode = DoDeviceIoControl(handler, ioControlCode, pInput, (uint)sizeInput, outputBuffer, outputBufferSize, out returned);

            // The input is copied back only on success.
            if (returnCode && pInput != IntPtr.Zero)
            {
                input = (T1)Marshal.PtrToStructure(pInput, typeof(T1));
            }
            if (pInput != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pInput);
            }
            return returnCode;
        }

        public bool DoDeviceIoControl<T1>(IntPtr handler, uint ioControlCode, ref T1 input, IntPtr outputBuffer, uint outputBufferSize)
        {
            uint returned;
            return DoDeviceIoControl(handler, ioControlCode, ref input, outputBuffer, outputBufferSize, out returned);
        }

        /// <summary>
        /// This mirrors the overload above: the caller passes a raw input buffer and size, and only
        /// the output struct is marshaled and read back.
        /// </summary>
        public bool DoDeviceIoControl<T2>(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, ref T2 output, out uint returned)
        {
            int sizeOutput = Marshal.SizeOf(output);
            IntPtr pOutput = Marshal.AllocHGlobal(sizeOutput);
            Marshal.StructureToPtr(output, pOutput, false);

            bool returnCode = DoDeviceIoControl(handler, ioControlCode, inputBuffer, inputBufferSize, pOutput, (uint)sizeOutput, out returned);

            if (returnCode && pOutput != IntPtr.Zero)
            {
                //write clients’ code to read all the bits from the buffer back into the .NET structure
                output = (T2)Marshal.PtrToStructure(pOutput, typeof(T2));
            }
            if (pOutput != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pOutput);
            }
            return returnCode;
        }

        public bool DoDeviceIoControl<T2>(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, ref T2 output)
        {
            uint returned;
            return DoDeviceIoControl(handler, ioControlCode, inputBuffer, inputBufferSize, ref output, out returned);
        }

        /// <summary>
        /// Starts from false with returned = 0. A zero handle or InvalidHandleValue (-1) returns
        /// that result without calling the driver or logging anything.
        /// </summary>
        public bool DoDeviceIoControl(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, IntPtr outputBuffer, uint outputBufferSize, out uint returned)
        {
            bool returnCode = false;
            returned = 0;

            if (handler != IntPtr.Zero && handler != (Const.InvalidHandleValue))
            {
                // With lpOverlapped as zero, the call on a non-overlapped handle completes before
                // it returns; the typed overloads rely on this when they free their blocks right
                // after.
                returnCode = DeviceIoControl(handler, ioControlCode, inputBuffer, inputBufferSize, outputBuffer, outputBufferSize, out returned, IntPtr.Zero);
                if (!returnCode)
                {
                    // GetLastWin32Error is meaningful because the import sets SetLastError = true,
                    // and it is read straight after the failing call.
                    LogUtil.Logger.Error($"DeviceIoControl failed with error code {Marshal.GetLastWin32Error()}\n\t hDevice={handler}\n\t dwIoControlCode={ioControlCode}" +
                                                $"\n\t lpInBuffer={inputBuffer}\n\t nInBufferSize={inputBufferSize}\n\t lpOutBuffer={outputBuffer}\n\t nOutBufferSize={outputBufferSize}" +
                                                $"\n\t lpBytesReturned={returned}\n\t lpOverlapped={IntPtr.Zero}");
                }
            }
            return returnCode;
        }

        public bool DoDeviceIoControl(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, IntPtr outputBuffer, uint outputBufferSize)
        {
            uint returned;
            // The byte count is received and then dropped.
            return DoDeviceIoControl(handler, ioControlCode, inputBuffer, inputBufferSize, outputBuffer, outputBufferSize, out returned);
        }
    }
}
