/*
 * XML model of the widget UI configuration. A UIGroups root holds UIGroup elements with entry and
 * checkMethod attributes and SubApp children. WidgetHostUiHelper parses the "WidgetUIConfig"
 * setting into it and uses checkMethod to excuse missing packages.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WidgetShared.Model
{
    [XmlRoot("UIGroups")]
    public class UiGroups: Serialization<UiGroups>
    {
        [XmlElement("UIGroup")] public List<UiGroup> Groups { get; set; }
    }

    public class UiGroup
    {
        [XmlAttribute("entry")] public string Entry { get; set; }
        [XmlAttribute("checkMethod")] public string CheckMethod { get; set; }
        [XmlElement("SubApp")] public List<SubApp> SubApps { get; set; }
    }

    public class SubApp
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("checkMethod")]  public string CheckMethod { get; set; }
    }
}
