/*
 * P/Invoke binding to shell32's ShellExecuteW, using Unicode strings and looking up the DLL only
 * in System32. A return value above 32 means success.
 */
using System.Runtime.InteropServices;

namespace SmartPerformanceUserAddin.Service
{
    public static class NativeMethod
    {
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int ShellExecuteW(nint hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
    }
}
