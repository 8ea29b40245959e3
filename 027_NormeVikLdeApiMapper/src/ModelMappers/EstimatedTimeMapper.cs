/*
 * Copies an estimated execution time from the LDE API model into the core EstimatedTimeModel,
 * logging both the input and the result as JSON at Trace level.
 */
using NormeVik.Core.Factories;
using NormeVik.Core.Models;
using NormeVik.LdeApi.Mapper;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;

namespace NormeVik.LdeApi.Mapper.ModelMappers
{
    public class EstimatedTimeMapper
    {
        public EstimatedTimeModel MapLdeApiEstimatedExecutionTimeToEstimatedTime(Evritra.LdeApi.Core.Models.EstimatedTime ldeApiEstimatedTime)
        {
            LoggerFactory.Info<EstimatedTimeMapper>("Start", "MapLdeApiEstimatedExecutionTimeToEstimatedTime");
            // This serialization runs before the null check, and a null input serializes to the
            // text "null" rather than throwing.
            LoggerFactory.Trace<EstimatedTimeMapper>($"ldeApiEstimatedTime:{JsonConvert.SerializeObject(ldeApiEstimatedTime)}", "MapLdeApiEstimatedExecutionTimeToEstimatedTime");
            // Callers never receive null from this method, because a missing input yields a
            // default-constructed model.
            if (ldeApiEstimatedTime == null)
            {
                LoggerFactory.Info<EstimatedTimeMapper>("Trying to convert an empty estimated time object, skipping", "MapLdeApiEstimatedExecutionTimeToEstimatedTime");
                return new EstimatedTimeModel();
            }

            // The fields are copied one to one with no conversion, so TotalMilliseconds is neither
            // recomputed from nor checked against Hours, Minutes and Seconds.
            var estimatedTimeModel = new EstimatedTimeModel
            {
                Hours = ldeApiEstimatedTime.Hours,
                Minutes = ldeApiEstimatedTime.Minutes,
                Seconds = ldeApiEstimatedTime.Seconds,
                TotalMilliseconds = ldeApiEstimatedTime.TotalMilliseconds,
            };

            LoggerFactory.Trace<EstimatedTimeMapper>($"estimatedTime:{JsonConvert.SerializeObject(estimatedTimeModel)}", "MapLdeApiEstimatedExecutionTimeToEstimatedTime");
            LoggerFactory.Info<EstimatedTimeMapper>("End", "MapLdeApiEstimatedExecutionTimeToEstimatedTime");

            return estimatedTimeModel;
        }

    }
}
