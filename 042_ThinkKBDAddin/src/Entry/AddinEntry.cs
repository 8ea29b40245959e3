using System;
using System.ComponentModel.Composition;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;

namespace ThinkKBDAddin.Entry
{
    /// <summary>
    /// The add-in the host loads: every request goes to the RequestDispatcher.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name => "ThinkKBDAddin";

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }
    }
}
