/*
 * Reads registry keys and values through the ANSI Advapi32 functions. On a 64-bit OS with
 * file-system redirection turned off, as tracked by Wow64.IsWow64RedirectionEnabled, the 64-bit
 * registry view is requested. Each static reader maps the root name to a predefined handle, opens
 * the subkey, queries into a 256-byte buffer and closes the handle in a finally block.
 * QueryRegValue first checks the value's type through GetRegValueType, which opens the key a
 * second time. ExistsValueName uses the managed Registry classes with their default view instead.
 */
namespace Rendavan.Gur
{
	using System;
	using System.Security.AccessControl;
	using Microsoft.Win32;
	using System.Runtime.InteropServices;
	using Evritra.VantageService.Utilities;
	using Rendavan.Environment;

	/// <summary>
	/// Summary description for Wow64RegistryKey.
	/// </summary>
	public class Wow64RegistryKey
	{
		public Wow64RegistryKey()
		{
		}

		[DllImport("Advapi32.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(
			DllImportSearchPath.System32
			)]
		private static extern uint RegOpenKeyExA(UIntPtr hKey, string lpSubKey,
												uint ulOptions, int samDesired, out IntPtr phkResult);

		[DllImport("Advapi32.dll")]
			[DefaultDllImportSearchPaths(
			DllImportSearchPath.System32
			)]
		private static extern uint RegCloseKey(IntPtr hKey);

		[DllImport("Advapi32.dll")]
			[DefaultDllImportSearchPaths(
			DllImportSearchPath.System32
			)]
		private static extern uint RegQueryValueExA(IntPtr hKey, string lpValueName,
			uint lpReserved, ref uint lpType, byte[] lpData, ref int lpcbData);

		private static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)(0x80000000u);
		private static UIntPtr HKEY_CURRENT_USER = (UIntPtr)(0x80000001u);
		private static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)(0x80000002u);
		private static UIntPtr HKEY_USERS = (UIntPtr)(0x80000003);
		private static UIntPtr HKEY_CURRENT_CONFIG = (UIntPtr)(0x80000005u);

		const int KEY_QUERY_VALUE = 1;
		const int KEY_WOW64_64KEY = 0x0100;
		/// <summary>
		/// Read access plus the 64-bit view flag, 0x101.
		/// </summary>
		const int KEY_ALL_WOW64 = 1 | KEY_WOW64_64KEY;

		/// <summary>
		/// Unknown root names, including short forms such as HKLM, fall back to HKEY_CLASSES_ROOT.
		/// </summary>
		private static UIntPtr TransferKeyName(string keyName)
		{
			switch (keyName.ToUpper())
			{
				case "HKEY_CLASSES_ROOT":
					return HKEY_CLASSES_ROOT;
				case "HKEY_CURRENT_USER":
					return HKEY_CURRENT_USER;
				case "HKEY_LOCAL_MACHINE":
					return HKEY_LOCAL_MACHINE;
				case "HKEY_USERS":
					return HKEY_USERS;
				case "HKEY_CURRENT_CONFIG":
					return HKEY_CURRENT_CONFIG;
				default:
					return HKEY_CLASSES_ROOT;
			}
		}

		/// <summary>
		/// Builds "root\subkey" and returns the level whose table entry is a prefix of it. Levels
		/// are tried as 1, 2, ... up to the table's count, so the lowest matching level wins; the
		/// table must map those integers to path strings. No match gives InvalidLevel.
		/// </summary>
		private static RegistryLevel GetRegistryValueLevel(string keyName, string subKeyName)
		{
			System.Collections.Hashtable table = EnvironmentManager.RegistryLevelTable;
			System.Text.StringBuilder rgValue = new System.Text.StringBuilder();
			rgValue.Append(keyName).Append(@"\").Append(subKeyName);
			for (int level = 1; level <= table.Count; level++)
			{
				string path = (string)table[level];
				if (rgValue.ToString().StartsWith(path))
				{
					return (RegistryLevel)Enum.ToObject(typeof(RegistryLevel), level);
				}
			}
			return RegistryLevel.InvalidLevel;
		}

		/// <summary>
		/// Returns the value's registry type from its numeric code. When the key or value cannot be
		/// read, values under the ComputerPreferences level report UNKNOWN and all others report
		/// STRING.
		/// </summary>
		private static RegType GetRegValueType(string keyName, string subKeyName, string valueName)
		{
			byte[] regValue = new byte[256];
			uint valueType = 0;
			int valueLength = regValue.Length;
			UIntPtr tkeyName = TransferKeyName(keyName);
			IntPtr ptrDummy = IntPtr.Zero;
			int fDesired = KEY_QUERY_VALUE; //Client Win7 32 bit
			RegistryLevel regLevel = GetRegistryValueLevel(keyName, subKeyName);

			// Access is widened to the 64-bit view only when redirection has been disabled on a
			// 64-bit OS.
			if (Environment.Is64BitOperatingSystem && !Wow64.IsWow64RedirectionEnabled)
			{
				fDesired = KEY_ALL_WOW64; //KEY_READ_X64
			}

			if (RegOpenKeyExA(tkeyName, subKeyName, 0, fDesired, out ptrDummy) == 0)
			{
				try
				{
					if (RegQueryValueExA(ptrDummy, valueName, 0,
						ref valueType, regValue, ref valueLength) == 0)
					{
						// Enum.Parse on the numeric text gives the RegType with that number.
						return (RegType)Enum.Parse(typeof(RegType), valueType.ToString(), true);
					}
				}
				catch (Exception e)
				{
					LogUtil.Logger.Warn("RegQueryValueExA exception: " + e.Message);
				}
				finally
				{
					RegCloseKey(ptrDummy);
				}
			}
            if (regLevel == RegistryLevel.ComputerPreferences)
            {
                return RegType.UNKNOWN;
            }
            return RegType.STRING;
        }

		/// <summary>
		/// Managed counterpart of TransferKeyName, with the same fallback to ClassesRoot.
		/// </summary>
		private Microsoft.Win32.RegistryKey GetRegistryKeyObject(string keyName)
		{
			switch (keyName.ToUpper())
			{
				case "HKEY_CLASSES_ROOT":
					return Microsoft.Win32.Registry.ClassesRoot;
				case "HKEY_CURRENT_USER":
					return Microsoft.Win32.Registry.CurrentUser;
				case "HKEY_LOCAL_MACHINE":
					return Microsoft.Win32.Registry.LocalMachine;
				case "HKEY_USERS":
					return Microsoft.Win32.Registry.Users;
				case "HKEY_CURRENT_CONFIG":
					return Microsoft.Win32.Registry.CurrentConfig;
				default:
					return Microsoft.Win32.Registry.ClassesRoot;
			}
		}


		/// <summary>
		/// Open the key
		/// </summary>
		/// <returns>true-open succeed，false-failed</returns>
		public static bool OpenRegKey(string keyName, string subKeyName)
		{

			UIntPtr tkeyName = TransferKeyName(keyName);
			IntPtr ptrDummy = IntPtr.Zero;
			int fDesired = KEY_QUERY_VALUE; //Client Win7 32 bit

			if (Environment.Is64BitOperatingSystem && !Wow64.IsWow64RedirectionEnabled)
			{
				fDesired = KEY_ALL_WOW64; //KEY_READ_X64
			}

			// True when the subkey can be opened for reading; the handle is closed at once.
			if (RegOpenKeyExA(tkeyName, subKeyName, 0, fDesired, out ptrDummy) == 0)
			{
				RegCloseKey(ptrDummy);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Open the value name
		/// </summary>
		/// <returns> true-open succeed，false-failed </returns>	
		public static bool OpenRegKey(string keyName, string subKeyName, string valueName)
		{

			UIntPtr tkeyName = TransferKeyName(keyName);
			IntPtr ptrDummy = IntPtr.Zero;
			int fDesired = KEY_QUERY_VALUE; //Client Win7 32 bit

			byte[] regValue = new byte[256];
			uint valueType = 7;
			int valueLength = regValue.Length;

			if (Environment.Is64BitOperatingSystem && !Wow64.IsWow64RedirectionEnabled)
			{
				fDesired = KEY_ALL_WOW64; //KEY_READ_X64
			}

			if (RegOpenKeyExA(tkeyName, subKeyName, 0, fDesired, out ptrDummy) == 0)
			{
				try
				{
					// True only when the value query succeeds with the 256-byte buffer; an
					// exception is logged and gives false.
					if (RegQueryValueExA(ptrDummy, valueName, 0, ref valueType, regValue, ref valueLength) == 0)
					{
						return true;
					}
					return false;
				}
				catch (Exception e)
				{
					LogUtil.Logger.Warn("RegQueryValueExA exception: " + e.Message);
				}
				finally
				{
					RegCloseKey(ptrDummy);
				}
			}
			return false;
		}

		public static byte[] QueryRegValue(string keyName, string subKeyName, string valueName, RegType expectedType)
		{

			byte[] tvalue = new byte[] { };
			byte[] regValue = new byte[256];
			uint valueType = 7;
			int valueLength = regValue.Length;
			UIntPtr tkeyName = TransferKeyName(keyName);
			IntPtr ptrDummy = IntPtr.Zero;
			int fDesired = KEY_QUERY_VALUE; //Client Win7 32 bit

			if (Environment.Is64BitOperatingSystem && !Wow64.IsWow64RedirectionEnabled)
			{
				fDesired = KEY_ALL_WOW64; //KEY_READ_X64
			}
			// The type check throws on a mismatch, so a missing value passes only when
			// expectedType equals the fallback type from GetRegValueType.
			if (expectedType != GetRegValueType(keyName, subKeyName, valueName))
			{
				throw (new Exception("The type is not matched"));
			}
			if (RegOpenKeyExA(tkeyName, subKeyName, 0,
				fDesired, out ptrDummy) == 0)
			{
				try
				{
					// Success copies exactly valueLength bytes, so the result is trimmed to the
					// value's size. On failure the result is null, but if the call reported a size
					// larger than the buffer, the buffer is grown to that size and the query
					// retried once.
					if (RegQueryValueExA(ptrDummy, valueName, 0,
													ref valueType, regValue, ref valueLength) == 0)
					{
						tvalue = new Byte[valueLength];
						Array.Copy(regValue, 0, tvalue, 0, valueLength);
					}
					else
					{
						tvalue = null;
						if (valueLength > regValue.Length)
						{
							regValue = new byte[valueLength];
							if (RegQueryValueExA(ptrDummy, valueName, 0, ref valueType, regValue, ref valueLength) == 0)
							{
								tvalue = new Byte[valueLength];
								Array.Copy(regValue, 0, tvalue, 0, valueLength);
							}
						}
					}
					return tvalue;
				}
				catch (Exception e)
				{
					LogUtil.Logger.Warn("RegQueryValueExA exception: " + e.Message);
				}
				finally
				{
					RegCloseKey(ptrDummy);
				}
			}

			// An unopened key returns the empty array, unlike the null from a failed query.
			return tvalue;
		}

		public static string QueryRegValueType(string keyName, string subKeyName, string valueName)
		{
			string rtype = "";
			byte[] regValue = new byte[256];
			uint valueType = 0;
			int valueLength = regValue.Length;
			UIntPtr tkeyName = TransferKeyName(keyName);
			IntPtr ptrDummy = IntPtr.Zero;
			int fDesired = KEY_QUERY_VALUE; //Client Win7 32 bit

			if (Environment.Is64BitOperatingSystem && !Wow64.IsWow64RedirectionEnabled)
			{
				fDesired = KEY_ALL_WOW64; //KEY_READ_X64
			}

			if (RegOpenKeyExA(tkeyName, subKeyName, 0,
				fDesired, out ptrDummy) == 0)
			{
				try
				{
					if (RegQueryValueExA(ptrDummy, valueName, 0,
											   ref valueType, regValue, ref valueLength) == 0)
					{
						// Maps the registry type to a .NET type name; unlisted types and any
						// failure give an empty string.
						switch (valueType)
						{
							case (uint)RegType.STRING:
								rtype = "String";
								break;
							case (uint)RegType.BINARY:
								rtype = "Byte[]";
								break;
							case (uint)RegType.DWORD:
								rtype = "Int32";
								break;
							case (uint)RegType.MULTI_STRING:
								rtype = "String[]";
								break;
							default:
								rtype = "";
								break;
						}
					}
				}
				catch (Exception e)
				{
					LogUtil.Logger.Warn("RegQueryValueExA exception: " + e.Message);
				}
				finally
				{
					RegCloseKey(ptrDummy);
				}
			}
			return rtype;
		}

		/// <summary>
		/// check whether the reg name is existed
		/// </summary>
		/// <param name="root">ClassesRoot, CurrentUser, LocalMachine, Users, CurrentConfig</param>
		/// <param name="key">key</param>
		/// <param name="name">value name</param>
		/// <returns></returns>
		public bool ExistsValueName(string root, string key, string name)
		{
			// Compares value names case-insensitively; a subkey that cannot be opened gives false.
			bool exist = false;
			RegistryKey registryKey = GetRegistryKeyObject(root);
			if (registryKey == null)
			{
				return false;
			}
			RegistryKey subKey = registryKey.OpenSubKey(key);
			if (subKey != null)
			{
				string[] names = subKey.GetValueNames();
				if (names != null)
				{
					foreach (string str in names)
					{
						if (str.ToLower() == name.ToLower())
						{
							exist = true;
							break;
						}
					}
				}
				// The subkey and the root object are both closed before returning.
				subKey.Close();
			}
			registryKey.Close();
			return exist;
		}
	}
}
