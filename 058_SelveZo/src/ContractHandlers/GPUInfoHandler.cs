/*
 * Native GPUInfo.dll functions are called through P/Invoke to read and set DDS capability, list
 * processes using the GPU, and end processes by id. GPUProcessInfo uses a two-call pattern: a
 * first call with a null buffer gives the size, then an unmanaged buffer is allocated, filled,
 * read as a UTF-16 string and freed. That string holds pipe-separated "pid:name:icon" records,
 * which become ProcessItem entries, leaving out a short list of shell and system names.
 * KillProcess ends the requested ids and then queries the list again, so its response shows what
 * remains.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using SelveZo.PayloadTypes;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SelveZo.ContractHandlers
{
    class GPUInfoHandler
    {
        /// <summary>
        /// The pid list is marshalled as an ANSI string in the form KillProcess builds, for example
        /// "12|34|".
        /// </summary>
        [DllImport("GPUInfo.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int KillProcessByIds(string processIds);

        /// <summary>
        /// GPUProcessInfo calls this twice: first with IntPtr.Zero and 0 to get the return value
        /// that sizes the buffer, then again to fill a buffer of that size.
        /// </summary>
        [DllImport("GPUInfo.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetGpuOccupyProcessInfo(IntPtr buffPtr, int len);

        [DllImport("GPUInfo.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GPUInfoInit();

        [DllImport("GPUInfo.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DDSCapbility(ref bool isSupported, ref bool usingDGpu, ref bool hasExternalDisplay, ref int renderingModeId);

        [DllImport("GPUInfo.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DDSShow(string payload);
        /// <summary>
        /// The locals start at false and -1, so data keeps those values for anything the native
        /// call leaves unwritten. The filled data is logged as JSON, and the native success flag is
        /// returned separately.
        /// </summary>
        public static bool GetDDSCapbility(ref DDSCapbilityData data)
        {
            bool isSupported = false;
            bool usingDGpu = false;
            bool hasExternalDisplay = false;
            int renderingModeId = -1;

            bool result = DDSCapbility(ref isSupported, ref usingDGpu, ref hasExternalDisplay, ref renderingModeId);
            data.IsSupported = isSupported;
            data.UsingDGpu = usingDGpu;
            data.HasExternalDisplay = hasExternalDisplay;
            data.RenderingModeId = renderingModeId;
            Evritra.VantageService.Utilities.LogUtil.Logger.Info(data.ToJson());
            return result;
        }

        /// <summary>
        /// The payload string goes to the native side unparsed, and the boolean result is logged
        /// before it is returned.
        /// </summary>
        public static bool SetShowDDS(string payload)
        {
            var result = DDSShow(payload);
            Evritra.VantageService.Utilities.LogUtil.Logger.Info(result.ToString());
            return result;
        }

        /// <summary>
        /// Native initialization runs before every query.
        /// </summary>
        public static void GPUProcessInfo(List<ProcessItem> processList)
        {
            GPUInfoInit();

            // A return of 0 means there is nothing to read, so the caller's list stays unchanged.
            int ret = GetGpuOccupyProcessInfo(IntPtr.Zero, 0);
            if (ret != 0)
            {
                IntPtr buffPtr = Marshal.AllocHGlobal(ret);
                GetGpuOccupyProcessInfo(buffPtr, ret);
                // The native text is copied into a managed string up to its terminating null. The
                // buffer is freed right after the copy, before parsing begins.
                string processInfo = Marshal.PtrToStringUni(buffPtr);
                Marshal.FreeHGlobal(buffPtr);
                SplitProcessInfo(processInfo, processList);
            }
        }
        public static Response GPUProcessInfo(string payload, Action<Response> progressCallback = null)
        {
            List<ProcessItem> processList = new List<ProcessItem>();
            GPUProcessInfo(processList);
            // Result is always false in this response; only ProcessList carries information.
            return HandlerUtils.MakeCommonReponse(new GPUModeSetData() { Result = false, ProcessList = processList }.ToJson());
        }
        public static Response KillProcess(string payload, Action<Response> progressCallback = null)
        {
            var request = GPUModeKillProcess.FromJson(payload);
            // A missing request or process list gives a default Response, and no native call is
            // made.
            if(request == null || request.ProcessList == null)
            {
                return new Response();
            }
            // The pids are joined with a trailing separator, for example ids 12 and 34 become
            // "12|34|".
            string pids = string.Empty;
            foreach(var pItem in request.ProcessList)
            {
                pids += pItem.Pid;
                pids += "|";
            }
            KillProcessByIds(pids);
            // The list is queried again so the response reflects processes still using the GPU;
            // the payload is passed along but not read.
            return GPUProcessInfo(payload, progressCallback);
        }

        /// <summary>
        /// For example, "12:game.exe:ic|34:dwm.exe:ic" gives one item, pid 12, because dwm.exe is
        /// excluded. An entry without exactly three non-empty colon-separated fields, such as one
        /// whose icon text contains ':', is dropped.
        /// </summary>
        private static void SplitProcessInfo(string processInfo, List<ProcessItem> processList)
        {
            if (processInfo == null)
                return;
            char[] separaterPipe = new char[] { '|' };
            var processEntries = processInfo.Split(separaterPipe, StringSplitOptions.RemoveEmptyEntries);
            char[] separaterColon = new char[] { ':' };
            foreach (var processEntry in processEntries)
            {
                string[] fields = processEntry.Split(separaterColon, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 3)
                {
                    if (!ProcessCheckList(fields[1]))
                    {
                        ProcessItem item = new ProcessItem();
                        item.Pid = fields[0];
                        item.Name = fields[1];
                        item.Icon = fields[2];
                        // The null-conditional call lets a null list pass without error.
                        processList?.Add(item);
                    }
                }
            }
        }

        private static bool ProcessCheckList(string processName)
        {
            // The comparison ignores case, so "DWM.EXE" also matches and is excluded.
            if(string.Compare(processName, "EvritraBaiying.exe", true) == 0
                || string.Compare(processName, "GarneVel.exe", true) == 0
                || string.Compare(processName, "dwm.exe", true) == 0
                || string.Compare(processName, "explorer.exe", true) == 0)
            {
                return true;
            }

            return false;
        }

    }

}
