/*
 * Declares P/Invoke entry points into BiosOD.dll to initialize and release it and to read or write
 * one boolean OD flag; BiosODResponder treats a false return as failure.
 */
using System.Runtime.InteropServices;

namespace SmartPanelAddin.ContractHandlers
{
    public class BiosODAgent
    {
        private const string NativeDllName = @"BiosOD.dll";

        [DllImport(NativeDllName)]
        public static extern bool Init();

        [DllImport(NativeDllName)]
        public static extern bool Uninit();

        [DllImport(NativeDllName)]
        public static extern bool GetODStatus(ref bool isOpen);

        [DllImport(NativeDllName)]
        public static extern bool SetODStatus(bool isOpen);
    }
}
