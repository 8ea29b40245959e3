/*
 * Returns the estimated run time for the given payload as hours, minutes, seconds and total
 * milliseconds. The raw payload string goes to GetEstimatedTimeService unparsed, and failures come
 * back as error responses.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.Responses;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using Newtonsoft.Json;
using System;
using ResponseType = Evritra.VantageService.Utilities.Contract.ResponseType;

namespace NormeVik.ContractHandlers.GetEstimatedTimes
{
    public static class GetEstimatedTimesCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var getEstimatedTimeService = new GetEstimatedTimeService();
                var estimatedTimeModel = getEstimatedTimeService.GetEstimatedTimes(payload);

                // The four time fields are copied one by one from the service result into the
                // contract response type. Newtonsoft.Json serializes that type directly instead of
                // going through a ToJson helper.
                var estimatedTimeObj = new EstimatedTimeResponse
                {
                    Hours = estimatedTimeModel.Result.Hours,
                    Minutes = estimatedTimeModel.Result.Minutes,
                    Seconds = estimatedTimeModel.Result.Seconds,
                    TotalMilliseconds = estimatedTimeModel.Result.TotalMilliseconds
                };
                // ResponseType here is the contract enum, pinned by the using alias above.
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = JsonConvert.SerializeObject(estimatedTimeObj),
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
