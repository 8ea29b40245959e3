/*
 * Writes requested registry values, but only under the allow-listed prefix and only when neither
 * the key nor any of its ancestors is a registry symbolic link. It then returns the values read
 * back through RequestKeyChildrenCommand for the same payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using GarneVel.CoreAddin.PayloadTypes.Registry;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Win32;

namespace GarneVel.CoreAddin.ContractHandlers.RegContract
{
    public class RequestSetKeyChildrenCommand
    {
        private static readonly IRegistryQuery RegistryQuery = Device.Registry;

        private static readonly IEnumerable<string> WhiteList = new List<string>
        {
            "HKCU\\SOFTWARE\\Evritra",
        };

        /// <summary>
        /// Each key is handled on its own: locations outside the allow-list are skipped silently,
        /// and an exception on one key is logged and turns the result into 498 while later keys are
        /// still written. A symbolic link stops the whole request at once with 498 and no
        /// read-back, although keys processed earlier stay written.
        /// </summary>
        public static Response Handle(string payload, Action<Response> reportProgress = null)
        {
            var request = Serialization<KeyChildrenRequest>.FromJson(payload);

            var res = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            Response response;
            foreach (var key in request.KeyList)
            {
                try
                {
                    // Only handle keys under white list.
                    if (WhiteList.Any(f => key.Location.StartsWith(f, StringComparison.OrdinalIgnoreCase)))
                    {
                        var prefix = WhiteList.First(f => key.Location.StartsWith(f, StringComparison.OrdinalIgnoreCase));
                        // Rebuilds the path with the allow-list's own spelling of the prefix, so
                        // the hive name becomes "HKCU", which SymLinkKeyHelper's case-sensitive
                        // hive map recognises. For example, "hkcu\software\evritra\x" becomes
                        // "HKCU\SOFTWARE\Evritra\x".
                        if (SymLinkKeyHelper.IsSymlinkRegistryKey(prefix + key.Location.Substring(prefix.Length)))
                        {
                            res = new Response
                            {
                                ErrorCode = 498,
                                ErrorDesc = "Write Regkey exception: " + key.Location + " is a symbolic link!!",
                            };
                            return res;
                        }
                        // As the read-back does, write as the logged-on user: the service's own HKCU is not theirs.
                        using (new ImpersonateHelper())
                        {
                            foreach (var keyChild in key.KeyChildren)
                            {
                                RegistryQuery.WriteValue(key.Location, keyChild.Name, keyChild.Value, true, keyChild.Type);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error(e.Message);
                    res.ErrorCode = 498;
                    res.ErrorDesc = "Write Regkey exception:" + e.Message;
                }
            }

            // The read-back uses the same payload, so the returned payload lists what is now
            // stored under those locations. The error code and description still come from the
            // write loop.
            response = RequestKeyChildrenCommand.Handle(payload, reportProgress);
            res.Payload = response.Payload;
            return res;
        }
    }
}
