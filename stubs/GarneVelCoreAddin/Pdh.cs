// Stand-in for Vanara.PInvoke.Pdh (the Windows Performance Data Helper of pdh.dll; Vanara's Pdh
// package is not served here). Only the members that GarneVelCoreAddin calls. Windows performance
// counters do not exist on this machine: a query opens, but adding a counter answers
// PDH_CSTATUS_NO_OBJECT, and reading an unopened counter answers PDH_INVALID_HANDLE with no items.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class Pdh
    {
        private const uint PDH_CSTATUS_NO_OBJECT = 0xC0000BB8;
        private const uint PDH_INVALID_HANDLE = 0xC0000BBC;

        [Flags]
        public enum PDH_FMT : uint { PDH_FMT_RAW = 0x10, PDH_FMT_ANSI = 0x20, PDH_FMT_UNICODE = 0x40, PDH_FMT_LONG = 0x100, PDH_FMT_DOUBLE = 0x200, PDH_FMT_LARGE = 0x400 }

        [StructLayout(LayoutKind.Explicit)]
        public struct PDH_FMT_COUNTERVALUE_VALUE
        {
            [FieldOffset(0)] public int longValue;
            [FieldOffset(0)] public double doubleValue;
            [FieldOffset(0)] public long largeValue;
        }

        public struct PDH_FMT_COUNTERVALUE
        {
            public uint CStatus;
            public PDH_FMT_COUNTERVALUE_VALUE value;
            public double doubleValue => value.doubleValue;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PDH_FMT_COUNTERVALUE_ITEM
        {
            public string szName;
            public PDH_FMT_COUNTERVALUE FmtValue;
        }

        public class SafePDH_HQUERY : SafeHandle
        {
            public SafePDH_HQUERY() : base(IntPtr.Zero, true) { }
            internal SafePDH_HQUERY(IntPtr h) : base(IntPtr.Zero, true) { SetHandle(h); }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => true;
        }

        public class SafePDH_HCOUNTER : SafeHandle
        {
            public SafePDH_HCOUNTER() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => true;
        }

        private static long _nextQuery;

        public static Win32Error PdhOpenQuery(string szDataSource, IntPtr dwUserData, out SafePDH_HQUERY phQuery)
        {
            phQuery = new SafePDH_HQUERY(new IntPtr(System.Threading.Interlocked.Increment(ref _nextQuery)));
            return Win32Error.ERROR_SUCCESS;
        }

        public static Win32Error PdhAddEnglishCounter(SafePDH_HQUERY hQuery, string szFullCounterPath, IntPtr dwUserData, out SafePDH_HCOUNTER phCounter)
        {
            phCounter = new SafePDH_HCOUNTER();
            return hQuery == null || hQuery.IsInvalid ? PDH_INVALID_HANDLE : PDH_CSTATUS_NO_OBJECT;
        }

        public static Win32Error PdhCollectQueryData(SafePDH_HQUERY hQuery) =>
            hQuery == null || hQuery.IsInvalid ? PDH_INVALID_HANDLE : Win32Error.ERROR_SUCCESS;

        public static Win32Error PdhGetFormattedCounterArray(SafePDH_HCOUNTER hCounter, PDH_FMT dwFormat, ref uint lpdwBufferSize, out uint lpdwItemCount, IntPtr ItemBuffer)
        {
            lpdwItemCount = 0;
            lpdwBufferSize = 0;
            return PDH_INVALID_HANDLE;
        }

        public static Win32Error PdhCloseQuery(SafePDH_HQUERY hQuery) =>
            hQuery == null || hQuery.IsInvalid ? PDH_INVALID_HANDLE : Win32Error.ERROR_SUCCESS;
    }
}
