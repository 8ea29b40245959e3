using Addin = GarneVel.Addin;
using System.ComponentModel.Composition;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;

namespace GenericTelemetryAddin
{
    /// <summary>
    /// AddinEntry is an implementation of the IAddin interface.  This acts as 
    /// the main entry point by which a plugin is created and activated.
    /// </summary>
    [Export(typeof(Addin.IAddin))]

    public class AddinEntry : Common.Entry.AddinEntry
    {
        /// <summary>
        /// Null until RunIntegration runs, so outside integration mode requests return without
        /// waiting; once set it is never signalled in the shown code, so each wait lasts the full
        /// timeout.
        /// </summary>
        private ManualResetEvent _waitEvent;
        /// <summary>
        /// Names the local telemetry database file passed to the shared entry.
        /// </summary>
        public AddinEntry():base(@"telemetry_data.db")
        {
        }
        public override string Name
        {
            get
            {
                return "GenericTelemetryAddin";
            }
        }

        public void RunIntegration()
        {
            _waitEvent = new ManualResetEvent(false);
        }
        public override Response HandleRequest(Request req, System.Action<Response> progressCallback)
        {
            Response result = base.HandleRequest(req, progressCallback);
            // Blocks up to 10000 ms (ten seconds) after handling, delaying only the reply, not the
            // work already done.
            _waitEvent?.WaitOne(10000);
            return result;
        }
    }
}
