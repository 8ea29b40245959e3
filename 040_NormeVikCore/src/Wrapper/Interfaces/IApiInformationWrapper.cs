namespace NormeVik.Core.Wrapper.Interfaces
{
    /// <summary>
    /// Typed representation of the WinRT ApiInformation class,
    /// allowing to query api contract and individual type, member and enum information.
    /// </summary>
    public interface IApiInformationWrapper
    {
        /// <summary>
        /// Checks the presence of a method on the metadata.
        /// </summary>
        /// <param name="typeName">The name of the type.</param>
        /// <param name="methodName">The name of the method.</param>
        /// <returns><c>true</c> if the method is present; otherwise, <c>false</c>.</returns>
        bool IsMethodPresent(string typeName, string methodName);
    }
}
