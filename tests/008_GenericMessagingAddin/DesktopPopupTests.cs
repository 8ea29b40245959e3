using System;
using System.Threading;
using System.Threading.Tasks;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Visualization.Popup;
using Xunit;

namespace Tests.GenericMessagingAddin
{
    [Collection("GenericMessagingAddin")]
    public class DesktopPopupTests
    {
        // The popups run inside the add-in: it is loaded first, as the host loads it, which registers its services.
        public DesktopPopupTests() => new GenericMessagingAddinTests();

        private static Message SLRecs(string template) => new Message
        {
            Id = Guid.NewGuid(), Title = "Vantage.SLRecs", Association = "E046963F.EvritraCompanion", TemplateName = template,
            TemplateData = "{\"TitleBar\":\"t\",\"PageOne\":{\"Header\":\"h\",\"OptionList\":[{\"Content\":\"Continue\",\"SiftEventPlugin\":\"p\",\"SiftEventParam\":\"choice=continue\"}]}}"
        };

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
