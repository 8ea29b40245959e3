using System.Windows;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.Messaging.Desktop.Ui.ViewModel;
using GenericMessagingAddin.Shared;

namespace Evritra.Messaging.Desktop.Ui.View.Windows
{
    /// <summary>
    /// The one-page SLRecs pop-up (template SLRecsVariation2): shows the next SLRecs message of the
    /// message manager through SLRecsViewModel.
    /// </summary>
    public partial class SLRecsWindow1 : Window
    {
        public SLRecsWindow1()
        {
            InitializeComponent();
            Bind(this);
        }

        /// <summary>
        /// Gives an SLRecs window its view model; a close that no button made reports the pop-up dismissed.
        /// </summary>
        internal static void Bind(Window window)
        {
            var viewModel = new SLRecsViewModel(MessageManager.GetInstance(), MachineInformationAgent.GetInstance(), window);
            window.DataContext = viewModel;
            window.Closing += (s, e) => viewModel.SendUIDismissedStatus();
            viewModel.Initialize();
        }
    }
}
