/*
 * Thin System.Management layer: CallMethod invokes a method on one WMI object and returns a single
 * output property as text, and QueryData runs a WQL query and gathers one property from each
 * result. Neither method catches exceptions, so path, connection and invocation errors reach the
 * caller.
 */
using System.Collections.Generic;
using System.Management;
using Evritra.VantageService.Utilities;

namespace SelveZo.WMI
{
    public class WmiProvider : IWmiProvider
    { 
        public string CallMethod(string wmiNS, string className, string instanceName, string method, Dictionary<string, string> parameters, string propKey)
        {
            LogUtil.Logger.Info("WMI call " + wmiNS + " | " + className + " | " + instanceName + " | " + method);
            string path = string.Empty;
            // An empty instance name addresses the class itself; otherwise the object is keyed by
            // InstanceName, so class "C" and instance "I_0" give "C.InstanceName='I_0'".
            if (string.IsNullOrEmpty(instanceName))
            {
                path = className ?? "";
            }
            else
            {
                path = className + ".InstanceName='" + instanceName + "'";
            }
            string strResult = string.Empty;
            using (ManagementObject ctrlMng = new ManagementObject(wmiNS, path, null))
            {
            ManagementBaseObject setupParams = null;
            // Input parameters are fetched and filled only when some are given; otherwise
            // InvokeMethod receives null, which the using below also accepts.
            if (parameters != null && parameters.Count > 0)
            {
                setupParams = ctrlMng.GetMethodParameters(method);
                foreach (var item in parameters)
                {
                    LogUtil.Logger.Info("WMI method param: " + item.Key + " = " + item.Value);
                    setupParams[item.Key] = item.Value;
                }
            }
            using (setupParams)
            using (var actionRes = ctrlMng.InvokeMethod(method, setupParams, null))
            if (actionRes != null)
            {
                // The result is null when the property value is null and stays empty when no
                // result object comes back, so parsing callers must handle both.
                strResult = actionRes.GetPropertyValue(propKey)?.ToString();
            }
            }
            LogUtil.Logger.Info("WMI CallMethod result: " + strResult);
            return strResult;
        }

        public List<string> QueryData(string wmiNS, string query, string property)
        {
            List<string> result = new List<string>();
            LogUtil.Logger.Info("WMI QueryData " + wmiNS + " | " + query + " | " + property);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiNS, query))
            using (ManagementObjectCollection results = searcher.Get())
            foreach (ManagementObject mobj in results)
            using (mobj)
            {
                var setting = mobj[property]?.ToString();
                LogUtil.Logger.Info("WMI QueryData result: " + setting);
                // Null and empty values are skipped, so the list can be shorter than the set of
                // matching objects.
                if (!string.IsNullOrEmpty(setting))
                {
                    result.Add(setting);
                }
            }
            return result;
        }
    }
}
