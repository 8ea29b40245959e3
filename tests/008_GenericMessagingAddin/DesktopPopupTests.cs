using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Visualization.Popup;
using Xunit;

namespace Tests.GenericMessagingAddin
{
    [Collection("GenericMessagingAddin")]
    public class DesktopPopupTests
    {
        // The popups run inside the add-in: it is loaded first, as the host loads it, which registers its services.
        private readonly GenericMessagingAddinTests _host = new GenericMessagingAddinTests();

        private static Message SLRecs(string template) => new Message
        {
            Id = Guid.NewGuid(), Title = "Vantage.SLRecs", Association = "E046963F.EvritraCompanion", TemplateName = template,
            TemplateData = "{\"TitleBar\":\"t\",\"PageOne\":{\"Header\":\"h\",\"OptionList\":[{\"Content\":\"Continue\",\"SiftEventPlugin\":\"p\",\"SiftEventParam\":\"choice=continue\"}]}}"
        };

        [Fact]
        public async Task Logon_ShowsTheSLRecsMessageOfTheResourcesInItsPopup()
        {
            // The host's cloud settings of the add-in: the OOBE quiet period that the evaluation reads.
            var cloudSettings = AddinEnvironment.CloudSettings ?? new Dictionary<string, string>();
            cloudSettings["OOBEQuietPeriodMessageSettings"] = "{\"MessageIdsAllowed\":{},\"MaxOOBEQuietPeriodDays\":30,\"MaxAllowedNumber\":5}";
            typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null, cloudSettings);
            OOBEQuietPeriodAgent.GetInstance();

            _host._addin.OnSessionChange(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.SessionLogon });

            var shown = Evritra.Messaging.Desktop.Ui.View.Windows.SLRecsWindow1.Shown.Task;
            Assert.Same(shown, await Task.WhenAny(shown, Task.Delay(20000)));
            Assert.Equal("Vantage.SLRecs.OnePage", shown.Result.FriendlyName);
        }

        [Fact]
        public async Task SLRecsPopup_WithoutDesktopUi_EndsInvalidInsteadOfWaiting()
        {
            var result = SLRecsPopupAgent.GetInstance().DisplayMessageAsync(SLRecs("SLRecsVariation1"), CancellationToken.None);
            Assert.Same(result, await Task.WhenAny(result, Task.Delay(10000)));
            Assert.Equal(DisplayResult.Invalid, await result);
        }

        [Fact]
        public async Task DesktopPopup_CancelledOrBlankTemplate_IsNotShown()
        {
            var message = SLRecs("SLRecsVariation2");
            Assert.Equal(DisplayResult.Canceled, await SLRecsPopupAgent.GetInstance().DisplayMessageAsync(message, new CancellationToken(true)));
            message.TemplateData = " ";
            Assert.Equal(DisplayResult.Invalid, await DesktopPopupAgent.GetInstance().DisplayMessageAsync(message, CancellationToken.None));
        }
    }
}

namespace Evritra.Messaging.Desktop.Ui.View.Windows
{
    /// <summary>
    /// Answers as 060's one-page SLRecs window does when the user closes it: it takes the next SLRecs
    /// message and reports it dismissed.
    /// </summary>
    public class SLRecsWindow1
    {
        public static readonly TaskCompletionSource<SLRecsMessage> Shown = new TaskCompletionSource<SLRecsMessage>();

        public bool? ShowDialog()
        {
            var message = MessageManager.GetInstance().GetSLRecsNextMessage();
            MessageManager.GetInstance().SLRecsSetResult(message.Id, new DesktopResult { DesktopDisplayResult = DesktopDisplayResult.UIDismissedByUser });
            Shown.TrySetResult(message);
            return false;
        }
    }
}
