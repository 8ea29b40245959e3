/*
 * Displays a message asynchronously and reports a DisplayResult. The values separate shown,
 * clicked, dismissed, invalid, error and cancelled outcomes, with Unknown as 0.
 */
using GenericMessagingAddin.Model;
using System.Threading;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Notify
{
    public enum DisplayResult
    {
        Unknown = 0,
        Invalid = 1,
        Displayed = 2,
        DisplayedAndClicked = 3,
        DisplayedAndDismissed = 4,
        Error = 5,
        Canceled = 6,
    }

    public interface INotificationDisplayAgent
    {
        Task<DisplayResult> DisplayMessageAsync(Message message, CancellationToken cancelToken);
    }
}
