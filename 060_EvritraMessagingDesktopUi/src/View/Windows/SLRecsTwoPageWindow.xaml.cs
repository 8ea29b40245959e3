using System.Windows;

namespace Evritra.Messaging.Desktop.Ui.View.Windows
{
    /// <summary>
    /// The two-page SLRecs pop-up (template SLRecsVariation1); page one's option turns to page two.
    /// </summary>
    public partial class SLRecsTwoPageWindow : Window
    {
        public SLRecsTwoPageWindow()
        {
            InitializeComponent();
            SLRecsWindow1.Bind(this);
        }
    }
}
