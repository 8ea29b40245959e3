/*
 * Keeps a list of registered features. Alive always requests the addin keep-alive; Cancel releases
 * it only when every registered feature reports Enabled false.
 */
using Evritra.VantageService.Utilities.Addin;
using System.Collections.Generic;
using System.Linq;

namespace BrivoRix.Common
{
    public class KeepAliveManager : IKeepAliveManager
    {
        private readonly List<IFeatureKeepAlive> _featureKeepAlive;

        public KeepAliveManager()
        {
            _featureKeepAlive = new List<IFeatureKeepAlive>();
        }

        public void AddFeature(IFeatureKeepAlive featureKeepAlive)
        {
            _featureKeepAlive.Add(featureKeepAlive);
        }

        public void Alive()
        {
            AddinEnvironment.RequestKeepAlive();
        }

        public void Cancel()
        {
            // With no features registered, All is true, so Cancel always cancels.
            if (_featureKeepAlive.All(p => !p.Enabled))
            {
                AddinEnvironment.CancelKeepAlive();
            }
        }
    }
}
