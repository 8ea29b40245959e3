/*
 * Hosts the WPF application and ties its lifetime to a parent process. The constructor parses one
 * "Endpoint,ParentPid" argument into static fields. OnStartup then loads the style resources,
 * shuts the app down when the parent exits, passes the endpoint to SignalHub and creates the
 * permission and gesture windows. After startup it forwards system changes to Helper:
 * high-contrast switches come from SystemParameters, and locale changes come from both
 * SystemEvents and a RegistryMonitor on the user's International\User Profile key, each resolved
 * through Preferrence.GetPreferredUILanguage. OnExit stops the monitor and removes the two static
 * event handlers that OnStartup added.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using GestureMuteAlert.Service;
using GestureMuteAlert.Utils;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;
using Windows.Devices.Enumeration;

namespace GestureMuteAlert
{
    public class App : Application
    {
        /// <summary>
        /// Stays empty when the argument is malformed, and is still handed to SignalHub.RpcEndpoint
        /// in OnStartup.
        /// </summary>
        private static string _endpoint = string.Empty;
        /// <summary>
        /// Null when the PID is missing or not numeric; OnStartup treats null as no parent and
        /// calls Shutdown.
        /// </summary>
        private static int? _parentPid;
        /// <summary>
        /// Created in OnStartup; the null-conditional call in OnExit covers an exit before it was
        /// assigned.
        /// </summary>
        private RegistryMonitor? _monitor;

        public App(string args)
        {
            Logger.Info("App:" + args);
            // For example, "pipeA,1234" splits into ["pipeA", "1234"] and any further pieces are
            // ignored, so an endpoint containing a comma would lose its tail and that piece would
            // be parsed as the PID.
            var parts = args.Split(',');

            if (parts.Length >= 2)
            {
                _endpoint = parts[0];
                // A non-numeric second piece still keeps the endpoint, but leaves _parentPid null.
                if (int.TryParse(parts[1], out int pid))
                {
                    _parentPid = pid;
                }
                Logger.Info($"Endpoint: {_endpoint}, ParentPid:  {_parentPid}");
            }
            else
            {
                // Both fields keep their defaults here: an empty endpoint and a null PID.
                Logger.Error("Invalid startup argument format. Expected: Endpoint,ParentPid");
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Trace("load defalut style resource");
            // Pack URI into this assembly's Styles/Blank.xaml; it must be merged before LoadTheme
            // and before any window is created.
            ResourceDictionary blankTheme = new ResourceDictionary
            {
                Source = new System.Uri("pack://application:,,,/GestureMuteAlert;component/Styles/Blank.xaml", System.UriKind.RelativeOrAbsolute)
            };
            Resources.MergedDictionaries.Add(blankTheme); // 作用是保证 StaticResource 正常工作，属性可被解析出。
            Helper.LoadTheme(SystemParameters.HighContrast); // load theme，主要作用是保证 DynamicResource 正常工作，style 可被解析出。属性已经被解析，此处主题会被覆盖。
            // Runs after the resources are in place, so Startup handlers and the windows created
            // below can resolve them.
            base.OnStartup(e);

            // 监听父进程
            if (_parentPid != null)
            {
                try
                {
                    // GetProcessById throws when no process has that id; the catch below turns
                    // that into a shutdown.
                    var parentProc = Process.GetProcessById(_parentPid.Value);
                    // Exited is raised only when EnableRaisingEvents is true.
                    parentProc.EnableRaisingEvents = true;
                    parentProc.Exited += (s, args) =>
                    {
                        // Exited arrives on a worker thread, so Shutdown is marshalled to the UI
                        // dispatcher.
                        Dispatcher.Invoke(() =>
                        {
                            Logger.Info("Parent process exited. Shutting down.");
                            Shutdown();
                        });
                    };
                }
                catch (Exception ex)
                {
                    Logger.Warn("Failed to attach to parent process: " + ex.Message);
                    Shutdown();
                }
            }
            else
            {
                Logger.Warn("No valid parent PID provided, exit now");
                Shutdown();
            }

            // Neither window is kept in a field; each subscribes to the static
            // SignalHub.PipeDataArrivedAsync event in its constructor, which keeps it reachable
            // until a pipe command shows it.
            new FrmPermission(PermissionType.Camera);
            // Sets the endpoint on the SignalHub singleton; this is the empty string when parsing
            // failed.
            SignalHub.GetInstance().RpcEndpoint = _endpoint;
            new MainWindow();
            new GestureWindow();
            // Both handlers are static-event subscriptions, which would keep this App referenced,
            // so OnExit removes them.
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
            // Monitor registry
            string regPath = @"HKEY_CURRENT_USER\Control Panel\International\User Profile";
            // With WatchSubTree off, only the User Profile key itself is watched, not its subkeys.
            _monitor = new RegistryMonitor(regPath, true)
            {
                WatchSubTree = false
            };
            _monitor.RegChanged += Monitor_RegChanged;
            _monitor.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _monitor?.Stop();
            SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
            SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
            base.OnExit(e);
        }

        /// <summary>
        /// Takes the same path as the Locale branch of OnUserPreferenceChanged; a null language
        /// means no change is applied.
        /// </summary>
        private void Monitor_RegChanged(object? sender, string e)
        {
            Logger.Info("language changed from registry");
            var lang = Preferrence.GetPreferredUILanguage();
            if (lang != null)
            {
                Helper.OnLanguageChanged(lang);
            }
        }

        private void OnUserPreferenceChanged(object? sender, UserPreferenceChangedEventArgs e)
        {
            // Only the Locale category is handled; every other preference category is ignored
            // here.
            if (e.Category == UserPreferenceCategory.Locale)
            {
                Logger.Info("detect UserPreference changed");
                var lang = Preferrence.GetPreferredUILanguage();
                if (lang != null)
                {
                    Helper.OnLanguageChanged(lang);
                }
            }
        }

        private void SystemParameters_StaticPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // A null PropertyName is ignored rather than being treated as a change to
                // HighContrast.
                if (e.PropertyName == null)
                {
                    return;
                }
                // The new state is read from SystemParameters rather than from the event args, and
                // any exception from Helper is logged here instead of escaping the static event.
                if (e.PropertyName.Equals("HighContrast", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("SystemParameters_StaticPropertyChanged" + $", Begin and IsHighcontrast = {SystemParameters.HighContrast}");
                    Helper.OnHighContrastChanged(SystemParameters.HighContrast);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SystemParameters_StaticPropertyChanged, Failed for " + ex.Message);
            }
        }
    }
}
