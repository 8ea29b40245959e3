/*
 * Reader helpers that turn SQL NULL into a C# null instead of letting the typed getters throw.
 * Dates are parsed from their stored text with TimeTools.
 */
using Evritra.Uds.ClientEvents.Utilities;
using System;
using System.Data.Common;
using System.Data.SQLite;


namespace Evritra.Uds.ClientEvents.Services.Repositories
{
    public static class ExtensionMethods
    {
        public static string SafeGetString(this SQLiteDataReader reader, int colIndex)
        {
            if(!reader.IsDBNull(colIndex))
                return reader.GetString(colIndex);
            return null;
        }

        /// <summary>
        /// A non-null value that TimeTools cannot parse is handled by FromString, not here; only
        /// NULL maps to null.
        /// </summary>
        public static DateTime? SafeGetDateTime(this SQLiteDataReader reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return TimeTools.FromString(reader.GetString(colIndex));
            return null;
        }
    }
}
