/*
 * Contract for handlers that turn a string payload into a Response; most members also take a
 * progress callback, HandleActiveUploadingCmd takes no input, and SyncWithUds returns nothing.
 * TelemetryResponder implements it and routes every log command through the same validation and
 * storage.
 */
using Evritra.VantageService.Utilities.Contract;
using System;

namespace Common.ContractHandlers
{
    public interface IAddinContractHandler
    {
        Response HandleLogEventCmd(string payload, Action<Response> reportProgress);

        Response HandleLogImmediateEventCmd(string payload, Action<Response> reportProgress);

        Response HandleLogEnforcedEventCmd(string payload, Action<Response> reportProgress);

        Response HandleLogEnforcedAutoTrimPiiEventCmd(string payload, Action<Response> reportProgress);

        Response HandleLogEnforcedFullPackageEventCmd(string payload, Action<Response> reportProgress);

        Response HandleActiveUploadingCmd();

        Response HandleGetMetricsSettingsCmd(string payload, Action<Response> reportProgress);

        Response HandleLogCompoundEventCmd(string payload, Action<Response> reportProgress);

        void SyncWithUds();
    }
}
