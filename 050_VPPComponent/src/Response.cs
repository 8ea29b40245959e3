/*
 * Generic result envelope: untyped data and errors alongside a success flag.
 */
using System;

namespace VPPComponent
{
    public class Response
    {        
        public Object data { get; set; }
        public bool success { get; set; }

        public Object errors { get; set; }
    }
}
