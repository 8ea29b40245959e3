/*
 * Serves as the root COM object that web content calls into: one shared instance exposes feature
 * objects as properties, most built on first read and cached in a private field so later reads
 * return the same object. It also offers a few direct operations: exiting the application, reading
 * named extra properties either synchronously or on a thread-pool thread with success and error
 * callbacks, raising a window by handle, and playing a Windows system sound looked up in the
 * current user's registry, with a beep as fallback. Results go back to script through COMHelper
 * callbacks, and errors are sent as JSON carrying message and HResult.
 */
using System;
using System.Linq;
using System.Threading;
using Vanara.PInvoke;
using System.Runtime.InteropServices;
using System.Windows;
using System.Runtime.Versioning;
using System.Media;
using GarneVel.InjectionObject.Components;
using GarneVel.InjectionObject.Components.RpcClients;
using GarneVel.Utilities;
using GarneVel.Utilities.COM;
using GarneVel.UXManagement;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.WinRTHelper;
using Windows.ApplicationModel;
using GarneVel.CommonDataAPI;
using Evritra.VantageApp.Notification;
using GarneVel.Configurability;
using GarneVel.WebContentControl;
using Evritra.VantageService.Utilities.DialogUtil;
using Microsoft.Web.WebView2.Core;
using Windows.ApplicationModel.Chat;
using Windows.Media.Capture;
using Microsoft.Win32;

namespace GarneVel.InjectionObject
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VantageAPI
    {
        /// <summary>
        /// Created once when the type initializes; the private constructor keeps this the only
        /// instance.
        /// </summary>
        public static VantageAPI Instance { get; } = new VantageAPI();

        // To indicate optional support of a feature.
        public string FeatureChanges => "{\"iframeDeleteSupport\":true,\"httpTimeoutSupport\":true}";

        private VantageAPI()
        {
            // Read once at construction, so the value stays fixed for the life of the singleton.
            RunAsUwp = WinRtUtil.IsInAppContainer;
        }

        public bool RunAsUwp { get; }
        
        private LogWrapper _logger;
        /// <summary>
        /// This property and the similar ones below use the ?? pattern: the first read creates the
        /// object and stores it, and later reads return the stored one.
        /// </summary>
        public LogWrapper Logger => _logger ?? (_logger = new LogWrapper());

        private StartUpInfo _startUpInfo;
        public StartUpInfo StartUpInfo => _startUpInfo ?? (_startUpInfo = new StartUpInfo());

        private NetworkMonitor _networkMonitor;
        /// <summary>
        /// Wraps the shared NetworkMonitorService instance rather than creating its own service.
        /// </summary>
        public NetworkMonitor NetworkMonitor => _networkMonitor ?? (_networkMonitor = new NetworkMonitor(Features.Network.NetworkMonitorService.Instance));

        private MiscWrapper _misc;
        public MiscWrapper Misc => _misc ?? (_misc = new MiscWrapper());

        private LauncherWrapper _launcher;
        public LauncherWrapper Launcher => _launcher ?? (_launcher = new LauncherWrapper());

        private GeoLocatorWrapper _geoLocator;
        public GeoLocatorWrapper GeoLocator => _geoLocator ?? (_geoLocator = new GeoLocatorWrapper());

        private HttpClientWrapper _httpClient;
        public HttpClientWrapper HttpClient => _httpClient ?? (_httpClient = new HttpClientWrapper());

        private MetricsClient _metricsClient;
        public MetricsClient MetricsClient => _metricsClient ?? (_metricsClient = new MetricsClient(Features.Metrics.Services.MetricsDeliveryService.Instance));

        private MSStore _msStore;
        public MSStore MSStore => _msStore ?? (_msStore = new MSStore());

        private Shell _shell;
        public Shell Shell => _shell ?? (_shell = new Shell());

        private FileIO _fileIo;
        public FileIO FileIo => _fileIo ?? (_fileIo = new FileIO());

        private CookieManager _cookieManager;
        public CookieManager CookieManager => _cookieManager ?? (_cookieManager = new CookieManager());

        /// <summary>
        /// Unlike its neighbours this property is not cached: every read builds a new
        /// MediaCaptureWrapper, just as CreateCaptureWrapper does.
        /// </summary>
        public MediaCaptureWrapper MediaCapture => new MediaCaptureWrapper();

        private DeviceManager _deviceManager;
        public DeviceManager DeviceManager => _deviceManager ?? (_deviceManager = new DeviceManager());

        private PowerManagerWrapper _powerManager;
        public PowerManagerWrapper PowerManager => _powerManager ?? (_powerManager = new PowerManagerWrapper());

        /// <summary>
        /// Not created here; it stays null until code inside the assembly assigns it.
        /// </summary>
        public WebviewPopup WebviewPopup { get; internal set; }
        
        private AudioClient _audioClient;
        /// <summary>
        /// Caches what the type's own GetInstance returns on first read; the Dolby clients below do
        /// the same with their static Instance.
        /// </summary>
        public AudioClient AudioClient =>
            _audioClient ?? (_audioClient = AudioClient.GetInstance());

        private DolbyFusionRpcClient _dolbyFusionRpcClient;
            
        public DolbyFusionRpcClient DolbyFusionRpcClient =>
            _dolbyFusionRpcClient ?? (_dolbyFusionRpcClient = DolbyFusionRpcClient.Instance);

        private DolbyRpcClient _dolbyRpcClient;
        public DolbyRpcClient DolbyRpcClient =>
            _dolbyRpcClient ?? (_dolbyRpcClient = DolbyRpcClient.Instance);

        private HumanPresenceDetectionRpcClient _humanPresenceDetectionRpcClient;
        public HumanPresenceDetectionRpcClient HumanPresenceDetectionRpcClient =>
            _humanPresenceDetectionRpcClient ?? (_humanPresenceDetectionRpcClient = new HumanPresenceDetectionRpcClient());

        private PowerClient _powerClient;
        public PowerClient PowerClient =>
            _powerClient ?? (_powerClient = new PowerClient());

        private HotkeyWrapper _hotkey;
        public HotkeyWrapper Hotkey => _hotkey ?? (_hotkey = new HotkeyWrapper());
        private VantageRpcClientWrapper _vantageRpcClient;
        public VantageRpcClientWrapper VantageRpcClient => _vantageRpcClient ?? (_vantageRpcClient = new VantageRpcClientWrapper());
        
        private AIOHumanPresenceDetectionRpcClient _aioHumanPresenceDetectionRpcClient;
        public AIOHumanPresenceDetectionRpcClient AIOHumanPresenceDetectionRpcClient => _aioHumanPresenceDetectionRpcClient ?? (_aioHumanPresenceDetectionRpcClient = new AIOHumanPresenceDetectionRpcClient());
        
        private CertPinWrapper _certPinWrapper;
        public CertPinWrapper CertPin => _certPinWrapper ?? (_certPinWrapper = new CertPinWrapper());

        public MediaCaptureWrapper CreateCaptureWrapper()
        {
            return new MediaCaptureWrapper();
        }

        public void ExitApp()
        {
            // Logged first so the exit request is recorded before WPF shutdown begins.
            Logger.Info("Exit App from Webapp");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Get the extra property.
        /// </summary>
        /// <param name="key">Key to the property to be get</param>
        /// <returns>The value of the property</returns>
        public object GetExtraProperty(string key)
        {
            // Known keys are ShellPerformanceInfo, taken from the cached StartUpInfo, and
            // VantageShellMemoryUsage, measured on each call; any other key, including null,
            // throws.
            switch (key)
            {
                case "ShellPerformanceInfo":
                    return this.StartUpInfo.ShellPerformanceInfo;
                case "VantageShellMemoryUsage":
                    return MemoryUsageHelper.GetVantageShellMemoryUsage();
                default:
                    throw new Exception("property not available");
            }
        }

        /// <summary>
        /// To invoke callback to get the extra properties.
        /// Currently only the startup performance information can be got. 
        /// The information plugin collected can be accessed via the property System.VantageExternal.ShellPerformanceInfo in the webapp. 
        /// </summary>
        /// <param name="key">The name of the target property</param>
        /// <param name="resultCallback">The callback on successful invoking.</param>
        /// <param name="exceptionCallback">The callback on invoking failure (to get the property value)</param>
        public void GetExtraPropertyAsync(string key, object resultCallback, object exceptionCallback)
        {
            // The lookup runs on a thread-pool thread and the call returns at once, so the
            // callbacks are invoked from that pool thread, not from the caller's thread.
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var result = this.GetExtraProperty(key);
                    COMHelper.InvokeJsCallBack(resultCallback, result);
                }
                catch (Exception err)
                {
                    // An unknown key reaches script as a JSON object whose message is "property
                    // not available", together with the exception's HResult.
                    COMHelper.InvokeJsCallBack(exceptionCallback, new { message = err.Message, hResult = err.HResult }.ToJson());
                }
            });
        }

        public void BringWindowToTop(int winHandle, object resultCallback, object exceptionCallback)
        {
            // The handle arrives from script as an int and is widened to IntPtr; this conversion
            // happens outside the try.
            IntPtr windowsHandle = new IntPtr(winHandle);
            try
            {
                var status = WindowUtil.BringWindowToTop(windowsHandle);
                // The return status of WindowUtil.BringWindowToTop is passed to the result
                // callback unchanged.
                COMHelper.InvokeJsCallBack(resultCallback, status);
            }
            catch (Exception exception)
            {
                Logger.Warn($"Bring window to top - {winHandle}: {exception.Message}");
                COMHelper.InvokeJsCallBack(exceptionCallback, new { message = exception.Message, hResult = exception.HResult }.ToJson());
            }
        }

        /// <summary>
        /// Plays the specified Windows system sound (for example, “Notification.Default”).
        /// Supported design-time names are under HKEY_CURRENT_USER\AppEvents\Schemes\Apps\.Default.
        /// </summary>
        /// <param name="soundName">System sound design-time name</param>
        public void PlaySystemSound(string soundName)
        {
            try
            {
                // A sound path that is found is played and the method returns early; an empty
                // lookup or any exception drops through to the beep below.
                if (OperatingSystem.IsWindows())
                {
                    var soundPath = GetSystemSoundPath(soundName);
                    if (!string.IsNullOrEmpty(soundPath))
                    {
                        // SoundPlayer.Play starts playback on a separate thread, so the method
                        // returns without waiting for the sound to finish.
                        new SoundPlayer(soundPath).Play();
                        return;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Warn("Failed to play system sound: " + e.Message);
            }

            if (OperatingSystem.IsWindows())
            {
                SystemSounds.Beep.Play(); // fallback
            }
        }

        /// <summary>
        /// Looks under HKEY_CURRENT_USER\AppEvents\Schemes\Apps\.Default for a subkey whose name
        /// matches soundName, ignoring case, then returns the default value of that subkey's
        /// .Current key. Example: "notification.default" matches a subkey "Notification.Default",
        /// and the default string of its .Current key is the file path returned.
        /// </summary>
        private string GetSystemSoundPath(string soundName)
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            const string keyPath = @"AppEvents\Schemes\Apps\.Default";
            using var schemeKey = Registry.CurrentUser.OpenSubKey(keyPath);
            // A missing scheme key yields null, which the caller turns into the beep fallback.
            if (schemeKey == null)
            {
                return null;
            }

            foreach (string subKeyName in schemeKey.GetSubKeyNames())
            {
                // A null soundName throws here once the key has any subkeys; PlaySystemSound
                // catches the exception and beeps.
                if (!soundName.Equals(subKeyName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                using var eventKey = schemeKey.OpenSubKey(subKeyName);
                using var currentKey = eventKey?.OpenSubKey(".Current");
                // The first match ends the search; a missing .Current key or a default value that
                // is not a string returns null.
                return currentKey?.GetValue(null) as string;
            }

            return null;
        }
    }
}
