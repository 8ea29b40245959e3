/*
 * Holds independent static probes, each answering one yes/no question about the machine. They
 * check the thermal service's registry version and whether the service control manager can open
 * that service. They also check whether the energy driver's device can be opened and whether a
 * plugin DLL exists under ProgramData. No state is shared, and the calls can run in any order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;

namespace QuabeTec.Util
{
	public class CapabilityCheck
	{
		/// <summary>
		/// judge if intelligent thermal service version is O.K
		/// </summary>
		/// <returns></returns>
		public static bool IsITSDriverVersionOK()
		{
			//HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC
			var registerKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC", false);
			if (null == registerKey)
			{
				LogUtil.Logger.Error("[IsITSDriverVersionOK] Open reg sub key is null.");
				return false;
			}

			// A missing Version value defaults to 0 and fails the check, and the cast requires the
			// stored value to be an integer.
			int dwVersion = (int)registerKey.GetValue("Version", 0);
			registerKey.Close();

			// 5 << 12 is 20480 (0x5000), so a version of 0x5000 or higher passes and 0x4FFF fails.
			if (dwVersion >= (5 << 12))
				return true;

			return false;
		}

		/// <summary>
		/// judge if intelligent thermal service can be opened
		/// </summary>
		/// <returns></returns>
		public static bool IsITSServerOK()
		{
			bool serverRunningState = false;

			//open service control manager
			IntPtr hscmanager = NativeMethods.OpenSCManager(null, null, (uint)NativeMethods.ScManagerRights.Connect);
			// If the service control manager cannot be opened, the result stays false.
			if (hscmanager != IntPtr.Zero)
			{
				//get the service handle
				IntPtr service = NativeMethods.OpenService(hscmanager, "LITSSVC", 1u);

				// Being able to open the service handle is what counts; the service's running
				// state is not queried.
				if (service != IntPtr.Zero)
				{
					serverRunningState = true;
					NativeMethods.CloseServiceHandle(service);
				}

				NativeMethods.CloseServiceHandle(hscmanager);
			}
			return serverRunningState;
		}

		/// <summary>
		/// judge if EM driver is ok
		/// </summary>
		/// <returns></returns>
		public static bool IsEMDriverOK()
		{
			IntPtr pHandle = NativeMethods.CreateFile(
												"\\\\.\\EnergyDrv",
												NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE,
												(uint)NativeMethods.FileShare.ReadWrite,
												0,
												2u,
												(uint)NativeMethods.FileAttributes.Normal,
												0);

			// -1 is the Win32 invalid handle value, so only a failed open reports false.
			if (pHandle == new IntPtr(-1))
			{
				LogUtil.Logger.Error("[Handle] EM Driver is not OK. Failed errorCode = " + Marshal.GetLastWin32Error());
				return false;
			}
			else
			{
				// The returned handle is closed before returning.
				new Microsoft.Win32.SafeHandles.SafeFileHandle(pHandle, true).Dispose();
				return true;
			}
		}

		public static bool IsIdeaNoteBookPluginOK()
		{
			var programDataPath = Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%");
			var dir = programDataPath + @"\Evritra\ImController\Plugins\IdeaNotebookPlugin\";

			var dllPathFor64 = dir + @"x64\IdeaNotebookPlugin.dll";
			var dllPathFor32 = dir + @"x86\IdeaNotebookPlugin.dll";

			// Only file existence is checked, x86 before x64, and either file is enough.
			if (File.Exists(dllPathFor32))
			{
				return true;
			}
			else if (File.Exists(dllPathFor64))
			{
				return true;
			}

			return false;
		}
	}
}
