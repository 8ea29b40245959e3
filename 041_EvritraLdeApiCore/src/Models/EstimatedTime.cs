/*
 * Stores a duration in milliseconds and splits it into hours, minutes and seconds each time
 * TotalMilliseconds is set.
 */
using System;

namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class EstimatedTime
    {
        private int _milliseconds;

        public int TotalMilliseconds
        {
            get
            {
                return this._milliseconds;
            }

            set
            {
                this._milliseconds = value;
                TimeSpan timespan = TimeSpan.FromMilliseconds(this._milliseconds);
                this.Seconds = timespan.Seconds;
                this.Minutes = timespan.Minutes;
                // Hours comes from TotalHours, not TimeSpan.Hours, so it is not capped at 23:
                // 90,061,000 ms gives Hours 25, Minutes 1 and Seconds 1.
                this.Hours = Convert.ToInt32(Math.Truncate(timespan.TotalHours));
            }
        }

        public int Seconds { get; private set; }

        public int Minutes { get; private set; }

        public int Hours { get; private set; }
    }
}
