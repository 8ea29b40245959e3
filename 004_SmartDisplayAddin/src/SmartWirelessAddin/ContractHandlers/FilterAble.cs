/*
 * Keeps one filter expression as text and exposes it three ways: as the raw string, which both
 * serializers skip; as a JSON token under the name Filter; and as an XML CDATA element, so the
 * same text round-trips through either format. Evaluation parses that text and runs it through a
 * shared static Jsonlogic processor against one default data provider. A blank filter passes.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Jsonlogic;
using Evritra.VantageService.Utilities.Jsonlogic.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SmartWirelessAddin.ContractHandlers
{
    /// <summary>
    /// use for 1st level element of contract - all second level elements of the contract are filterable
    /// </summary>
    public class FilterAble
    {
        [JsonIgnore]
        [XmlIgnore]
        public string Filter { get; set; }
   
        [JsonProperty("Filter")]
        [XmlIgnore]
        public JToken JFilter 
        {
            // Parsed on every read, so malformed text throws here during JSON serialization rather
            // than when it was assigned.
            get
            {
                if (!string.IsNullOrWhiteSpace(Filter))
                    return JToken.Parse(Filter);
                return null;
            }
            set
            {
                // A null token clears Filter; otherwise the indented text form is stored.
                var filterJsonText = value?.ToString(Newtonsoft.Json.Formatting.Indented);
                Filter = filterJsonText;
            }
        }
        
        [JsonIgnore]
        [XmlElement("Filter")]
        public XmlCDataSection FilterXmlCData 
        {
            get
            {
                // Unlike the JSON getter, whitespace-only text is still emitted here, as a CDATA
                // section.
                if (Filter != null)
                    return new XmlDocument().CreateCDataSection(Filter);
                return null;
            }
            set
            {
                Filter = value?.Value;
            }
        }

        private static readonly LogicProcessor Processor = new LogicProcessor();
        private static readonly IEvritraFilterDataProvidor DataSource = new DefaultFilterData();

        public static bool EvaluateFilter(string filter)
        {
            // Null, empty or whitespace means no restriction, so the element counts as applicable.
            if (string.IsNullOrWhiteSpace(filter))
            {
                return true;
            }

            try
            {
                var filterResult = Processor.Evaluate(JToken.Parse(filter),DataSource);
                return filterResult.IsTruthy();
            }
            catch (Exception ex)
            {
                // Any parse or evaluation failure is logged and treated as false, excluding the
                // element.
                LogUtil.Logger.Error("Failed to evaluate filter:" + filter + ", exception:" + ex.Message);
                return false;
            }
        }
        public bool Applicable(string extraFilter = null)
        {
            // Short-circuits: extraFilter is evaluated only when the element's own filter passes.
            return EvaluateFilter(Filter) && EvaluateFilter(extraFilter);
        }
    }
}
