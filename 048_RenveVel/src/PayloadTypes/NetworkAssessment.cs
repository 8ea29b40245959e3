/*
 * Mutable record of one assessed Wi-Fi network: name, connected-time text, connection flag, score,
 * level and reasons. The level and each reason pair an enum value with a display string.
 * WiFiSecurityAssessmentResponse flattens these into Setting lists and rebuilds them.
 */
using System;
using System.Collections.Generic;

namespace RenveVel.PayloadTypes
{
    public class NetworkAssessment
    {
        public NetworkAssessment()
        {
            WiFiName = string.Empty;
            ConnectedTime = string.Empty;
            IsConnected = false;
            // Green with text "green" is the default level, and Score stays 0. A network rebuilt
            // from a list that lacks a valid level keeps these values.
            AssessmentLevel = new Tuple<AssessmentLevel, string>(RenveVel.PayloadTypes.AssessmentLevel.Green, "green");
            AssessmentReasons = new List<Tuple<Explanation, string>>();
        }

        /// <summary>
        /// Stores the given tuple and list as they are; level and reasons must be non-null for
        /// NetworkList's getter, which reads level.Item1 and loops over reasons.
        /// </summary>
        public NetworkAssessment(string wifiName, bool isConnected, Tuple<AssessmentLevel, string> level, List<Tuple<Explanation, string>> reasons, string connectedTime)
        {
            WiFiName = wifiName;
            ConnectedTime = connectedTime;
            IsConnected = isConnected;
            AssessmentLevel = level;
            AssessmentReasons = reasons;
        }

        public string WiFiName { get; set; }
        public string ConnectedTime { get; set; }
        public bool IsConnected { get; set; }
        public int Score { get; set; }
        public Tuple<AssessmentLevel, string> AssessmentLevel { get; set; }
        public List<Tuple<Explanation, string>> AssessmentReasons { get; set; }
    }
}
