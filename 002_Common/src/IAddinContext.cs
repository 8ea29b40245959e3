/*
 * Read-only view of add-in settings and per-user state: upload sizing and timing values, error
 * codes to skip, user ids, two app allow-lists and a geo map, plus lookups for metrics policy and
 * machine information. TelemetryResponder reads both allow-lists and GetMetricsPolicy.
 */
using Common.Model.Device;
using Common.Utils;
using Evritra.VantageService.Utilities.LogUtil;
using System.Collections.Generic;

namespace Common
{
    public interface IAddinContext
    {
        long DataRemainTime { get; }

        int PackageSize { get; }

        int PackagesPerUpload { get; }

        long TransmissionInterval { get; }

        List<int> SkipError { get; }

        string LogonUserId { get; }

        string SystemUserId { get; }

        ISet<string> AppWhiteList { get; }

        ISet<string> AppWhiteListForEnforcedApi { get; }

        IDictionary<string, string> LudpGeoMap { get; }

        void LoadSettings();

        MetricsPolicy GetMetricsPolicy(string sid);

        string GetFakeUid(string sid);

        MachineInfo GetMachineInfo(bool fromCache = false);

        VantageInstalledState GetVantageInstalledState();
    }
}
