/*
 * Turns an exception into an error Response, logging its message and carrying that message as
 * compact JSON in the error description.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using NormeVik.Core.Utils;

namespace NormeVik.Utils
{
    public static class ResponseUtilities
    {
        public static Response ExceptionMessageFactory(Exception ex, int errorCode = -1)
        {
            // For a message "boom", ErrorDesc becomes {"Message":"boom"}, and ErrorCode defaults
            // to -1.
            JObject exMessage = new JObject { { "Message", ex.Message } };
            LogUtil.Logger.Error(ex.Message);
            LoggerUtils.LogStackTraceIfDebug(ex);
            return new Response()
            {
                ErrorCode = errorCode,
                ErrorDesc = exMessage.ToString(Formatting.None)
            };
        }
    }
}
