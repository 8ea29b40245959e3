/*
 * Declares P/Invoke entry points into BiosUtility.dll, which is loaded only from the assembly's
 * own directory and called with the stdcall convention and Unicode strings. String results are
 * marshalled from BSTR, and the marshaller frees the native BSTR after copying it into a managed
 * string. bool results and bool parameters use the default four-byte Win32 BOOL marshalling.
 */
using System.Runtime.InteropServices;

namespace SelveZo.Bios
{
    class BiosHelper
    {
        /// <summary>
        /// Returns a BSTR copied into a managed string; the string's content and its null handling
        /// are set by the native library.
        /// </summary>
        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "GetBiosHardwareInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static public extern string GetBiosHardwareInfo();

        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "GetOriginalSpec", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static public extern string GetOriginalSpec();

        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "GetCurrentSpec", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static public extern string GetCurrentSpec();

        /// <summary>
        /// BiosFunctionType is passed by value as its underlying integer.
        /// </summary>
        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "SetBiosFunction", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static public extern bool SetBiosFunction(BiosFunctionType type);

        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "GetSupportFunction", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static public extern string GetSupportFunction();

        /// <summary>
        /// Without an EntryPoint the method name is used as the export name; the array is passed as
        /// a pointer to its first byte, with no length argument.
        /// </summary>
        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static public extern bool SetLogoDIYSHA256(byte[] sha256);

        /// <summary>
        /// Returns one packed 32-bit value, major version in the high 16 bits and minor in the low
        /// 16.
        /// </summary>
        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "GetLogoDIYVersion", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [return: MarshalAs(UnmanagedType.U4)]
        static public extern uint GetLogoDIYVersion();

        /// <summary>
        /// The native side writes the four outputs through pointers; ref bool uses four-byte BOOL,
        /// and the returned bool reports the call's success.
        /// </summary>
        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static public extern bool GetLogoDIYInfo(ref bool enable, ref byte format, ref uint width, ref uint height);

        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static public extern bool SetLogoDIYInfo(bool enable);

        /// <summary>
        /// The hardware ID is passed as a null-terminated UTF-16 pointer.
        /// </summary>
        [DllImport("BiosUtility.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static public extern bool CheckDGPUExist([MarshalAs(UnmanagedType.LPWStr)]string gpuHWId);
    }
}
