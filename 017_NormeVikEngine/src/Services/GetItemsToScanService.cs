namespace NormeVik.Engine.Services
{
    using System;
    using NormeVik.Core.DataTypes;
    using NormeVik.Core.DataTypes.GetItemsToScan;
    using NormeVik.Core.Factories;
    using NormeVik.Engine.Interfaces;
    using NormeVik.Engine.Modules;
    using NormeVik.LdeApi.LdeApiManager;
    using NormeVik.LdeApi.Manager.Interfaces;
    using Newtonsoft.Json;

    /// <summary>
    /// Get item to scan service.
    /// </summary>
    public class GetItemsToScanService
    {
        private readonly ILdeApiManager _ldeApiManager;
        private readonly IFilterItemsToScanService _filterItemsToScanService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetItemsToScanService"/> class.
        /// </summary>
        /// <param name="ldeApiManager">Iterface of the LDE API.</param>
        /// <param name="filterItemsToScanService">Iterface of the filter items to scan service.</param>
        public GetItemsToScanService(ILdeApiManager ldeApiManager = null, IFilterItemsToScanService filterItemsToScanService = null)
        {
            _ldeApiManager = ldeApiManager ?? LdeApiManager.GetInstance();
            _filterItemsToScanService = filterItemsToScanService ?? new FilterItemsToScanService();
        }

        /// <summary>
        /// Gets the handler to return the items to scan from LDE.
        /// </summary>
        /// <param name="itemsToScanRequest">Items to scan request.</param>
        /// <param name="hideUntestableModules">Hide untestable modules.</param>
        /// <returns>Items to scan response.</returns>
        public ItemsToScanResponse GetItemsToScan(IItemsToScanRequest itemsToScanRequest, bool hideUntestableModules = true)
        {
            var toScanRes = new ItemsToScanResponse();
            try
            {
                LoggerFactory.Info<BaseContract>("Start", nameof(GetItemsToScan));
                LoggerFactory.Trace<BaseContract>("itemsToScanRequest: " + JsonConvert.SerializeObject(itemsToScanRequest), nameof(GetItemsToScan));

                // Only modules left after filtering are asked of the LDE API.
                var moduleNames = _filterItemsToScanService.GetFilteredModules(itemsToScanRequest);

                // The async call is blocked on synchronously; calling this from a thread with a
                // single-threaded synchronization context can deadlock.
                toScanRes = this._ldeApiManager.LdeApiGetItemsToScan(moduleNames).GetAwaiter().GetResult();

                // Test criteria are applied to the response in place after the fetch.
                _filterItemsToScanService.FilterUsingTestCriteria(itemsToScanRequest, toScanRes, hideUntestableModules);
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<BaseContract>("Exception", ex, nameof(GetItemsToScan));
                // The exception is rethrown, but the finally block below still runs first, using
                // whatever response exists at that point.
                throw;
            }
            finally
            {
                // The hypothesis hiding runs even on failure, so it must handle a partly filled or
                // empty response; CategoryInformation may be null.
                var hypothesisService = new HypothesisService();
                hypothesisService.LoadTestsToHideFromHypothesis();
                toScanRes.CategoryInformation?.ForEach(category => {
                    hypothesisService.HideTestBasedOnHypothesis(category);
                });
                LoggerFactory.Trace<BaseContract>("response: " + JsonConvert.SerializeObject(toScanRes), nameof(GetItemsToScan));
                LoggerFactory.Info<BaseContract>("End", nameof(GetItemsToScan));
            }

            return toScanRes;
        }
    }
}
