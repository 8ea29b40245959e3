/*
 * Captures the executing assembly's four-part version once, at construction, and exposes it
 * through COM.
 */
using System;
using System.Reflection;

namespace DraneVo.InjectionObject.Components
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class InjectVersion
    {
        /// <summary>
        /// If the assembly name or its version can't be read, all four parts stay 0.
        /// </summary>
        internal InjectVersion()
        {
            var version = Assembly.GetExecutingAssembly()?.GetName()?.Version;
            if (version != null)
            {
                Major = version.Major;
                Minor = version.Minor;
                Build = version.Build;
                Revision = version.Revision;
            }
        }

        public int Major { get; internal set; }

        public int Minor { get; internal set; }

        public int Build { get; internal set; }

        public int Revision { get; internal set; }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Build}.{Revision}";
        }
    }
}
