using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.Services.Evaluation.DataSource
{
    /// <summary>
    /// The JSON facts handed to the rule operators, still holding the data source they came from.
    /// </summary>
    public class FilterData : JObject
    {
        public FilterData(object source)
        {
            Source = source;
        }

        public object Source { get; }
    }
}
