/// <summary>
/// Many callers write LogUtil.Logger with only "using Evritra.VantageService.Utilities;", naming
/// LogUtil as a class, while others import Evritra.VantageService.Utilities.LogUtil as a namespace.
/// C# can't hold a class and a namespace of one name side by side, so the class form stands at the
/// root, where every caller reaches it; it is the same static log.
/// </summary>
public static class LogUtil
{
    public class Logger : Evritra.VantageService.Utilities.LogUtil.Logger
    {
    }
}
