/*
 * Pairs an integer id with a url and its expiry timestamp.
 */
using System;

namespace VPPComponent
{
    public class MachineURL
    {
        public int id { get; set; }
        public DateTime expiryDate { get; set; }
        public string url { get; set; }
    }
}
