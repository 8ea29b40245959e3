/*
 * Abstracts WMI access as calling a method on a named instance and querying one property's values.
 */
using System.Collections.Generic;

namespace SelveZo.WMI
{
    public interface IWmiProvider
    {
        string CallMethod(string wmiNS, string className, string instanceName, string method, Dictionary<string, string> parameters, string propKey);
        List<string> QueryData(string wmiNS, string query, string property);
    }
}    
