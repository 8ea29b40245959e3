using AppSelWindow.AppSelectInterface;
using AppSelWindow.Model;
using AppSelWindow.Utils;
using AppSelWindow.ViewModel;

using System;
using System.Windows;

namespace AppSelWindow
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public GetAppInfo GetApplicationInfo { get; internal set; }
        internal SelectAppDlgResult SelectApplicationResult { get; set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window icon is removed only after the native handle exists, which is why this
            // runs here and not in the constructor.
            IconHelper.RemoveIcon(this);
        }
        public MainWindow()
        {
            InitializeComponent();
            // Activation waits for Loaded so the dialog comes to the foreground after it is shown.
            Loaded += (s, e) => { Activate(); };
            DataContext = new MainWindowViewModel(this);
        }
    }
}
