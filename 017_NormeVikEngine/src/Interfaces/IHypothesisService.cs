/*
 * Declares a read-only map from strings to string arrays, and a loader that fills it. Also
 * declares a method that hides tests within a CategoryInformation, a bool-returning loader taking
 * a SegmentType-keyed map, and thermal thresholds per device type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NormeVik.Core.DataTypes;
using NormeVik.Core.DataTypes.ThermalTool;
using NormeVik.Core.Enums;

namespace NormeVik.Engine.Interfaces
{
    public interface IHypothesisService
    {
        ReadOnlyDictionary<string, string[]> TestsToHideFromHypothesis { get; }

        void HideTestBasedOnHypothesis(CategoryInformation category);

        bool LoadFeaturesAvailableFromHypothesis(Dictionary<SegmentType, string> hypothesisKeyMaps);

        void LoadTestsToHideFromHypothesis();

        List<ThermalToolTemperatureThresholdsResponse> ThermalToolThresholdsFromHypothesis(List<string> deviceType);
    }
}
