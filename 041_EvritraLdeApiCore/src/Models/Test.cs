/*
 * A test entry with parameters, a short name and three flags.
 */
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class Test : ModelCommonProperties
    {
        public IReadOnlyList<Parameter> Parameters { get; set; }
        public String ShortName { get; set; }
        public Boolean IsQuickTest { get; set; }
        public Boolean IsAttended { get; set; }
        /// <summary>
        /// Starts as true. IsQuickTest and IsAttended start as false, and Parameters starts as
        /// null.
        /// </summary>
        public Boolean IsEnabled { get; set; } = true;
    }
}
