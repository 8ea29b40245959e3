using Evritra.LdeApi.Core.Enums;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;
using NormeVik.Core.Factories;
using System;
using System.Collections.Generic;
using NormeVik.Core.Services;
using NormeVik.Engine.Extensions;
using ModelServerInitMode = Evritra.LdeApi.Core.Enums.ServerInitMode;

namespace NormeVik.Services
{
    public sealed class ServerInitModeService
    {
        private static readonly Lazy<ServerInitModeService> _instance = 
            new Lazy<ServerInitModeService>(() => new ServerInitModeService());

        /// <summary>
        /// Used for the current mode when a request's ClientId parses to a segment. A segment
        /// parsed but missing here falls back to Support.
        /// </summary>
        private static readonly Dictionary<SegmentType, ModelServerInitMode> _serverInitModeBySegment = 
            new Dictionary<SegmentType, ModelServerInitMode>
        {
            { SegmentType.CONSUMER, ModelServerInitMode.Support },
            { SegmentType.COMMERCIAL, ModelServerInitMode.None },
            { SegmentType.GAMING, ModelServerInitMode.Support },
            { SegmentType.SMB, ModelServerInitMode.None }
        };

        /// <summary>
        /// Used for the next mode when the payload gives none. Commercial and SMB move from None to
        /// Local; the other segments stay on Support.
        /// </summary>
        private static readonly Dictionary<SegmentType, ModelServerInitMode> _nextServerInitModeBySegment = 
            new Dictionary<SegmentType, ModelServerInitMode>
        {
            { SegmentType.CONSUMER, ModelServerInitMode.Support },
            { SegmentType.COMMERCIAL, ModelServerInitMode.Local },
            { SegmentType.GAMING, ModelServerInitMode.Support },
            { SegmentType.SMB, ModelServerInitMode.Local }
        };
        private bool _isServerModeSet;

        private ServerInitModeService() { }

        public static ServerInitModeService GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Initialize the lde server to a specific <see cref="ServerInitMode"/>. 
        ///
        /// It is called on every request, but the mode is set only once until it is cleared.
        /// </summary>
        /// <param name="clientId"><see cref="string"/> with current segment.</param>
        public void InitServerMode(string clientId)
        {
            LoggerFactory.Info<ServerInitModeService>("Start", nameof(InitServerMode));
            LoggerFactory.Trace<ServerInitModeService>($"{nameof(_isServerModeSet)}:{_isServerModeSet}", nameof(InitServerMode));

            if (_isServerModeSet)
            {
                LoggerFactory.Info<ServerInitModeService>("End", nameof(InitServerMode));
                return; // There is no need to set every time a scan is executed. It follows the pattern for lde
            }

            // Support is the default when ClientId is null, empty or not a segment name. The parse
            // ignores case, so "gaming" maps to GAMING.
            var serverInitMode = ModelServerInitMode.Support;
            if (Enum.TryParse(clientId, true, out SegmentType segment) && _serverInitModeBySegment.ContainsKey(segment))
            {
                LoggerFactory.Trace<ServerInitModeService>($"Segement found: {segment}", nameof(InitServerMode));
                serverInitMode = _serverInitModeBySegment[segment];
            }
            // This sets a static field that is shared by all callers; the flag keeps later
            // requests from overwriting it until ClearInitServerMode runs.
            LdeApi.LdeApiManager.LdeApiManager.ServerInitMode = serverInitMode;
            _isServerModeSet = true;
            LoggerFactory.Trace<ServerInitModeService>($"{nameof(serverInitMode)}: {serverInitMode}", nameof(InitServerMode));
            LoggerFactory.Info<ServerInitModeService>("End", nameof(InitServerMode));
        }

        /// <summary>
        /// Clear the initialized scan server mode state, allowing it to be initialized again in the next scan.
        /// </summary>
        public void ClearInitServerMode()
        {
            LoggerFactory.Info<ServerInitModeService>("Start", nameof(ClearInitServerMode));
            _isServerModeSet = false;
            LoggerFactory.Info<ServerInitModeService>("End", nameof(ClearInitServerMode));
        }
        /// <summary>
        /// Reset ServerInitMode to none to avoid to use that after configure addin method call.
        /// </summary>
        public void ResetServerInitMode()
        {
            LoggerFactory.Info<ServerInitModeService>("Start", nameof(ResetServerInitMode));
            // This does not clear the set flag, so InitServerMode will not set the mode again
            // until ClearInitServerMode runs.
            LdeApi.LdeApiManager.LdeApiManager.ServerInitMode = ModelServerInitMode.None;
            LoggerFactory.Info<ServerInitModeService>("End", nameof(ResetServerInitMode));
        }

        /// <summary>
        /// Determines the next ServerInitMode based on the provided nextServerInitMode and segmentString.
        /// </summary>
        /// <param name="nextServerInitMode">The next server init mode provided from configure addin - see<see cref="ServerInitModeType"/>.</param>
        /// <param name="segmentString">The string representation of the segment.</param>
        /// <returns>The next ServerInitMode.</returns>
        public ModelServerInitMode NextServerInitMode(ServerInitModeType? nextServerInitMode, string segmentString)
        {
            LoggerFactory.Info<ServerInitModeService>("Start", nameof(NextServerInitMode));
            LoggerFactory.Trace<ServerInitModeService>($"{nameof(nextServerInitMode)}:{nextServerInitMode}; {nameof(segmentString)}:{segmentString}", nameof(NextServerInitMode));

            // A mode given in the payload takes precedence over the segment mapping.
            if (nextServerInitMode.HasValue)
            {
                LoggerFactory.Debug<ServerInitModeService>($"Using next server init mode from payload: {nextServerInitMode.Value}!", nameof(NextServerInitMode));
                LoggerFactory.Info<ServerInitModeService>("End", nameof(NextServerInitMode));
                return nextServerInitMode.Value.ToServerInitMode();
            }
            if (Enum.TryParse(segmentString, true, out SegmentType segment) && _nextServerInitModeBySegment.ContainsKey(segment))
            {
                var nextServerInitModeForSegment = _nextServerInitModeBySegment[segment];
                LoggerFactory.Debug<ServerInitModeService>($"Using next server init mode from segment: {nextServerInitModeForSegment}", nameof(NextServerInitMode));
                LoggerFactory.Info<ServerInitModeService>("End", nameof(NextServerInitMode));
                return nextServerInitModeForSegment;
            }

            // Reached when no mode was given and the segment string did not parse to a mapped segment.
            LoggerFactory.Debug<ServerInitModeService>($"Using default next server init mode: {ModelServerInitMode.Support}", nameof(NextServerInitMode));
            LoggerFactory.Info<ServerInitModeService>("End", nameof(NextServerInitMode));
            return ModelServerInitMode.Support;
        }
    }
}
