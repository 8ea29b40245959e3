/*
 * Declares two contracts. One shows notifications by network rating plus promote and turned-off
 * alerts. The other takes session and network events, returns filtered network history and ends
 * its thread through CloseThread.
 */
using RenveVel.Model;
using RenveVel.Model.NetworkHistory;
using RenveVel.PayloadTypes;
using RenveVel.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace RenveVel.Services
{
    internal interface INotificationAgent
    {
        void PopupGreenNetworkConnected(string networkName);

        void PopupYellowNetworkConnected(string networkName);

        void PopupRedNetworkConnected(string networkName);

        void PopupPromoteToEnable2Notification(string networkName);

        void PopupTurnedOffAlertNotification();
    }

    public interface INotificationAndUserDataManager
    {
        /// <summary>
        /// Being a Func&lt;bool&gt; event, raising it with several handlers yields only the last
        /// handler's value, and raising it with none attached throws unless checked for null.
        /// </summary>
        event Func<bool> NeedToPopupPromote2Toast;

        void SessionStateChanged(SessionState newState);

        void GreenNetworkConnected(string ssid);

        void YellowNetworkConnected(string ssid);

        void RedNetworkConnected(string ssid);

        void NetworkConnected(string ssid, Assessment? assess, Guid interfaceId);

        void NetworkDisconnected(string ssid);

        void NetworkAssessmentUpdated(string ssid, Assessment? assessment, List<Explanation> explanations);

        List<Network> GetNetworkHistory(NetworkHistoryFilter filter);

        void CloseThread();
    }
}
