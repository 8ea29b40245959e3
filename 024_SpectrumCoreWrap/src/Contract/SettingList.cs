using System.Collections.Generic;

namespace Spectrum.Contract
{
    public class SettingList
    {
        public List<Setting> Items { get; set; } = new List<Setting>();
    }
}
