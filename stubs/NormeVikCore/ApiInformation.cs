// Stand-in for the Windows Runtime class Windows.Foundation.Metadata.ApiInformation (not available
// off Windows). It answers from the metadata that this process can see: a type is present when a
// loaded assembly defines it, a method when that type declares a public method of that name.
using System;
using System.Linq;
using System.Reflection;

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        public static bool IsTypePresent(string typeName) => FindType(typeName) != null;

        public static bool IsMethodPresent(string typeName, string methodName)
            => FindType(typeName)?.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                   .Any(method => method.Name == methodName) == true;

        // Added for 028_DraneVo's MSStore: no Windows API contract is installed here.
        public static bool IsApiContractPresent(string contractName, ushort majorVersion, ushort minorVersion) => false;

        private static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(typeName, false))
                .FirstOrDefault(type => type != null);
        }
    }
}
