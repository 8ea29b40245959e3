namespace NormeVik.Engine.Services
{
    using System;
    using System.Threading.Tasks;
    using NormeVik.Core.DataTypes;
    using NormeVik.Core.Utils;
    using NormeVik.Core.Models;
    using NormeVik.LdeApi.LdeApiManager;
    using NormeVik.LdeApi.Manager.Interfaces;
    using Evritra.VantageService.Utilities.LogUtil;
    using Newtonsoft.Json;

    /// <summary>
    /// Retrieves estimated scan times for changed items.
    /// </summary>
    public class GetEstimatedTimeService
    {
        private readonly ILdeApiManager _ldeApiManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetEstimatedTimeService"/> class.
        /// </summary>
        /// <param name="ldeApiManager">Iterface of the LDE API.</param>
        public GetEstimatedTimeService(ILdeApiManager ldeApiManager = null)
        {
            _ldeApiManager = ldeApiManager ?? LdeApiManager.GetInstance();
        }

        /// <summary>
        /// Get the estimated time for changed items.
        /// </summary>
        /// <param name="request">List of device request and estimated time level.</param>
        /// <returns>NormeVik.Core.Models.EstimatedTimeModel.</returns>
        public async Task<EstimatedTimeModel> GetEstimatedTimes(string request)
        {
            var result = new EstimatedTimeModel();
            try
            {
                Logger.Log(Logger.Level.Debug, "[start] GetEstimatedTimes");
                // Line breaks are trimmed from the request before deserializing it into
                // DoScanRequest.
                DoScanRequest doScanRequest = JsonConvert.DeserializeObject<DoScanRequest>(request.TrimLineBreak());
                // Any failure, including invalid JSON or an API error, is logged and turned into
                // an empty model, so callers never see an exception.
                result = await this._ldeApiManager.GetEstimatedTimes(doScanRequest);
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return new EstimatedTimeModel();
            }
            finally
            {
                Logger.Log(Logger.Level.Debug, "[end] GetEstimatedTimes");
            }
        }
    }
}
