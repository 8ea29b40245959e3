/*
 * Allows one running instance by holding a named mutex for the life of the process, and reads an
 * optional client id from the command line. The mutex is claimed in OnStartup and released in
 * OnExit.
 */
using AppSelWindow.AppSelectInterface;

using System.Threading;
using System.Windows;

namespace AppSelWindow
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private string AppName = "AppSelWindow";

        private Mutex newInstanceMutex;

        internal static string ClientId = "Commercial";

        private bool IsAppExists()
        {
            return Mutex.TryOpenExisting(AppName, out _);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Only exactly one argument replaces the default ClientId. No arguments, or two or
            // more, leave "Commercial" in place.
            if (e.Args != null && e.Args.Length == 1)
            {
                ClientId = e.Args[0];
            }

            if (IsAppExists())
            {
                Current.Shutdown();
                return;
            }

            // Another process can create the mutex between the existence check and this call, so
            // createdNew catches that case too.
            newInstanceMutex= new Mutex(true, AppName, out bool createdNew);
            if (!createdNew)
            {
                newInstanceMutex.Dispose();
                newInstanceMutex = null;
                Current.Shutdown();
                return;
            }
            base.OnStartup(e);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // The null check covers the shutdown paths in OnStartup, where no mutex was kept but
            // Exit is still raised.
            newInstanceMutex?.ReleaseMutex();
            base.OnExit(e);
        }
    }
}
