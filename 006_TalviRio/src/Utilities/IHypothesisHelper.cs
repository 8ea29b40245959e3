using System.Linq;

namespace TalviRio.Utilities
{
    /// <summary>
    /// Interface for hypothesis helper class.
    /// </summary>
    public interface IHypothesisHelper
    {
        /// <summary>
        /// Get the feature setting value from hypothesis service.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <returns>The value of the setting.</returns>
        string GetFeatureSetting(string key);
    }
}
