/*
 * Reports Windows version values. Major and minor versions come from Tools, while the suite mask
 * and product type are read from an OSVERSIONINFOEX filled by the kernel32 GetVersionEx call.
 */
using System.Runtime.InteropServices;
using Rendavan.Util;

namespace Rendavan.GenericPackageInstaller
{
	//Inline class: this class gets the operating system version
	public class OperatingSystemInfo
   	{
		public struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
			/// <summary>
			/// A fixed 128-character inline buffer matching the native szCSDVersion array, so the
			/// marshalled size equals the native structure's size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;
			public short wServicePackMajor;
			public short wServicePackMinor;
			public short wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		public static int OSMajorVersion()
		{
			return Tools.GetOSVersionMajor();
		}

		public static int OSMinorVersion()
		{
			return Tools.GetOSVersionMinor();
		}
		
		public static int OSSuiteMask()
		{
			OSVERSIONINFOEX os = new OSVERSIONINFOEX();
			// GetVersionEx reads dwOSVersionInfoSize to tell which structure it was given, so it
			// must be set to the marshalled size before the call.
			os.dwOSVersionInfoSize = Marshal.SizeOf(os);
			GetVersionEx(ref os);
			
			return os.wSuiteMask;
		}
		
		public static int OSProductType()
		{
			OSVERSIONINFOEX os = new OSVERSIONINFOEX();
			os.dwOSVersionInfoSize = Marshal.SizeOf(os);
			GetVersionEx(ref os);
			
			return os.wProductType;
		}

		[DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int GetVersionEx(ref OSVERSIONINFOEX info);
    } //end of class Operating System	
}
