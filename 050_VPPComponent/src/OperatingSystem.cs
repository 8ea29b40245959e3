/*
 * GetOperatingSystem fills name and version from registry ProductName and BuildLab.
 */
using System;

namespace VPPComponent
{
    public class OperatingSystem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string version { get; set; }
    }
}
