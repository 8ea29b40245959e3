/*
 * Chooses the schedule-scan protocol URI for the current client. The client id from add-in
 * settings is parsed case-insensitively into a SegmentType and looked up in a fixed table. Ids
 * that do not parse fall back to SegmentType.Any.
 */
using Evritra.VantageService.Utilities.LogUtil;
using NormeVik.Core.Enums;
using NormeVik.Core.Services;
using NormeVik.Engine.Interfaces;
using System;
using System.Collections.Generic;

namespace NormeVik.Engine.Services
{
    public class ProtocolService : IProtocolService
    {
        private readonly IAddinSettingsManager _addinSettingsManager;

        /// <summary>
        /// This is the shared protocol name; each segment's entry in the table below prefixes it
        /// with a scheme.
        /// </summary>
        private static readonly string _scheduleScanProtocol = "hardware-scan-quick-schedule-scan";

        /// <summary>
        /// Every SegmentType that TryParse can yield needs an entry here, because the indexer below
        /// throws KeyNotFoundException for a missing one. SegmentB uses the "byo:" scheme and the
        /// rest use "evritra-vantage3:".
        /// </summary>
        private static readonly Dictionary<SegmentType, string> _scheduleScanProtocolBySegment = new Dictionary<SegmentType, string>
        {
            { SegmentType.Any, $"evritra-vantage3:{_scheduleScanProtocol}" },
            { SegmentType.SegmentB, $"byo:{_scheduleScanProtocol}" },
            { SegmentType.SegmentC, $"evritra-vantage3:{_scheduleScanProtocol}" },
            { SegmentType.SegmentD, $"evritra-vantage3:{_scheduleScanProtocol}" },
        };

        public ProtocolService(IAddinSettingsManager addinSettingsManager)
        {
            _addinSettingsManager = addinSettingsManager;
        }

        /// <summary>
        /// Example: the client id "segmentb" parses to SegmentB and returns
        /// "byo:hardware-scan-quick-schedule-scan". An id such as "xyz" fails to parse, falls back
        /// to Any, and returns "evritra-vantage3:hardware-scan-quick-schedule-scan".
        /// </summary>
        public string ScheduleScanProtocol()
        {
            Logger.Info($"[{nameof(ScheduleScanProtocol)}] Begin");

            var clientId = _addinSettingsManager.GetClientId();
            Logger.Trace($"[{nameof(ScheduleScanProtocol)}] clientId = {clientId}");

            if (!Enum.TryParse(clientId, true, out SegmentType segment))
            {
                Logger.Info($"[{nameof(ScheduleScanProtocol)}] ClientId '{clientId}' is not a valid SegmentType! Using SegmentType.Any instead.");
                segment = SegmentType.Any;
            }

            var protocol = _scheduleScanProtocolBySegment[segment];

            Logger.Info($"[{nameof(ScheduleScanProtocol)}] Returning protocol '{protocol}'");
            Logger.Info($"[{nameof(ScheduleScanProtocol)}] End");

            return protocol;
        }
    } 
}
