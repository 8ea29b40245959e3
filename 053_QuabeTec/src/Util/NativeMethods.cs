using System;
using System.Runtime.InteropServices;

namespace QuabeTec.Util
{
	/// <summary>
	/// Win32 calls the capability check makes: the service control manager (advapi32) and
	/// CreateFile (kernel32).
	/// </summary>
	internal static class NativeMethods
	{
		public const uint GENERIC_READ = 0x80000000;
		public const uint GENERIC_WRITE = 0x40000000;

		[Flags]
		public enum ScManagerRights : uint
		{
			Connect = 0x0001
		}

		[Flags]
		public enum FileShare : uint
		{
			Read = 0x00000001,
			Write = 0x00000002,
			ReadWrite = Read | Write
		}

		[Flags]
		public enum FileAttributes : uint
		{
			Normal = 0x00000080
		}

		[DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

		[DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseServiceHandle(IntPtr hSCObject);

		[DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
			int lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, int hTemplateFile);
	}
}
