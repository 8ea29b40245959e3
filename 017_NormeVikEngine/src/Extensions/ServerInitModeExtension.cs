/*
 * Converts between ServerInitMode and ServerInitModeType in both directions using two static
 * lookup tables. Any value missing from a table raises ArgumentException rather than a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.LdeApi.Core.Enums;
using NormeVik.Core.DataTypes;

namespace NormeVik.Engine.Extensions
{
    public static class ServerInitModeExtension
    {
        private static readonly Dictionary<ServerInitMode, ServerInitModeType> _initModeToType = new Dictionary<ServerInitMode, ServerInitModeType>()
        {
            {ServerInitMode.InitTypeElevatedTrusted, ServerInitModeType.InitTypeElevatedTrusted},
            {ServerInitMode.InitTypeIsASP, ServerInitModeType.InitTypeIsASP},
            {ServerInitMode.InitTypeStandard, ServerInitModeType.InitTypeStandard},
        };

        /// <summary>
        /// The reverse table is built from the forward one, so adding a pair to _initModeToType
        /// covers both directions. If two modes ever mapped to the same type, ToDictionary would
        /// throw while the class initializes.
        /// </summary>
        private static readonly Dictionary<ServerInitModeType, ServerInitMode> _typeToInitMode = _initModeToType.ToDictionary(entry => entry.Value, entry => entry.Key);

        public static ServerInitModeType ToServerInitModeType(this ServerInitMode mode)
        {
            // Both lookups check the key first, so an unmapped enum value gets an
            // ArgumentException naming the value instead of KeyNotFoundException.
            if (!_initModeToType.ContainsKey(mode))
            {
                throw new ArgumentException($"{nameof(mode)} not recognized: {mode}");
            }

            return _initModeToType[mode];
        }

        public static ServerInitMode ToServerInitMode(this ServerInitModeType mode)
        {
            if (!_typeToInitMode.ContainsKey(mode))
            {
                throw new ArgumentException($"{nameof(mode)} not recognized: {mode}");
            }

            return _typeToInitMode[mode];
        }
    }
}
