namespace AppSelWindow.Model
{
    class Constants
    {
        /// <summary>
        /// General constants that either don't fit into a category, or are used  by multiple categories.
        /// </summary>
        public class Common
        {
            public static readonly string UAPAppManifestFileName = "AppxManifest.xml";
            public static readonly string UAPWindowsStoreAppAppIdName = "Microsoft.WindowsStore";

            public static readonly string WindowsResourceDllName = "user32.dll";

            /// <summary>
            /// String resource IDs looked up in the system resource DLL named above, for the OK and
            /// Cancel labels.
            /// </summary>
            public const int StringIDOK = 800;
            public const int StringIDCancel = 801;
        }

        /// <summary>
        /// UWP Win10 XML Schema.
        /// Win10's schema is a superset of Win8 schema.
        /// </summary>
        public class UWP_Win10ManifestSchema
        {
            /// <summary>
            /// Default namespace of Win10 manifests, used to find VisualElements and its
            /// attributes.
            /// </summary>
            public static readonly string UAPDefaultXMLNamespace = "http://schemas.microsoft.com/appx/manifest/uap/windows10";

            public static readonly string UAPVisualElementsNode = "VisualElements";
            public static readonly string UAPAppId = "Id";
            public static readonly string UAPDisplayNameKey = "DisplayName";
            public static readonly string UAPAppListEntryKey = "AppListEntry";
            /// <summary>
            /// An AppListEntry with this value marks an app entry that is hidden from the app list.
            /// </summary>
            public static readonly string UAPAppListEntryNoneValue = "none";

            public static readonly string UAPSquare150x150LogoKey = "Square150x150Logo";

            public static readonly string UAPBackgroundColorKey = "BackgroundColor";
            /// <summary>
            /// A "transparent" background color is treated apart from the fallback tile color
            /// below.
            /// </summary>
            public static readonly string UAPDefaultTileBgColorTransparent = "transparent";
            public static readonly string UAPDefaultTileBgColor = "#00aff0";
        }

        /// <summary>
        /// UWP Win8.1 XML Schema.
        /// Win8.1 and Win10 schema is a superset of Win8 schema.
        /// </summary>
        public class UWP_Win8_1ManifestSchema
        {
            /// <summary>
            /// Manifests that use the Win8.1 or Win8 namespace need their own namespace for the
            /// same lookups, because the element names are shared.
            /// </summary>
            public static readonly string Win8_1_DefaultXMLNamesspace = "http://schemas.microsoft.com/appx/2013/manifest";
        }

        public class UWP_Win8ManifestSchema
        {
            public static readonly string Win8_DefaultXMLNamespace = "http://schemas.microsoft.com/appx/2010/manifest";
            /// <summary>
            /// Logo is the Win8 manifest key for the package image, as opposed to
            /// Square150x150Logo.
            /// </summary>
            public static readonly string UAPLogoKey = "Logo";
        }
    }
}
