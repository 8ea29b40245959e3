/*
 * Static service locator for the add-in. AddinContext and CustomTimer are created at type
 * initialization, and every other service is built on first access under a lock named after it
 * from StringLocker. Each getter pulls its dependencies through the other properties, so
 * AddinMetricsUploader builds SqliteDbBroker, LudpBroker, HttpBroker, RegistryHelper and the
 * event, and TelemetryResponder in turn builds the uploader. The internal Modify overloads swap an
 * instance, but objects already built keep the dependencies they were given. A separate string
 * cache maps keys to registered values.
 */
using System.Collections.Concurrent;
using Common.ContractHandlers;
using Common.MetricsUploader;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.StringUtil;

namespace Common.Utils
{
    public class Ioc
    {
        private static readonly ConcurrentDictionary<string, string> StringCache = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Created eagerly, so its constructor subscribes to the privacy event as soon as Ioc is
        /// first touched.
        /// </summary>
        public static IAddinContext AddinContext { get; private set; } = new AddinContext();
        public static CustomTimer CustomTimer { get; } = new CustomTimer();

        private static ISqliteDbBroker _iSqliteDbBroker;
        public static ISqliteDbBroker SqliteDbBroker
        {
            get
            {
                lock (StringLocker.GetLockObject("iSqliteDbBroker"))
                {
                    // Created once on first read; later reads return the same instance.
                    return _iSqliteDbBroker ?? (_iSqliteDbBroker = new SqliteDbBroker());
                }
            }
        }

        private static IHttpBroker _iHttpBroker;
        public static IHttpBroker HttpBroker
        {
            get
            {
                lock (StringLocker.GetLockObject("iHttpBroker"))
                {
                    return _iHttpBroker ?? (_iHttpBroker = new HttpBroker());
                }
            }
        }

        private static ILudpBroker _iLudpBroker;
        public static ILudpBroker LudpBroker
        {
            get
            {
                lock (StringLocker.GetLockObject("iLudpBroker"))
                {
                    // Captures the AddinContext current at creation, so a later
                    // Modify(IAddinContext) does not reach an existing LudpBroker.
                    return _iLudpBroker ?? (_iLudpBroker = new LudpBroker(HttpBroker, AddinContext));
                }
            }
        }

        private static INetworkStatusMonitor _iNetworkStatusMonitor;
        public static INetworkStatusMonitor NetworkStatusMonitor
        {
            get
            {
                lock (StringLocker.GetLockObject("iNetworkStatusMonitor"))
                {
                    return _iNetworkStatusMonitor ?? (_iNetworkStatusMonitor = new NetworkStatusMonitor());
                }
            }
            private set
            {
                lock (StringLocker.GetLockObject("iNetworkStatusMonitor"))
                {
                    _iNetworkStatusMonitor=value;
                }
            }
        }

        private static RegistryHelper _iRegistryHelper;
        public static RegistryHelper RegistryHelper
        {
            get
            {
                lock (StringLocker.GetLockObject("iRegistryHelper"))
                {
                    return _iRegistryHelper ?? (_iRegistryHelper = new RegistryHelper());
                }
            }
        }

        private static IAutoResetEvent _iCustomAutoResetEvent;
        public static IAutoResetEvent CustomAutoResetEvent
        {
            get
            {
                lock (StringLocker.GetLockObject("iCustomAutoResetEvent"))
                {
                    return _iCustomAutoResetEvent ?? (_iCustomAutoResetEvent = new CustomAutoResetEvent());
                }
            }
        }

        private static IAddinMetricsUploader _iAddinMetricsUploader;
        public static IAddinMetricsUploader AddinMetricsUploader
        {
            get
            {
                lock (StringLocker.GetLockObject("iAddinMetricsUploader"))
                {
                    // The nested getters take their own locks one after another while this lock is
                    // held.
                    return _iAddinMetricsUploader ?? (_iAddinMetricsUploader = new AddinMetricsUploader(
                               AddinContext,
                               SqliteDbBroker,
                               LudpBroker,
                               CustomTimer,
                               RegistryHelper,
                               CustomAutoResetEvent));
                }
            }
            private set
            {
                lock (StringLocker.GetLockObject("iAddinMetricsUploader"))
                {
                    _iAddinMetricsUploader = value;
                }
            }
        }

        private static IAddinContractHandler _iTelemetryResponder;
        public static IAddinContractHandler TelemetryResponder
        {
            get
            {
                lock (StringLocker.GetLockObject("iTelemetryResponder"))
                {
                    // Builds or reuses the uploader, so replacing the uploader after this
                    // responder exists leaves it holding the old one.
                    return _iTelemetryResponder ?? (_iTelemetryResponder = new TelemetryResponder(
                               AddinContext,
                               SqliteDbBroker,
                               LudpBroker,
                               AddinMetricsUploader));
                }
            }
            private set
            {
                lock (StringLocker.GetLockObject("iTelemetryResponder"))
                {
                    _iTelemetryResponder=value;
                }
            }
        }

        /// <summary>
        /// TryAdd keeps the first value for a key and ignores later registrations of the same key;
        /// the value comes before the key.
        /// </summary>
        public static void RegisterString(string value, string key)
        {
            StringCache.TryAdd(key, value);
        }

        /// <summary>
        /// Returns null when the key was never registered.
        /// </summary>
        public static string GetStringValue(string key)
        {
            if (StringCache.TryGetValue(key, out var result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Goes through the locked setter; passing null makes the next read build a default
        /// instance again.
        /// </summary>
        internal static void Modify(IAddinContractHandler param)
        {
            TelemetryResponder = param;
        }

        internal static void Modify(IAddinMetricsUploader param)
        {
            AddinMetricsUploader = param;
        }

        internal static void Modify(INetworkStatusMonitor iNetwork)
        {
           NetworkStatusMonitor = iNetwork;
        }

        /// <summary>
        /// Unlike the other overloads, this setter takes no lock, and a null value is not rebuilt.
        /// </summary>
        internal static void Modify(IAddinContext param)
        {
            AddinContext = param;
        }
    }
}
