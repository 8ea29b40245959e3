/*
 * Plain data holder for BIOS details; GetBios fills name and version.
 */
namespace VPPComponent
{
    public class Bios
    {
        public string id { get; set; }
        public string name { get; set; }
        public string version { get; set; }
    }
}
