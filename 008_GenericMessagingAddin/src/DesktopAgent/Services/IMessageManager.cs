using System;
using Evritra.Messaging.Desktop.Agent.Model;

namespace Evritra.Messaging.Desktop.Agent.Services
{
    /// <summary>
    /// What a pop-up window's view model asks of the add-in: the message to show, and where to
    /// send the user's answer.
    /// </summary>
    public interface IMessageManager
    {
        DesktopMessage GetNextMessage();

        SLRecsMessage GetSLRecsNextMessage();

        void SetResult(Guid messageId, DesktopResult result);

        void SLRecsSetResult(Guid messageId, DesktopResult result);
    }
}
