using System.Windows;
using System.Windows.Controls;

namespace AppSelWindow.View
{
    /// <summary>
    /// Interaction logic for AppSelectTreeView.xaml
    /// </summary>
    public partial class AppSelectTreeView : UserControl
    {
        /// <summary>
        /// Layout comes from the XAML; the selection goes to the view model.
        /// </summary>
        public AppSelectTreeView()
        {
            InitializeComponent();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => (DataContext as ViewModel.AppSelectTreeViewModel)?.TreeView_SelectedItemChanged.Execute(e);
    }
}
