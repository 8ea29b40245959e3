/*
 * Base for the steps a task runs in order. It holds the session the task hands over before each
 * step and declares the name, progress and lifecycle members each step must supply. It also gives
 * a default Pause that reports no pause.
 */
using Rendavan.Sdk.Event;
using Telrevex.FileDownloader;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Util;

namespace Rendavan.Engine.Process
{
    public abstract class AbstractProcess : IProcess
    {
        private Session processSession;

        public Session session
        {
            get
            {
                return this.processSession;
            }
            set
            {
                this.processSession = value;
            }
        }

        public abstract IEvent progress { get; }

        public abstract string processName { get; }

        public abstract string GroupProcessName { get; }

        public abstract void PreProcess();
        public abstract void PostProcess();
        public abstract void Start();
        public abstract void Cancel();

        /// <summary>
        /// Returns false, meaning nothing was paused; Task.Pause passes this result back to its own
        /// caller.
        /// </summary>
        public virtual bool Pause(bool bPause)
        {
            return false;
        }

        public AbstractProcess()
        {

        }
    }
}
