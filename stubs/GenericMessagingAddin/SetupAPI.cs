// Stand-in for Vanara.PInvoke.SetupAPI (the device installation functions of setupapi.dll;
// Vanara's SetupAPI package is not served here). Only the members that GenericMessagingAddin's
// PnpDeviceIdDetector calls. There is no Windows device manager on this machine: no setup class
// is known by name, a device information set holds no device, as on Windows for a class with no
// device present.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class SetupAPI
    {

        [Flags]
        public enum DIGCF : uint { DIGCF_DEFAULT = 0x1, DIGCF_PRESENT = 0x2, DIGCF_ALLCLASSES = 0x4, DIGCF_PROFILE = 0x8, DIGCF_DEVICEINTERFACE = 0x10 }

        [Flags]
        public enum DEVPROPTYPE : uint { DEVPROP_TYPE_EMPTY = 0, DEVPROP_TYPE_STRING = 0x12, DEVPROP_TYPEMOD_ARRAY = 0x1000, DEVPROP_TYPEMOD_LIST = 0x2000 }

        [StructLayout(LayoutKind.Sequential)]
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
            public DEVPROPKEY(Guid fmtid, uint pid) { this.fmtid = fmtid; this.pid = pid; }
        }

        public static readonly DEVPROPKEY DEVPKEY_Device_HardwareIds = new DEVPROPKEY(new Guid("a45c254e-df1c-4efd-8020-67d146a850e0"), 3);

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        /// <summary>A device information set; an empty set here.</summary>
        public class SafeHDEVINFO : SafeHandle
        {
            public SafeHDEVINFO(IntPtr handle) : base(IntPtr.Zero, true) { SetHandle(handle); }
            public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);
            protected override bool ReleaseHandle() => true;
            public static implicit operator IntPtr(SafeHDEVINFO h) => h?.handle ?? IntPtr.Zero;
        }

        public static bool SetupDiClassGuidsFromName(string ClassName, Guid[] ClassGuidList, uint ClassGuidListSize, out uint RequiredSize)
        {
            RequiredSize = 0;
            return false;
        }

        public static SafeHDEVINFO SetupDiGetClassDevs(Guid ClassGuid, string Enumerator, IntPtr hwndParent, DIGCF Flags)
        {
            return new SafeHDEVINFO(new IntPtr(1));
        }

        public static bool SetupDiEnumDeviceInfo(SafeHDEVINFO DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData)
        {
            return false;
        }

        public static bool SetupDiGetDeviceProperty(SafeHDEVINFO DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, DEVPROPKEY PropertyKey,
            out DEVPROPTYPE PropertyType, IntPtr PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize)
        {
            PropertyType = DEVPROPTYPE.DEVPROP_TYPE_EMPTY;
            RequiredSize = 0;
            return false;
        }

        public static bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet) => true;
    }
}
