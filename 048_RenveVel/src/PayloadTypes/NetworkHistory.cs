/*
 * Mutable record of one network in connection history: name, connection time as a DateTime, a
 * level tuple and a list of reason tuples.
 */
using System;
using System.Collections.Generic;

namespace RenveVel.PayloadTypes
{
    public class NetworkHistory
    {
        public NetworkHistory()
        {
            WiFiName = string.Empty;
            ConnectedTime = default(DateTime);
            // Unlike NetworkAssessment's Green default, the level starts null here, so an entry
            // built with this constructor has no level until one is set.
            AssessmentLevel = null;
            AssessmentReasons = new List<Tuple<Explanation, string>>();
        }

        public NetworkHistory(string wifiName, DateTime connectedTime, Tuple<AssessmentLevel, string> level, List<Tuple<Explanation, string>> reasons)
        {
            WiFiName = wifiName;
            ConnectedTime = connectedTime;
            AssessmentLevel = level;
            AssessmentReasons = reasons;
        }

        public string WiFiName { get; set; }
        public DateTime ConnectedTime { get; set; }
        public Tuple<AssessmentLevel, string> AssessmentLevel { get; set; }
        public List<Tuple<Explanation, string>> AssessmentReasons { get; set; } 
    }
}
