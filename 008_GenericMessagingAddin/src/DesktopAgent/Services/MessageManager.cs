using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.VantageService.Utilities;

namespace Evritra.Messaging.Desktop.Agent.Services
{
    /// <summary>
    /// Hands messages to the pop-up windows and gives each waiting caller the answer its window
    /// reports for it, or Canceled when the caller's token is cancelled first.
    /// </summary>
    public class MessageManager : IMessageManager
    {
        private static readonly Lazy<MessageManager> Instance = new Lazy<MessageManager>(() => new MessageManager());

        private readonly ConcurrentQueue<DesktopMessage> _messages = new ConcurrentQueue<DesktopMessage>();
        private readonly ConcurrentQueue<SLRecsMessage> _slRecsMessages = new ConcurrentQueue<SLRecsMessage>();
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<DesktopResult>> _waiting = new ConcurrentDictionary<Guid, TaskCompletionSource<DesktopResult>>();

        private MessageManager()
        {
        }

        public static MessageManager GetInstance()
        {
            return Instance.Value;
        }

        public Task<DesktopResult> DisplayMessageAsync(DesktopMessage message, CancellationToken cancelToken, string windowType)
        {
            if (message == null)
            {
                return Task.FromResult(new DesktopResult { DesktopDisplayResult = DesktopDisplayResult.Invalid });
            }
            var task = Wait(message.Id, cancelToken);
            _messages.Enqueue(message);
            MessageDisplayViewRunner.GetInstance().ShowMessageWindow(windowType);
            return task;
        }

        public Task<DesktopResult> DisplaySLRecsMessageAsync(SLRecsMessage message, CancellationToken cancelToken)
        {
            if (message == null)
            {
                return Task.FromResult(new DesktopResult { DesktopDisplayResult = DesktopDisplayResult.Invalid });
            }
            var task = Wait(message.Id, cancelToken);
            _slRecsMessages.Enqueue(message);
            return task;
        }

        public DesktopMessage GetNextMessage()
        {
            return _messages.TryDequeue(out var message) ? message : null;
        }

        public SLRecsMessage GetSLRecsNextMessage()
        {
            return _slRecsMessages.TryDequeue(out var message) ? message : null;
        }

        public void SetResult(Guid messageId, DesktopResult result)
        {
            Complete(messageId, result);
        }

        public void SLRecsSetResult(Guid messageId, DesktopResult result)
        {
            Complete(messageId, result);
        }

        /// <summary>
        /// Ends every wait with the given result, for when no window can show the messages.
        /// </summary>
        public void CompleteWaiting(DesktopDisplayResult displayResult)
        {
            while (_messages.TryDequeue(out _)) { }
            while (_slRecsMessages.TryDequeue(out _)) { }
            foreach (var id in _waiting.Keys)
            {
                Complete(id, new DesktopResult { DesktopDisplayResult = displayResult });
            }
        }

        private Task<DesktopResult> Wait(Guid messageId, CancellationToken cancelToken)
        {
            var tcs = new TaskCompletionSource<DesktopResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            _waiting[messageId] = tcs;
            if (cancelToken.CanBeCanceled)
            {
                var registration = cancelToken.Register(() => Complete(messageId, new DesktopResult { DesktopDisplayResult = DesktopDisplayResult.Canceled }));
                tcs.Task.ContinueWith(t => registration.Dispose());
            }
            return tcs.Task;
        }

        private void Complete(Guid messageId, DesktopResult result)
        {
            if (_waiting.TryRemove(messageId, out var tcs))
            {
                tcs.TrySetResult(result);
            }
            else
            {
                LogUtil.Logger.Warn($"MessageManager: no pop-up waits for message {messageId}");
            }
        }
    }
}
