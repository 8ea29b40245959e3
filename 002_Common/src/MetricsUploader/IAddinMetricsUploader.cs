/*
 * Controls an uploader through Start, TryQuit, a flag for an upload in progress, and
 * TriggerTransmit, which TelemetryResponder calls on demand.
 */
using Common.ContractHandlers;
using Common.Model;
using Common.Utils;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System.Runtime.CompilerServices;


namespace Common.MetricsUploader
{
    public interface IAddinMetricsUploader
    {
        bool IsUpLoading { get; }

        void Start();
        void TryQuit();
        void TriggerTransmit();
    }
}
