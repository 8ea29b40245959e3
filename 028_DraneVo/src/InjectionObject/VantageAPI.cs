/*
 * Acts as the single COM-visible root from which script reaches each wrapper object. The static
 * Intance holds the only instance, since the constructor is private. Each property creates its
 * wrapper on first read and caches it in a backing field, so later reads return the same object.
 * Most wrappers get a new VantageUiDispatcher around WidgetApp.MainWnd, which is read at that
 * first access.
 */
using GarneVel.InjectionObject.Components;
using DraneVo.InjectionObject.Components;
using System.Runtime.InteropServices;

namespace DraneVo.InjectionObject
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class VantageAPI
    {
        public static VantageAPI Intance { get; } = new VantageAPI();

        private LogWrapper _logger;
        private StartUpInfo _startUpInfo;
        private LauncherWrapper _launcher;
        private GeoLocatorWrapper _geoLocator;
        private HttpClientWrapper _httpClient;
        private MSStore _msStore;
        private Shell _shell;
        private FileIO _fileIo;
        private DeviceManager _deviceManager;
        private HotkeyWrapper _hotkey;
        private PrinoRix.ClipboardHelper _clipboardHelper;
        private NetworkMonitor _networkMonitor;
        private PowerManagerWrapper _powerManager;

        private VantageAPI() { }

        public LogWrapper Logger => _logger ?? (_logger = new LogWrapper());

        /// <summary>
        /// Along with its own dispatcher, the monitor is given NetworkMonitorService.Instance
        /// rather than a newly built service.
        /// </summary>
        public NetworkMonitor NetworkMonitor => _networkMonitor ?? (_networkMonitor = new NetworkMonitor(
                Features.Network.NetworkMonitorService.Instance,
                new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public PowerManagerWrapper PowerManager => _powerManager ?? (_powerManager = new PowerManagerWrapper(
                new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public PrinoRix.ClipboardHelper Clipboard => _clipboardHelper ?? (_clipboardHelper = new PrinoRix.ClipboardHelper(
            new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public StartUpInfo StartUpInfo => _startUpInfo ?? (_startUpInfo = new StartUpInfo());

        public LauncherWrapper Launcher => _launcher ?? (_launcher = new LauncherWrapper(new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public GeoLocatorWrapper GeoLocator => _geoLocator ?? (_geoLocator = new GeoLocatorWrapper(new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public HttpClientWrapper HttpClient => _httpClient ?? (_httpClient = new HttpClientWrapper(new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public MSStore MSStore => _msStore ?? (_msStore = new MSStore(new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        /// <summary>
        /// Shell, Logger, StartUpInfo and Hotkey take no dispatcher, so building them does not read
        /// WidgetApp.MainWnd.
        /// </summary>
        public Shell Shell => _shell ?? (_shell = new Shell());

        public FileIO FileIO => _fileIo ?? (_fileIo = new FileIO(new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public DeviceManager DeviceManager => _deviceManager ?? (_deviceManager = new DeviceManager(new WidgetShared.Utilities.VantageUiDispatcher(WidgetApp.MainWnd)));

        public HotkeyWrapper Hotkey => _hotkey ?? (_hotkey = new HotkeyWrapper());

        /// <summary>
        /// Unlike the other members, this is not created lazily. It stays null until set from
        /// outside, and a read before that returns null.
        /// </summary>
        public WindowManageWrapper WindowManage { get; set; }

    }
}
