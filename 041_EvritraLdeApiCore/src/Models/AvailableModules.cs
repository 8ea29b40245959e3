/*
 * Serializable holder for a list of module name strings, null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class AvailableModules
    {
        public List<string> Modules { get; set; }
    }
}
