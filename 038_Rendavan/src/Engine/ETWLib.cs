using Evritra.VantageService.Utilities;

namespace Rendavan.Engine
{
    /// <summary>
    /// Writes engine messages to the event trace of the update engine; here the trace is the add-in's log.
    /// </summary>
    public class ETWLib
    {
        private const string Source = "Rendavan";

        private bool initialized;

        public void Init()
        {
            this.initialized = true;
        }

        public void LogMessage(string message)
        {
            if (this.initialized)
            {
                LogUtil.Logger.Info("[" + Source + "] " + message);
            }
        }
    }
}
