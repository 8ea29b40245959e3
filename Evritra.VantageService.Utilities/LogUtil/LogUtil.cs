namespace Evritra.VantageService.Utilities.LogUtil
{
    /// <summary>
    /// The callers' spelling LogUtil.Logger: the same static log as Logger.
    /// </summary>
    public static class LogUtil
    {
        public class Logger : Evritra.VantageService.Utilities.LogUtil.Logger
        {
        }
    }
}
