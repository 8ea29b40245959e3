/*
 * Wraps one native device instance that scans and probes devices for a caller-given string of
 * module ids, and reports progress through registered callbacks. The constructor creates the
 * handle; ScanDevices and ProbeDevices start work on it, and the four Register methods attach
 * per-module string events and context-only finished events. Each callback is wrapped in a
 * delegate kept in its own field, so it stays reachable while this object lives. Dispose or the
 * finalizer destroys the handle once, after which ApiHandler reads zero.
 */
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Evritra.LdeApi.Marshal.Lde
{
    public class DeviceApi : IDeviceApi
    {
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_create_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr ExternCreateInstance();

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_destroy_instance")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternDestroyInstance([In] ref IntPtr deviceHandler);


        /// <summary>
        /// The module id string is marshaled as a null-terminated UTF-8 buffer, so non-ASCII ids
        /// reach the library byte for byte in UTF-8 rather than in the platform ANSI code page.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_scanDevices")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternScanDevices([In] ref IntPtr deviceHandler, [In, MarshalAs(UnmanagedType.LPUTF8Str)] string modulesIds);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_probeDevices")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternProbeDevices([In] ref IntPtr deviceHandler, [In, MarshalAs(UnmanagedType.LPUTF8Str)] string modulesIds);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_OnModuleDeviceScan")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnModuleDeviceScan([In] ref IntPtr deviceHandler, [In] StringContextEventHandler onModuleDeviceScanDelegate, [In] IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_OnModuleDeviceProbeFinished")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnModuleDeviceProbeFinished([In] ref IntPtr deviceHandler, [In] StringContextEventHandler onModuleDeviceProbeFinishedDelegate, [In] IntPtr ffiContext);

        /// <summary>
        /// Unlike the per-module events, the two finished events use ContextEventHandler, which
        /// carries only the context pointer and no string payload.
        /// </summary>
        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_OnProbeDevicesFinished")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnProbeDevicesFinished([In] ref IntPtr deviceHandler, [In] ContextEventHandler onModuleDeviceProbeFinishedDelegate, [In] IntPtr ffiContext);

        [DllImport("lsdk.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSDK_Device_OnDevicesScanFinished")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void ExternOnDevicesScanFinished([In] ref IntPtr deviceHandler, [In] ContextEventHandler onModuleDeviceScanFinishDelegate, [In] IntPtr ffiContext);

        /// <summary>
        /// Holds the value returned by the native create call; it is passed by ref to every native
        /// method and reset to zero on dispose.
        /// </summary>
        private IntPtr _deviceHandler = IntPtr.Zero;

        public IntPtr ApiHandler => _deviceHandler;

        public DeviceApi()
        {
            _deviceHandler = ExternCreateInstance();
        }

        ~DeviceApi()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only forwards the ids to the native scan; results, if any, arrive through the callbacks
        /// registered with RegisterOnModuleDeviceScan and RegisterOnDevicesScanFinished rather than
        /// as a return value.
        /// </summary>
        public void ScanDevices(string modulesIds)
        {
            ExternScanDevices(ref _deviceHandler, modulesIds);
        }

        public void ProbeDevices(string modulesIds)
        {
            ExternProbeDevices(ref _deviceHandler, modulesIds);
        }

        /// <summary>
        /// The field roots the marshaled delegate so the garbage collector does not reclaim it
        /// while the native library may still call it; a second registration overwrites the field
        /// with the new wrapper.
        /// </summary>
        private StringContextEventHandler _OnModuleDeviceScanEventHandler;
        public void RegisterOnModuleDeviceScan(Action<string, IntPtr> onModuleDeviceScanDelegate, IntPtr ffiContext)
        {
            _OnModuleDeviceScanEventHandler = (payload, context) =>
            {
                onModuleDeviceScanDelegate(payload, context);
            };

            ExternOnModuleDeviceScan(ref _deviceHandler, _OnModuleDeviceScanEventHandler, ffiContext);
        }

        /// <summary>
        /// Same pattern as the scan event: the string payload and context from the native side are
        /// passed straight to the caller's action.
        /// </summary>
        private StringContextEventHandler _OnModuleDeviceProbeFinishedEventHandler;
        public void RegisterOnModuleDeviceProbeFinished(Action<string, IntPtr> onModuleDeviceProbeFinishedDelegate, IntPtr ffiContext)
        {
            _OnModuleDeviceProbeFinishedEventHandler = (payload, context) =>
            {
                onModuleDeviceProbeFinishedDelegate(payload, context);

            };
            ExternOnModuleDeviceProbeFinished(ref _deviceHandler, _OnModuleDeviceProbeFinishedEventHandler, ffiContext);
        }

        /// <summary>
        /// Context-only wrapper; the caller's action receives just the pointer the native side
        /// supplies.
        /// </summary>
        private ContextEventHandler _OnProbeDevicesFinishedEventHandler;
        public void RegisterOnProbeDevicesFinished(Action<IntPtr> onProbeDevicesFinishedDelegate, IntPtr ffiContext)
        {
            _OnProbeDevicesFinishedEventHandler = (context) =>
            {
                onProbeDevicesFinishedDelegate(context);
            };
            ExternOnProbeDevicesFinished(ref _deviceHandler, _OnProbeDevicesFinishedEventHandler, ffiContext);
        }

        private ContextEventHandler _OnDevicesScanFinishedEventHandler;
        public void RegisterOnDevicesScanFinished(Action<IntPtr> onDevicesScanFinishedDelegate, IntPtr ffiContext)
        {
            _OnDevicesScanFinishedEventHandler = (context) =>
            {
                onDevicesScanFinishedDelegate(context);
            };
            ExternOnDevicesScanFinished(ref _deviceHandler, _OnDevicesScanFinishedEventHandler, ffiContext);
        }

        private bool _disposed = false;
        /// <summary>
        /// Both the explicit Dispose path and the finalizer reach here; the _disposed flag stops a
        /// second destroy of the same handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (_deviceHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(ref _deviceHandler);
                // Clearing the field after destroy makes ApiHandler report zero and keeps the
                // non-zero check from passing on any later call.
                _deviceHandler = IntPtr.Zero;
            }
            _disposed = true;
        }
    }
}
