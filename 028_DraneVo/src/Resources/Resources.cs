namespace DraneVo.Resources
{
    /// <summary>
    /// The widget host's window and dialog texts (English).
    /// </summary>
    public static class Resources
    {
        public static string AMO_title => "Battery widget (press the hot key to show or hide)";

        public static string Normal_title => "Battery widget";

        public static string Quit => "Quit";

        public static string WebView2ExceptionDialog_Title => "Battery widget";

        public static string WebView2ExceptionDialog_CommonContent => "The widget stopped unexpectedly. Do you want to restart it?";

        public static string WebView2ExceptionDialog_RestartWidgetBtnTxt => "Restart";

        public static string WebView2ExceptionDialog_CancelWidgetBtnTxt => "Cancel";
    }
}
