/*
 * Queues toast notifications through MessagingHelper.QueueMessage under one app ID, turning any
 * exception into a false result and logging the outcome. The ITS and battery warranty toasts are
 * single calls keyed by fixed toast IDs. The night charge toast adds guards kept under a lock: an
 * in-progress flag stops overlapping pops, and the time of the last success blocks a repeat within
 * ten seconds. It also fills the toast's image placeholder from
 * NightChargeToastUtils.GetOfflineImagePath.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Messaging;
using System.IO;
using IdeaNotebookAddin.PayloadTypes;
using GarneVel.Addin;

namespace IdeaNotebookAddin.ToastUtils
{
    public static class ToastHelper
    {
        /// <summary>
        /// Passed as the target app for every toast queued here.
        /// </summary>
        private const string AppIdVantage = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        /// <summary>
        /// ITS auto-transition toast ID: {902E2D42-FDE6-489F-8E3B-9DC4CF1EF760}
        /// Vantage App publisher ID: E046963F.EvritraCompanion_k1h2ywk1493x8
        /// </summary>
        /// <returns></returns>
        public static bool PopItsAutoTransitionToast()
        {
            var ret = false;
            try
            {
                ret = MessagingHelper.QueueMessage("902E2D42-FDE6-489F-8E3B-9DC4CF1EF760", null, ToastHelper.AppIdVantage);
            }
            catch (Exception)
            {
                LogUtil.Logger.Info("PopItsAutoTransitionToast has an exception");
                ret = false;
            }

            LogUtil.Logger.Info("ITS auto-trans toast popped " + (ret ? "success" : "fail"));
            return ret;
        }

        /// <summary>
        /// Battery warranty toast id:
        /// | Idx | UUID                                   |
        /// |  1  | 236E5383-9FCD-5ED0-9998-2E82C691ECB9   |
        /// |  2  | B37A952C-00AA-5EC6-9306-C703121E0811   |
        /// |  3  | C0B219E9-3F9D-50EF-9372-3AB5FA578E71   |
        /// |  4  | 570045CF-FE55-5230-8208-C50DCC4095DC   |
        /// |  5  | 4320C136-FC76-5C9E-845F-0009B0F3B1E5   |
        /// |  6  | 9E620DCC-B49E-5917-9E7E-5C0DE9A03A61   |
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static bool PopBatWarrantyToast(int idx)
        {
            var ret = false;
            try
            {
                string ToastID = string.Empty;
                // Each index from 1 to 6 selects one fixed toast ID from the table above.
                switch (idx)
                {
                    case 1:
                        ToastID = "236E5383-9FCD-5ED0-9998-2E82C691ECB9";
                        break;
                    case 2:
                        ToastID = "B37A952C-00AA-5EC6-9306-C703121E0811";
                        break;
                    case 3:
                        ToastID = "C0B219E9-3F9D-50EF-9372-3AB5FA578E71";
                        break;
                    case 4:
                        ToastID = "570045CF-FE55-5230-8208-C50DCC4095DC";
                        break;
                    case 5:
                        ToastID = "4320C136-FC76-5C9E-845F-0009B0F3B1E5";
                        break;
                    case 6:
                        ToastID = "9E620DCC-B49E-5917-9E7E-5C0DE9A03A61";
                        break;
                }

                ret = MessagingHelper.QueueMessage(ToastID, null, ToastHelper.AppIdVantage);
            }
            catch(Exception)
            {
                LogUtil.Logger.Info("PopBatWarrantyToast has an exception");
                ret = false;
            }

            LogUtil.Logger.Info("Battery warranty toast " + idx.ToString() + " popped " + (ret ? "success" : "fail"));
            return ret;
        }

        /// <summary>
        /// Lock guarding NightChargeToastFlag and _NightChargeToastLastPopTime.
        /// </summary>
        public static object NightChargeToastLkObj = new object();

        /// <summary>
        /// True while a night charge pop is running; PopNightChargeToast sets and clears it only
        /// while holding NightChargeToastLkObj.
        /// </summary>
        public static bool NightChargeToastFlag = false;
        
        public const string NightChargeToastID = "1301F598-07FD-5624-9FD0-18DE1C2B6BE6";

        /// <summary>
        /// UTC time of the last successful queue. MinValue means no pop has succeeded yet, so the
        /// first call passes the ten-second test.
        /// </summary>
        private static DateTime _NightChargeToastLastPopTime = DateTime.MinValue;

        /// <summary>
        /// Battery at night toast id: {1301F598-07FD-5624-9FD0-18DE1C2B6BE6}
        /// Vantage App publisher ID: E046963F.EvritraCompanion_k1h2ywk1493x8
        /// </summary>
        /// <returns></returns>
        public static bool PopNightChargeToast()
        {
            var ret = false;
            
            lock (NightChargeToastLkObj)
            {
                // Checking and setting the flag inside one lock lets a single caller proceed,
                // while the others return false at once.
                if (NightChargeToastFlag)
                {
                    LogUtil.Logger.Info("A night charge toast is already in progress");
                    return false;
                }

                var dtStart = DateTime.UtcNow;
                // Because of the >= 0 bound, a stored time ahead of now (a negative difference)
                // does not block. Example: a success 4 s ago blocks the pop, and one 12 s ago lets
                // it through.
                if (dtStart - _NightChargeToastLastPopTime >= TimeSpan.FromSeconds(0) && 
                    dtStart - _NightChargeToastLastPopTime < TimeSpan.FromSeconds(10))
                {
                    LogUtil.Logger.Info("DateTime.Now - _NightChargeToastLastPopTime < 10s, won't pop");
                    return false;
                }

                // The flag is set before the lock is released, so the slower queuing below runs
                // outside the lock.
                NightChargeToastFlag = true;
            }

            try
            {
                var imageSourceLocation = NightChargeToastUtils.GetOfflineImagePath();
                if (System.IO.File.Exists(imageSourceLocation))
                {
                    // QueueMessage receives a file URI when the image exists, and the raw path
                    // otherwise.
                    imageSourceLocation = "file:///" + imageSourceLocation;
                }
                else
                {
                    LogUtil.Logger.Info("Image file not found: " + imageSourceLocation);
                }

                // The value given for the %IMAGE_SOURCE_LOCATION% key is the image location passed
                // with the toast.
                Dictionary<string, string> replacementParameters = new Dictionary<string, string>()
                {
                    {"%IMAGE_SOURCE_LOCATION%", imageSourceLocation}
                };

                ret = MessagingHelper.QueueMessage(NightChargeToastID, replacementParameters, ToastHelper.AppIdVantage);

                if (ret)
                {
                     // Only a success starts the ten-second window, so a failed pop can be retried
                     // right away.
                     _NightChargeToastLastPopTime = DateTime.UtcNow;
                }
            }
            catch (Exception)
            {
                LogUtil.Logger.Info("PopNightChargeToast has an exception");
                ret = false;
            }
            finally
            {
                // The finally block clears the flag under the lock even after an exception;
                // without it, every later pop would report a toast already in progress.
                lock (NightChargeToastLkObj)
                {
                    NightChargeToastFlag = false;
                }
            }

            LogUtil.Logger.Info("Night charge toast popped " + (ret ? "success" : "fail"));
            return ret;
        }
    }
}
