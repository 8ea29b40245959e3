/*
 * Reports whether any of four Office applications has a registered COM ProgID. The checks run in
 * order Word, Excel, Outlook, PowerPoint and stop at the first hit. A lookup that throws is logged
 * and counted as not installed.
 */
using System;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Utilities
{
    public class OfficeCheckHelper
    {
        public static bool IfOfficeInstalled()
        {
            return  SafeCheckOfficeComponent("Word.Application") ||
                    SafeCheckOfficeComponent("Excel.Application") ||
                    SafeCheckOfficeComponent("Outlook.Application") ||
                    SafeCheckOfficeComponent("PowerPoint.Application");
        }

        private static bool SafeCheckOfficeComponent(string progId)
        {
            try 
            {
                return Type.GetTypeFromProgID(progId) != null;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"check {progId} error: {ex.Message}");
                return false;
            }
        }
    }
}
