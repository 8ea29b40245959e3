/*
 * Reports the last scan date as JSON by wrapping the value read from IAddinSettingsManager in a
 * LastScanDateResponse.
 */
using System;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Services;
using NormeVik.Engine.Interfaces;
using Newtonsoft.Json;

namespace NormeVik.Engine.Services
{
    public class LastScanService : ILastScanService
    {
        private readonly IAddinSettingsManager _addinSettingsManager;
        /// <summary>
        /// The manager is stored as given, with no default when null.
        /// </summary>
        public LastScanService(IAddinSettingsManager addinSettingsManager)
        {
            _addinSettingsManager = addinSettingsManager;
        }
        public string GetLastScanDate()
        {
            LoggerFactory.Info<LastScanService>("Start", "GetLastScanDate");
            LastScanDateResponse lastScanDateResponse = new LastScanDateResponse();
            try
            {
                var response = _addinSettingsManager.GetLastScanDate();
                // A null or empty date leaves LastScanStartTime at its default value.
                if (!string.IsNullOrEmpty(response))
                {
                    lastScanDateResponse.LastScanStartTime = response;
                }
            }
            catch (Exception e)
            {
                // The exception is only logged, so the method still returns the default response
                // serialized.
                LoggerFactory.Error<LastScanService>("Exception", e, "GetLastScanDate");
            }
            finally
            {
                LoggerFactory.Trace<LastScanService>("lastScanDateResponse:" + JsonConvert.SerializeObject(lastScanDateResponse), "GetLastScanDate");
                LoggerFactory.Info<LastScanService>("End", "GetLastScanDate");
            }
            // The response is serialized again here for the return value, after the trace in
            // finally.
            return JsonConvert.SerializeObject(lastScanDateResponse);
        }
    }
}
