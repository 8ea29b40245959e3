/*
 * Gives script a read-only view of host facts (region, package family, version, offline state, OS
 * build, CPU architecture). It also offers two actions: recording service-worker readiness in
 * settings and asking the host to refresh.
 */
using Evritra.VantageService.Utilities.LogUtil;
using DraneVo.Features.Metrics.Helper;
using DraneVo.Features.Storage;
using DraneVo.Utilities;
using System;
using Windows.ApplicationModel;
using Windows.System.Profile;
using Windows.UI.ViewManagement;
using WidgetShared.Utilities;

namespace DraneVo.InjectionObject.Components
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class Shell
    {
        public string RegionCodeTwoLetter        
        { 
            // Read from the device information on each access rather than cached.
            get => Evritra.VantageService.Utilities.DeviceInformation.Device.Os.CurrentGeo;
        }

        public string PackageFamilyName { get; } = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        public InjectVersion ShellVersion { get; } = new InjectVersion();

        public bool IsInOfflineMode
        {
            get
            {
                return WebView2RequestInterceptor.GetInstance().IsInOfflineMode;
            }
        }   

        /// <summary>
        /// Unlike RegionCodeTwoLetter, this and CpuArchitecture are read once, when the Shell is
        /// constructed.
        /// </summary>
        public string DeviceFamilyVersion { get; } = AnalyticsInfo.VersionInfo.DeviceFamilyVersion;

        public int CpuArchitecture { get; } = ArchitectureDetector.CpuArchitecture;
        public void NotifyServiceWorkerReady(bool isReady)
        {
            // Stored as a bool under "IsServiceWorkerReady" in the "Notification" container;
            // SettingsAgent only logs a failed write.
            SettingsAgent.SetValue("Notification", "IsServiceWorkerReady", isReady);
        }
        public Shell()
        {
        }
        internal Action RefreshRequest {set;get;}
        /// <summary>
        /// Does nothing until host code assigns RefreshRequest.
        /// </summary>
        public void Refresh()
        {
            RefreshRequest?.Invoke();
        }
    }
}
