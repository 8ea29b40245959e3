using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;

namespace SelveZo.SystemUtil
{
    /// <summary>
    /// Window, restart, boot-screen and EFI-partition helpers of the BIOS assistant. The EFI system
    /// partition is mounted on a free drive letter with mountvol and the letter alone is returned;
    /// the Windows boot loading animation is read and set through bcdedit's bootuxdisabled.
    /// </summary>
    public static class WindowsHelper
    {
        const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "FindWindowW")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        static string _efiDrive = string.Empty;

        public static bool CloseWindow(IntPtr hWnd)
        {
            return PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        public static bool RestartSystem()
        {
            return RunSystemTool("shutdown.exe", "/r /t 0", out _) == 0;
        }

        public static bool ShowWindowsLoading(bool showLoading)
        {
            return RunSystemTool("bcdedit.exe", "/set {globalsettings} bootuxdisabled " + (showLoading ? "off" : "on"), out _) == 0;
        }

        public static bool GetShowLoadingSetting()
        {
            RunSystemTool("bcdedit.exe", "/enum {globalsettings}", out string output);
            var line = output.Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith("bootuxdisabled", StringComparison.OrdinalIgnoreCase));
            return line == null || !line.TrimEnd().EndsWith("Yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// mount: mounts the EFI system partition on a free letter (or keeps the one mounted) and
        /// returns the letter; otherwise unmounts it. Returns an empty string when nothing is mounted.
        /// </summary>
        public static string ConfigEFIPartition(bool mount)
        {
            try
            {
                if (mount)
                {
                    if (string.IsNullOrEmpty(_efiDrive))
                    {
                        var used = DriveInfo.GetDrives().Select(d => char.ToUpperInvariant(d.Name[0])).ToList();
                        char letter = Enumerable.Range(0, 23).Select(i => (char)('Z' - i)).First(c => !used.Contains(c));
                        if (RunSystemTool("mountvol.exe", letter + ": /S", out _) == 0)
                        {
                            _efiDrive = letter.ToString();
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(_efiDrive))
                {
                    RunSystemTool("mountvol.exe", _efiDrive + ": /D", out _);
                    _efiDrive = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"ConfigEFIPartition({mount}) failed. " + ex.Message);
            }
            return _efiDrive;
        }

        public static long GetDriveFreeSpace(string deviceName)
        {
            return new DriveInfo(deviceName).AvailableFreeSpace;
        }

        /// <summary>
        /// Deletes every file in the folder of targetPath.
        /// </summary>
        public static void ClearDirectory(string targetPath)
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(targetPath));
            if (dir.Exists)
            {
                foreach (var file in dir.GetFiles())
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Copies sourcePath to the file targetPath, creating its folder.
        /// </summary>
        public static void CopyToDirectory(string sourcePath, string targetPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            File.Copy(sourcePath, targetPath, true);
        }

        static int RunSystemTool(string tool, string arguments, out string output)
        {
            var info = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, tool), arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                LogUtil.Logger.Info($"{tool} {arguments} exit code: {process.ExitCode}");
                return process.ExitCode;
            }
        }
    }
}
