using System;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Common.Model.AddinManifest.Ludp
{
    /// <summary>
    /// One entry of the "geoMap" cloud setting, written "geo=uri" (for example
    /// "*=https://host/path", where "*" serves any geography without an entry of its own).
    /// </summary>
    public class GeoMap : Serialization<GeoMap>
    {
        public GeoMap()
        {
        }

        /// <summary>
        /// Splits at the first '=', so the uri may hold '=' itself; an entry without one keeps
        /// Geo and Uri null.
        /// </summary>
        public GeoMap(string pair)
        {
            var index = pair?.IndexOf('=') ?? -1;
            if (index < 0)
            {
                return;
            }

            Geo = pair.Substring(0, index).Trim();
            Uri = pair.Substring(index + 1).Trim();
        }

        public string Geo { get; set; }

        public string Uri { get; set; }

        /// <summary>
        /// Valid when a geography is named and the uri is an absolute http or https address.
        /// </summary>
        public bool Valid()
        {
            return !string.IsNullOrEmpty(Geo) &&
                   System.Uri.TryCreate(Uri, UriKind.Absolute, out var uri) &&
                   (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps);
        }
    }
}
