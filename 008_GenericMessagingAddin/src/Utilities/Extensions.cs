/*
 * Holds two extension helpers: one reads a client id from a request by reflection, the other runs
 * an action over a sequence and hands it back.
 */
namespace GenericMessagingAddin.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Contract;

    public static class Extensions
    {
        public static string GetClientId(this Request req)
        {
            string clientId = string.Empty;
            try
            {
                // Reflection lets this work on any Request type that declares a ClientId property;
                // a missing property, a null or empty value, or an exception all end in
                // "Consumer".
                var prop = req.GetType().GetProperty("ClientId");
                if (prop != null)
                {
                    clientId = prop.GetValue(req)?.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Exception while GetClientId,exception:{ex}!");
            }

            if(!string.IsNullOrEmpty(clientId))
            {
                return clientId;
            }
            return "Consumer";
        }

        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            // The action runs eagerly over each item and the same sequence object is returned, so
            // a lazy source is enumerated again by whoever reads the result.
            foreach (T item in enumeration)
            {
                action(item);
            }

            return enumeration;
        }
    }
}
