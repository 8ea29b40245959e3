/*
 * Composite initialization: Execute runs each contained item in enumeration order, and an
 * exception stops the items after it.
 */
using System.Collections.Generic;

namespace BrivoRix.Common
{
    public class MelroVoInitialization : IMelroVoInitialization
    {
        private readonly IEnumerable<IMelroVoInitialization> _initializations;

        public MelroVoInitialization(IEnumerable<IMelroVoInitialization> initializations)
        {
            _initializations = initializations;
        }

        public void Execute()
        {
            foreach (var item in _initializations)
            {
                item.Execute();
            }
        }
    }
}
