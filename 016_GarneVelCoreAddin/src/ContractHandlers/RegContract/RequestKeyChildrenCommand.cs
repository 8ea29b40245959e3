/*
 * Answers a registry read request by flattening every requested key and all of its descendant
 * subkeys into a list of KeyList entries, one per key, each carrying that key's values. The whole
 * walk runs impersonated, and any exception propagates to the caller, because nothing here
 * catches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegistryKind = Evritra.VantageService.Utilities.RegistryUtil.RegistryValueType;
using GarneVel.CoreAddin.PayloadTypes.Registry;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.RegContract
{
    public class RequestKeyChildrenCommand
    {
        private static readonly RegistryHelper RegistryQuery = Device.Registry;

        /// <summary>
        /// Parses the request, collects the results for each location in request order, and returns
        /// them as a JSON payload with ErrorCode 0.
        /// </summary>
        public static Response Handle(string payload, Action<Response> reportProgress)
        {
            // Set to Current user, because startup process is a service
            // Access registry under HKCU will throw invalid handle exception
            using (new ImpersonateHelper())
            {
                var request = Serialization<KeyChildrenRequest>.FromJson(payload);
                var keyLists = new List<KeyList>();

                foreach (var keyList in request.KeyList)
                {
                    keyLists.AddRange(GetChildrenKeys(keyList.Location));
                }

                var keyChildrenResponse = new KeyChildrenResponse
                {
                    KeyList = keyLists.ToArray(),
                };

                return new Response
                {
                    ErrorCode = 0,
                    Type = default(ResponseType),
                    Payload = keyChildrenResponse.ToJson()
                };
            }
        }

        /// <summary>
        /// Walks depth-first in pre-order: a key's own values come first, then each subkey is
        /// visited recursively. For example, X with subkey A yields X, then X\A. Every value is
        /// labelled String whatever its stored type. A blank location yields nothing, a null value
        /// set omits that key's entry but still visits its subkeys, and a null subkey list ends the
        /// branch.
        /// </summary>
        private static IEnumerable<KeyList> GetChildrenKeys(string location)
        {
            var keyLists = new List<KeyList>();
            if (string.IsNullOrWhiteSpace(location))
                return keyLists;
            var keyValues = RegistryQuery.QueryAll(location, true);
            if (keyValues != null)
            {
                keyLists.Add(new KeyList
                {
                    Location = location,
                    KeyChildren = keyValues.Select(keyValue => new KeyChild
                    {
                        Name = keyValue.Key,
                        Type = RegistryKind.String,
                        Value = keyValue.Value,
                    }).ToArray()
                });
            }

            var subKeys = RegistryQuery.QuerySubKeys(location, true);
            if (subKeys == null)
                return keyLists;
            foreach (var subKey in subKeys)
            {
                keyLists.AddRange(GetChildrenKeys(location + "\\" + subKey));
            }

            return keyLists;
        }
    }
}
