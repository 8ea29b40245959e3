/*
 * Forwards the list's selection changes to the StoreAppListViewModel command. It also defines
 * PackageView, a plain record of the name, icon, colours, identifiers and width of one store app
 * entry.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppSelWindow.View
{
    /// <summary>
    /// Interaction logic for StoreAppListView.xaml
    /// </summary>
    public partial class StoreAppListView : UserControl
    {
        public StoreAppListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the DataContext is not a StoreAppListViewModel, the null-conditional call does
        /// nothing.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, SelectionChangedEventArgs e) => (DataContext as ViewModel.StoreAppListViewModel)?.TreeView_SelectedItemChanged.Execute(e);
    }

    /// <summary>
    /// The properties are plain auto-properties with no change notification, so edits made after
    /// binding do not reach the view.
    /// </summary>
    public class PackageView
    {
        public string DisplayName
        {
            get;
            set;
        }

        public string DisplayIcon
        {
            get;
            set;
        }

        public string IconBackground
        {
            get;
            set;
        }

        public string ForegroundText
        {
            get;
            set;
        }

        public string AppUserModelId
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }

        public int Width
        {
            get;
            set;
        }
    }
}
