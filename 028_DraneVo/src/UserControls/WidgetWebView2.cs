namespace DraneVo.UserControls
{
    /// <summary>
    /// The web view that shows the widget's page.
    /// </summary>
    public class WidgetWebView2 : Microsoft.Web.WebView2.WinForms.WebView2
    {
    }
}
