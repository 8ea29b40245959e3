/*
 * Hosts the application-selection window. The constructor passes the window itself to a new
 * MainWindowViewModel, and the window's load, close and tab-selection events are each forwarded to
 * the view model command of the same name. GetApplicationInfo and SelectApplicationResult can be
 * set only from inside the assembly.
 */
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
            // This runs once the native window handle exists, which the icon helper needs in order
            // to change the window's icon.
            IconHelper.RemoveIcon(this);
        }
        public MainWindow()
        {
            InitializeComponent();
            // Activating on Loaded brings the window to the foreground once it is first shown.
            Loaded += (s, e) => { Activate(); };
            // This is set after InitializeComponent, so the view model is given a window whose
            // XAML elements already exist.
            DataContext = new MainWindowViewModel(this);
        }

        // The view's events go to the view model's commands of the same names.
        private void SelectApplicationDlg_Loaded(object sender, RoutedEventArgs e) => (DataContext as MainWindowViewModel)?.SelectApplicationDlg_Loaded.Execute(e);

        /// <summary>
        /// The CancelEventArgs is passed unchanged, so the command can set Cancel to keep the
        /// window open. If DataContext is not a MainWindowViewModel, the event is ignored.
        /// </summary>
        private void SelectApplicationDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e) => (DataContext as MainWindowViewModel)?.SelectApplicationDlg_Closing.Execute(e);

        private void AppSelTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) => (DataContext as MainWindowViewModel)?.AppSelTabControl_SelectionChanged.Execute(e);
    }
}
