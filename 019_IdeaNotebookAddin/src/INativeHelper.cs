using System;

namespace IdeaNotebookAddin
{
    /// <summary>
    /// Sends control codes to a device driver; NativeAgent calls the real DeviceIoControl, and
    /// NativeHelper.SetMockHelper lets another one stand in.
    /// </summary>
    public interface INativeHelper
    {
        bool DoDeviceIoControl<T1, T2>(IntPtr handler, uint ioControlCode, ref T1 input, ref T2 output, out uint returned);

        bool DoDeviceIoControl<T1, T2>(IntPtr handler, uint ioControlCode, ref T1 input, ref T2 output);

        bool DoDeviceIoControl<T1>(IntPtr handler, uint ioControlCode, ref T1 input, IntPtr outputBuffer, uint outputBufferSize, out uint returned);

        bool DoDeviceIoControl<T1>(IntPtr handler, uint ioControlCode, ref T1 input, IntPtr outputBuffer, uint outputBufferSize);

        bool DoDeviceIoControl<T2>(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, ref T2 output, out uint returned);

        bool DoDeviceIoControl<T2>(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, ref T2 output);

        bool DoDeviceIoControl(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, IntPtr outputBuffer, uint outputBufferSize, out uint returned);

        bool DoDeviceIoControl(IntPtr handler, uint ioControlCode, IntPtr inputBuffer, uint inputBufferSize, IntPtr outputBuffer, uint outputBufferSize);
    }
}
