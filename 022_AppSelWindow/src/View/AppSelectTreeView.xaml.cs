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
        /// Layout comes from the XAML; this class adds no logic.
        /// </summary>
        public AppSelectTreeView()
        {
            InitializeComponent();
        }
    }
}
