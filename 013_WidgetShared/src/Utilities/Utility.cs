using System;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Small checks the widget host makes before it uses a value.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }
    }
}
