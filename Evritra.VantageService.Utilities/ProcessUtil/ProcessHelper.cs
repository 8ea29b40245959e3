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
