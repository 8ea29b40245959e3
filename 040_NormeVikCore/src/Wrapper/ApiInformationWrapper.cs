/*
 * Forwards method-presence checks to the WinRT ApiInformation class behind IApiInformationWrapper.
 */
using NormeVik.Core.Wrapper.Interfaces;

using Windows.Foundation.Metadata;

namespace NormeVik.Core.Wrapper
{
    internal class ApiInformationWrapper : IApiInformationWrapper
    {
        public bool IsMethodPresent(string typeName, string methodName) => ApiInformation.IsMethodPresent(typeName, methodName);
    }
}
