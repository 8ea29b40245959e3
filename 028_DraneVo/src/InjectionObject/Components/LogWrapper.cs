/*
 * Exposes the Logger to COM clients with one method per severity level, each forwarding the
 * message unchanged to Logger.Log.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System.Runtime.InteropServices;

namespace DraneVo.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class LogWrapper
    {
        /// <summary>
        /// No filtering or formatting happens here; each method only chooses the level passed to
        /// Logger.Log.
        /// </summary>
        public void Trace(string message)
        {
            Logger.Log(Logger.Level.TRACE, message);
        }
        public void Debug(string message)
        {
            Logger.Log(Logger.Level.DEBUG, message);
        }
        public void Info(string message)
        {
            Logger.Log(Logger.Level.INFO, message);
        }
        public void Warn(string message)
        {
            Logger.Log(Logger.Level.WARN, message);
        }
        public void Error(string message)
        {
            Logger.Log(Logger.Level.ERROR, message);
        }
        public void Fatal(string message)
        {
            Logger.Log(Logger.Level.FATAL, message);
        }
    }
}
