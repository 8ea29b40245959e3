using System;
using Evritra.VantageService.Utilities;
using System.Runtime.InteropServices;


namespace Rendavan.Gur
{
	/// <summary>
	/// Summary description for Wow64.
	/// </summary>
	public class Wow64
	{

		/// <summary>
		/// Wow64 enable or disable the flag of Wow64
		/// </summary>
		/// 
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
		[DefaultDllImportSearchPaths(
			DllImportSearchPath.System32
			)]
		public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
			[DefaultDllImportSearchPaths(
			DllImportSearchPath.System32
			)]
		public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);


		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
			[DefaultDllImportSearchPaths(
			DllImportSearchPath.System32
			)]
		public static extern UInt32 GetSystemWow64Directory(
			[MarshalAs(UnmanagedType.LPTStr)] string path,
			UInt32 size);

		private static bool isOldDescriptorOnOS64 = false;
		/// <summary>
		/// Get or Set the Wow64 flag if the os is win64 and item is old descriptors
		/// </summary>
		public static bool IsOldDescriptorOnOS64
		{
			get
			{
				return isOldDescriptorOnOS64;
			}
			set
			{
				isOldDescriptorOnOS64 = value;
			}
		}

		private static bool isWow64RedirectionEnabled = true;
		/// <summary>
		/// Get or Set the isWow64RedirectionEnabled flag 
		/// </summary>
		public static bool IsWow64RedirectionEnabled
		{
			get
			{
				return isWow64RedirectionEnabled;
			}
			set
			{
				isWow64RedirectionEnabled = value;
			}
		}

		private static IntPtr Ptr = IntPtr.Zero;

		private const string SYSTEM32 = "system32";
		private const string SYSWOW64 = "syswow64";
		private const string PROGRAMFILES = "program files";
		private const string PROGRAMFILESX86 = "program files (x86)";
		/// <summary>
		/// Disable the Wow64 redirection
		/// </summary>
		public static void DisableRedirection()
		{
			try
			{
				if (System.Environment.Is64BitOperatingSystem)
					isWow64RedirectionEnabled = !Wow64DisableWow64FsRedirection(ref Ptr);
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Warn("Disable Wow64Redirection failed!, e:" + ex.Message);
			}
		}

		/// <summary>
		/// Enable the Wow64 redirection 
		/// </summary>	
		public static void EnableRedirection()
		{
			try
			{
				if (System.Environment.Is64BitOperatingSystem)
					isWow64RedirectionEnabled = Wow64RevertWow64FsRedirection(Ptr);
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Warn("Disable Wow64Redirection failed!, e:" + ex.Message);
			}
		}

		/// <summary>
		/// Get the special path 
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public static string ConvertPathOnOS64(string path)
		{
			path = path.ToLower();
			

			string returnPath = "";

			string system32path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToLower();
			string pfpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles).ToLower();
			if (path.IndexOf(system32path) >= 0)
				returnPath = path.Replace(SYSTEM32, SYSWOW64);
			else if (path.IndexOf(pfpath) >= 0 && path.IndexOf(PROGRAMFILESX86) < 0)
				returnPath = path.Replace(PROGRAMFILES, PROGRAMFILESX86);

			return returnPath;
		}
		/// <summary>
		/// Test function
		/// </summary>
		public static void Main()
		{
            string str = Console.ReadLine();
            string dir = new string('\0', 500);
            UInt32 len = GetSystemWow64Directory(dir, 500);
			Console.WriteLine(dir.Substring(0, (int)Math.Min(len, (UInt32)500)));
			Console.ReadLine();
		}

	}

}
