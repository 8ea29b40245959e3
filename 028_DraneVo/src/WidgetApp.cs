/*
 * Process-wide static holder for the WebView2 control, the main window, and the shutdown flag that
 * Program sets on ApplicationExit.
 */
using System.Windows.Forms;
using DraneVo.UserControls;

namespace DraneVo
{
    public class WidgetApp
    {
        public static WidgetWebView2 WebView2 { get; set; }
        public static bool IsShuttingDown { get; set; }

        public static Form MainWnd { get; set; }
    }
}
