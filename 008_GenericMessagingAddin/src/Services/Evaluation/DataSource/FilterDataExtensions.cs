using System;
using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.Services.Evaluation.DataSource
{
    public static class FilterDataExtensions
    {
        /// <summary>
        /// The value of the data source's property of that name, else the JSON fact of that name;
        /// throws when neither exists.
        /// </summary>
        public static object GetValueByName(this object data, string name)
        {
            object source = (data as FilterData)?.Source ?? data;
            var property = source?.GetType().GetProperty(name);
            if (property != null)
            {
                return property.GetValue(source);
            }
            if (data is JObject json && json.TryGetValue(name, out JToken token))
            {
                return token;
            }
            throw new ArgumentException($"No value named {name}");
        }
    }
}
