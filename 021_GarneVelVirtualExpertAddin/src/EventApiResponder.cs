/*
 * Exposes host event-hub operations as handlers with the payload-and-callback signature: firing a
 * custom event, reading the next scheduled run time, listing subscriptions, and adding or removing
 * a subscription. Where a method needs one, it parses its JSON payload into an Event or
 * EventSubscription. It then calls EventHelper and returns the helper's result either as the
 * Response's error code or as its payload.
 */
using GarneVel.VirtualExpertAddin.Utils;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.Globalization;

namespace GarneVel.VirtualExpertAddin
{
    static internal class EventApiResponder
    {
        public static Response ErrorResponse = new Response() { ErrorCode = 404, ErrorDesc = "Unable to parse the request, makesure it matches the format.", Type = ResponseType.Notification };

        /// <summary>
        /// Fire. The caller must set the EventArgs
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="callback"></param>
        public static Response FireCustomEvent(string payload, Action<Response> callback = null)
        {
            Event customEvent = Event.FromJson(payload);
            // The helper's int status is returned as ErrorCode, and Payload stays unset.
            return new Response() { ErrorCode = EventHelper.FireCustomEvent(customEvent) };
        }

        /// <summary>
        /// Return the next event scheduled to run
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="callback"></param>
        public static Response GetNextRunTime(string payload, Action<Response> callback)
        {
            return new Response
            {
                ErrorCode = 0,
                Payload = EventHelper.GetNextRunTime(payload).ToString(CultureInfo.InvariantCulture),
            };
        }
        /// <summary>
        /// Get all event subscriptions
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static Response GetEventSubscription(string payload, Action<Response> callback)
        {
            return new Response()
            {
                ErrorCode = 0,
                Payload = new FullEventSubscrition
                {
                    EventSubscriptions = EventHelper.GetEventSubscription()
                }.ToIntentedJson()
            };
        }

        public static Response RegisterEvent(string payload, Action<Response> callback)
        {
            Event e = new Event()
            {
                Name = "Evritra.SystemUpdate.UpdateProgressEvent",
                EventArgs = new Evritra.SystemUpdate.UpdateProgressEventArgs()
                {
                    TotalBytesDownloaded = 512 * 1000,
                    TotalBytesToDownload = 5120 * 1024
                }.ToJson()
            };

            EventHelper.FireCustomEvent(e);
            
            // The subscription to add comes only from the JSON payload, and EventHelper's status
            // is returned as ErrorCode.
            EventSubscription subscription = EventSubscription.FromJson(payload);
            return new Response() { ErrorCode = EventHelper.RegisterCustomEvent(subscription) };
        }

        public static Response UnRegisterEvent(string payload, Action<Response> progresscallback)
        {
            // Mirrors RegisterEvent: the same subscription JSON shape identifies the subscription
            // to remove.
            var subscription = EventSubscription.FromJson(payload);
            return new Response() { ErrorCode = EventHelper.UnRegisterCustomEvent(subscription) };
        }
    }
}
