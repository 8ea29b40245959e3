using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Automation;

using BrivoRix.Common;
using Evritra.VantageService.Utilities.LogUtil;

namespace BrivoRix.ContractHandlers.Focus
{
    /// <summary>
    /// Watches the address bars of the running browsers and sends a browser away from a page whose
    /// domain (or a sub-domain of it) is in the blocked list. New browser windows are picked up by a
    /// scan every two seconds while the monitor runs.
    /// </summary>
    public class BrowserMonitor : IBrowserMonitor
    {
        private const int ScanPeriod = 2000;
        private const string BlankPage = "about:blank";

        private readonly IEnumerable<IBrowser> _browsers;
        private readonly HashSet<IntPtr> _monitoredWindows = new HashSet<IntPtr>();
        private readonly object _sync = new object();
        private List<string> _blackDomains = new List<string>();
        private Timer _scanTimer;

        public BrowserMonitor(IEnumerable<IBrowser> browsers)
        {
            _browsers = browsers;
            foreach (var browser in _browsers)
            {
                browser.OnTextChanged += OnTextChanged;
            }
        }

        public void Start(IEnumerable<string> blackDomains)
        {
            ResetBlackDomains(blackDomains);
            lock (_sync)
            {
                if (_scanTimer == null)
                {
                    _scanTimer = new Timer(_ => ScanBrowsers(), null, 0, ScanPeriod);
                }
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _scanTimer?.Dispose();
                _scanTimer = null;
                _monitoredWindows.Clear();
            }

            Automation.RemoveAllEventHandlers();
        }

        public void ResetBlackDomains(IEnumerable<string> blackDomains)
        {
            lock (_sync)
            {
                _blackDomains = blackDomains?.Where(d => !string.IsNullOrEmpty(d)).ToList() ?? new List<string>();
            }
        }

        public bool IsBlocked(string address)
        {
            var domain = DomainUtil.ParseDomain(address);
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }

            lock (_sync)
            {
                return _blackDomains.Any(d => domain == d || domain.EndsWith("." + d));
            }
        }

        private void ScanBrowsers()
        {
            foreach (var browser in _browsers)
            {
                foreach (var process in Process.GetProcessesByName(browser.Name))
                {
                    try
                    {
                        var handle = process.MainWindowHandle;
                        bool isNew;
                        lock (_sync)
                        {
                            isNew = _scanTimer != null && handle != IntPtr.Zero && _monitoredWindows.Add(handle);
                        }

                        if (isNew)
                        {
                            browser.AddBrowserMonitor(AutomationElement.FromHandle(handle));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"monitor {browser.Name} failed: {ex.Message}");
                    }
                    finally
                    {
                        process.Dispose();
                    }
                }
            }
        }

        private void OnTextChanged(AutomationElement addressBar, string text)
        {
            if (!IsBlocked(text))
            {
                return;
            }

            Logger.Info("blocked domain opened: " + DomainUtil.ParseDomain(text));
            try
            {
                if (addressBar.TryGetCurrentPattern(ValuePattern.Pattern, out var pattern))
                {
                    addressBar.SetFocus();
                    ((ValuePattern)pattern).SetValue(BlankPage);
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("leave blocked domain failed: " + ex.Message);
            }
        }
    }
}
