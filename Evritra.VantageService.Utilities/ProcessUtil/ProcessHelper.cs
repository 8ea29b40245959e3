using System.IO;
using System.Management;

namespace Evritra.VantageService.Utilities.ProcessUtil
{
    /// <summary>
    /// Facts about running processes.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// The full path of the process's program, as the process list gives it.
        /// </summary>
        public static string GetProcessFullPath(uint processId)
        {
            using (var process = System.Diagnostics.Process.GetProcessById((int)processId))
            {
                return process.MainModule.FileName;
            }
        }

        /// <summary>
        /// The full path of the process's program read a second way: the system's link to it where
        /// the system keeps one (/proc), else WMI.
        /// </summary>
        public static string GetProcessFullPath2(int processId)
        {
            string exe = $"/proc/{processId}/exe";
            if (File.Exists(exe))
            {
                var target = new byte[4096];
                int length = readlink(exe, target, target.Length);
                return length > 0 ? System.Text.Encoding.UTF8.GetString(target, 0, length) : null;
            }
            using (var searcher = new ManagementObjectSearcher($"SELECT ExecutablePath FROM Win32_Process WHERE ProcessId = {processId}"))
            {
                foreach (ManagementObject process in searcher.Get())
                {
                    return process["ExecutablePath"] as string;
                }
            }
            throw new System.ArgumentException($"No process with id {processId}.");
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// The id of the process that started the given one: from /proc where the system keeps it,
        /// else from WMI.
        /// </summary>
        public static int GetParentProcessId(int processId)
        {
            string stat = $"/proc/{processId}/stat";
            if (File.Exists(stat))
            {
                // pid (name) state ppid ...: the name may hold spaces, so read after its last ')'.
                string text = File.ReadAllText(stat);
                return int.Parse(text.Substring(text.LastIndexOf(')') + 2).Split(' ')[1]);
            }

            using (var searcher = new ManagementObjectSearcher($"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {processId}"))
            {
                foreach (ManagementObject process in searcher.Get())
                {
                    return (int)(uint)process["ParentProcessId"];
                }
            }

            throw new System.ArgumentException($"No process with id {processId}.");
        }
    }
}
