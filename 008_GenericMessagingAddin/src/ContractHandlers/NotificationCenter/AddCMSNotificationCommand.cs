/*
 * Handles the Add-CMSNotification command synchronously: passes the raw payload and progress
 * callback to the RequestResponder singleton, with no cancellation, and blocks until its result is
 * ready.
 */
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Threading;

namespace GenericMessagingAddin.ContractHandlers.NotificationCenter
{
    public class AddCMSNotificationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return RequestResponder.GetInstance().AddCMSNotificationAsync(payload, progressCallback, CancellationToken.None).Result;
        }
    }
}
