using System.Linq;
using System.Windows;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.Messaging.Desktop.Ui.ViewModel.Messaging;

namespace Evritra.Messaging.Desktop.Ui.View.Windows
{
    /// <summary>
    /// The generic desktop pop-up: shows the next message of the message manager, one button per
    /// option (OptionViewModel); a close that no button made reports the message dismissed.
    /// </summary>
    public partial class MessageDisplayWindow : Window
    {
        private bool _answered;

        public MessageDisplayWindow()
        {
            InitializeComponent();
            var manager = MessageManager.GetInstance();
            var message = manager.GetNextMessage();
            DataContext = message;
            if (message == null)
            {
                return;
            }
            Options.ItemsSource = message.OptionList.Select(o => new OptionViewModel(message.Id, o, manager, message.AppId, message.FriendlyName, () =>
            {
                _answered = true;
                Close();
            })).ToList();
            Closed += (s, e) =>
            {
                if (!_answered)
                {
                    manager.SetResult(message.Id, new DesktopResult { DesktopDisplayResult = DesktopDisplayResult.Dismissed });
                }
            };
        }
    }
}
