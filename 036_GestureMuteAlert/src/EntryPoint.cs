/*
 * Process entry point. It sets up logging, returns early unless
 * ProcTrustedStatusHelper.IsTrusted(0u) is true and at least one argument is present, then builds
 * App from args[0] and runs its message loop, logging any exception that escapes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace GestureMuteAlert
{
    public class EntryPoint
    {
        /// <summary>
        /// WPF needs the UI thread to be single-threaded apartment, so Main must carry STAThread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Logger.Setup("GestureMuteAlert");

            try
            {
                if (!Utils.ProcTrustedStatusHelper.IsTrusted(0u))
                {
                    Logger.Error("UnTrusted caller");
                    return;
                }
                if (args.Length == 0)
                {
                    Logger.Error("Missing startup arguments.");
                    return;
                }
                Logger.Info("start to init app");
                // Only the first argument is used; App expects it in the form
                // "Endpoint,ParentPid".
                var app = new App(args[0]);
                app.Run();
            }
            catch (Exception ex)
            {
                Logger.Error("Main exception: " + ex.Message);
            }
        }
    }
}
