/*
 * Carries key/value settings between the widget host and the add-in. A request names the keys to
 * read, and a response lists key/value pairs. WidgetHostStatusCommands also accepts the response
 * type as the payload for writing.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace QuabeTec.Model
{
    public class WidgetWidgetStatusSetting : Serialization<WidgetWidgetStatusSetting>
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class WidgetWidgetStatusSettingRequest : Serialization<WidgetWidgetStatusSettingRequest>
    {
        public WidgetWidgetStatusSettingRequest()
        {
            // A newly constructed request starts with an empty list rather than null.
            Keys = new List<string>();
        }
        public List<string> Keys { get; set; }
    }

    public class WidgetWidgetStatusSettingResponse : Serialization<WidgetWidgetStatusSettingResponse>
    {
        public WidgetWidgetStatusSettingResponse()
        {
            Settings = new List<WidgetWidgetStatusSetting>();
        }
        public List<WidgetWidgetStatusSetting> Settings { get; set; }
    }
}
