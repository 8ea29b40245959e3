/*
 * Dispatches support schedule commands by name to SupportSchedule and returns the string result as
 * the payload of a Run response.
 */
using System;

using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MultimediaAddin.ContractHandlers.Support
{
    class SupportScheduleResponder
    {
        /// <summary>
        /// The response starts as a success with an empty payload. A command that matches no case
        /// below returns exactly that, with no error code. ErrorCode is never changed in any
        /// branch, so it stays 0.
        /// </summary>
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Run,
            };

            switch (request.Command)
            {
                case "Set-HealthReportSchedule":
                    // Set does not return its own result. After storing the request payload, it
                    // reads the schedule back, so the caller gets the same stored state that
                    // Get-HealthReportSchedule would return.
                    SupportSchedule.Instance().SetHealthReportResponse(request.Payload);
                    response.Payload = SupportSchedule.Instance().GetHealthReportResponse();
                    break;
                case "Get-HealthReportSchedule":
                    response.Payload = SupportSchedule.Instance().GetHealthReportResponse();
                    break;
                case "Delete-HealthReportSchedule":
                    response.Payload = SupportSchedule.Instance().DeleteHealthReportResponse();
                    break;

                // Each Get-*ScheduleInfo command, and Get-BatteryInfo, passes straight through to
                // one SupportSchedule getter and uses nothing from the request payload.
                case "Get-WarrantyInfoScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetWarrantyInfoScheduleInfo();
                    break;

                case "Get-BatteryWarrantyScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetBatteryWarrantyScheduleInfo();
                    break;

                case "Get-SmartAllOrdersScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetSmartAllOrdersScheduleInfo();
                    break;

                case "Get-HardwareScanInfoScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetHardwareScanInfoScheduleInfo();
                    break;

                case "Get-SUUpdateScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetSUUpdateScheduleInfo();
                    break;

                case "Get-SecurityInformationScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetSecurityInformationScheduleInfo();
                    break;

                case "Get-WiFiSecurityScheduleInfo":
                    response.Payload = SupportSchedule.Instance().GetWiFiSecurityScheduleInfo();
                    break;
                case "Get-BatteryInfo":
                    response.Payload = SupportSchedule.Instance().GetBatteryInfo();
                    break;
            }

            return response;
        }
    }
}
