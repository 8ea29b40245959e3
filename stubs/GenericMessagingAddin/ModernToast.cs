// Stand-in for the toast library Evritra.Modern.Notifications (ModernToast over the Windows Runtime
// toast API Windows.UI.Notifications.ToastNotifier), which is not available here. A toast is "shown"
// by keeping its XML in Shown; it stays on screen for DisplayTime and then leaves it unanswered
// (Triggered), or ends Dismissed when the app hides it, or Error when its XML has no <toast> root.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Evritra.Modern.Notifications.Toast.Templates;

namespace Evritra.Modern.Notifications.Toast
{
    public class ModernToast
    {
        /// <summary>How long a toast stays on screen when nobody acts on it.</summary>
        public static TimeSpan DisplayTime { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>Toasts currently on screen (app user model id, toast XML).</summary>
        public static ConcurrentDictionary<ModernToast, string> Shown { get; } = new ConcurrentDictionary<ModernToast, string>();

        private readonly CustomToastXmlTemplate _template;
        private readonly ToastConfiguration _configuration;
        private readonly TaskCompletionSource<ToastResult> _completion = new TaskCompletionSource<ToastResult>();

        public ModernToast(CustomToastXmlTemplate template, ToastConfiguration configuration)
        {
            _template = template;
            _configuration = configuration;
        }

        public string AppUserModelId => _configuration?.AppUserModelId;

        public async Task<ToastResult> ShowAsync(CancellationToken cancellationToken)
        {
            XmlDocument xml = _template?.GetXml();
            if (xml?.DocumentElement == null || xml.DocumentElement.Name != "toast" || _configuration == null
                || _configuration.ExpirationTime <= DateTimeOffset.Now)
            {
                return new ToastResult(ToastResult.ToastCompleteReason.Error, null);
            }

            Shown[this] = xml.OuterXml;
            try
            {
                var delay = Task.Delay(DisplayTime, cancellationToken);
                var finished = await Task.WhenAny(_completion.Task, delay).ConfigureAwait(false);
                if (finished == _completion.Task)
                {
                    return _completion.Task.Result;
                }
                return new ToastResult(cancellationToken.IsCancellationRequested ? ToastResult.ToastCompleteReason.Dismissed : ToastResult.ToastCompleteReason.Triggered,
                    xml.DocumentElement.GetAttribute("launch"));
            }
            catch (TaskCanceledException)
            {
                return new ToastResult(ToastResult.ToastCompleteReason.Dismissed, null);
            }
            finally
            {
                Shown.TryRemove(this, out _);
            }
        }

        /// <summary>Takes the toast off the screen; a pending ShowAsync ends Dismissed.</summary>
        public void Hide()
        {
            _completion.TrySetResult(new ToastResult(ToastResult.ToastCompleteReason.Dismissed, null));
        }

        /// <summary>Acts as the user clicking the toast with the given activation arguments.</summary>
        public void Activate(string arguments)
        {
            _completion.TrySetResult(new ToastResult(ToastResult.ToastCompleteReason.Clicked, arguments));
        }

        public class ToastConfiguration
        {
            public ToastConfiguration(string appUserModelId, DateTimeOffset expirationTime)
            {
                AppUserModelId = appUserModelId;
                ExpirationTime = expirationTime;
            }

            public string AppUserModelId { get; }
            public DateTimeOffset ExpirationTime { get; }
        }

        public class ToastResult
        {
            /// <summary>
            /// How a toast ended. The callers were written against three vocabularies of one
            /// outcome set, so each outcome carries all of its names.
            /// </summary>
            public enum ToastCompleteReason
            {
                Clicked = 0, Activated = Clicked,
                Dismissed = 1, ManuallyDismissed = Dismissed,
                Triggered = 2, TimedOut = Triggered, Expired = Triggered,
                Error = 3, Failed = Error
            }

            public ToastResult(ToastCompleteReason completionReason, string resultArguments)
            {
                CompletionReason = completionReason;
                ResultArguments = resultArguments;
            }

            public ToastCompleteReason CompletionReason { get; }
            public string ResultArguments { get; }
        }
    }
}
