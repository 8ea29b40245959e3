using System.IO;
using System.Reflection;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Where the widget host program lies: in the folder of this library, which the host and the
    /// widget add-in share.
    /// </summary>
    public static class PathUtil
    {
        /// <summary>
        /// Process name of the widget host, without the ".exe" extension.
        /// </summary>
        public static string GetHostName()
        {
            return "DraneVo";
        }

        public static string GetWidgetHostDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetWidgetHostExePath()
        {
            return Path.Combine(GetWidgetHostDir(), GetHostName() + ".exe");
        }
    }
}
