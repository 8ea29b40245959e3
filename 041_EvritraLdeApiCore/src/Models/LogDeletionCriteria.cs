/*
 * Pairs a FinishTime value with a LogPath string; neither property has a default.
 */
using System;

namespace Evritra.LdeApi.Core.Models
{
    public class LogDeletionCriteria
    {
        public DateTime FinishTime { get; set; }

        public string LogPath { get; set; }
    }
}
