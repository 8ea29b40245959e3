using System;
using Evritra.VantageService.Utilities;

namespace Rendavan.Coreq
{
    /// <summary>
    /// One stage of the coreq pipeline: takes the updates and returns them processed (ordered,
    /// filtered or expanded).
    /// </summary>
    public abstract class AbstractUpdateProcessor
    {
        /// <summary>
        /// Runs the stage; a null list gives an empty one.
        /// </summary>
        public Rendavan.Beans.Update[] ProcessUpdates(Rendavan.Beans.Update[] updates)
        {
            if (updates == null)
            {
                updates = new Rendavan.Beans.Update[0];
            }
            LogUtil.Logger.Info(GetType().Name + " processing " + updates.Length + " updates");
            return ProcessUpdatesImplementation(updates);
        }

        protected abstract Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates);
    }
}
