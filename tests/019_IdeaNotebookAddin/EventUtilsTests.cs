using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using IdeaNotebookAddin;
using Xunit;

namespace Tests.IdeaNotebookAddin
{
    public class EventUtilsTests
    {
        private static List<Event> Fired(Action fire)
        {
            var fired = new List<Event>();
            Action<Event> handler = e => { if (e.Name != null && e.Name.StartsWith("IdeaNotebookAddin.")) fired.Add(e); };
            EventHelper.CustomEventFired += handler;
            try { fire(); } finally { EventHelper.CustomEventFired -= handler; }
            return fired;
        }

        [Fact]
        public void ChargeModeChangeFiresNamedEventWithPayload()
        {
            var fired = Fired(() => EventUtils.FireCustomEvent(EventUtils.CustomEventType.ChargeModeChangeEvent, "{\"Mode\":1}"));

            var e = Assert.Single(fired);
            Assert.Equal("IdeaNotebookAddin.ChargeModeChangeEvent", e.Name);
            Assert.Equal("{\"Mode\":1}", e.EventArgs);
        }

        [Fact]
        public void UnknownEventTypeFiresNothing()
        {
            Assert.Empty(Fired(() => EventUtils.FireCustomEvent((EventUtils.CustomEventType)99, "x")));
        }
    }
}
