/*
 * Turns a Message's text priority into a sortable number. A smaller number ranks higher, and every
 * unusable value becomes int.MaxValue so it sorts last.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    public static class ExtensionMessage
    {
        /// <summary>
        /// Examples: "p5" or "P5" gives 5. "p-1" gives -1, because int.TryParse accepts a sign.
        /// "x5", "p" and "pA" give int.MaxValue.
        /// </summary>
        public static void ParseProority(this Message msg)
        {
            if (string.IsNullOrEmpty(msg.Priority))
            {
                msg.PriorityNumber = int.MaxValue;//use this to lowest message priority
                return;
            }
            try
            {
                char combine = msg.Priority[0];
                if (combine != 'P' && combine != 'p')
                {
                    msg.PriorityNumber = int.MaxValue;//use this to lowest message priority
                    return;
                }
                // A single "P" leaves an empty string here, which TryParse rejects.
                string priorityStr = msg.Priority.Substring(1);
                if (!int.TryParse(priorityStr, out var priority))
                {
                    msg.PriorityNumber = int.MaxValue;//use this to lowest message priority
                    return;
                }
                msg.PriorityNumber = priority;
            }
            catch (Exception e)
            {
                msg.PriorityNumber = int.MaxValue;
                Logger.Info("Parse Proority error. msg id: " + msg.Id.ToString() + ", priority: " + msg.Priority + ", error: " + e.Message);
            }
        }
    }
}
