/*
 * Mutable settings for an update confirmation prompt: the offered updates keyed by string, which
 * choices and behaviours to allow, and a callback that cancels a scheduled update.
 */
using Rendavan.Beans;

using System;
using System.Collections.Generic;

namespace GarneVel.SystemUpdateAddin.Config
{
    public class ConfirmOptions
    {
        public Dictionary<string, Update> AvailableUpdateList { get; set; }

        public bool SupportDefer { get; set; }

        public string AppName { get; set; }

        public bool DetectDND { get; set; }

        public bool SupportLater { get; set; }

        public bool AutoClose { get; set; }

        public Boolean ShowRebootDelayed { get; set; }

        public Action CancelScheduleUpdateHandler { get; set; }
    }
}
