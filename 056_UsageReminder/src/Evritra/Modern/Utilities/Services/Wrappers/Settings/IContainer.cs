using System.Collections.Generic;

namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    /// <summary>
    /// A settings container (a registry key): named string values and named subcontainers.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// The values of this container; with includeSubContainers, those of every subcontainer too.
        /// </summary>
        IEnumerable<IContainerValue> GetValues(bool includeSubContainers);

        /// <summary>
        /// Null when no value has that name.
        /// </summary>
        IContainerValue GetValue(string name);

        bool SetValue(string name, string value);

        IEnumerable<string> GetSubContainerNames();

        /// <summary>
        /// Null when no subcontainer has that name.
        /// </summary>
        IContainer GetSubContainer(string name);

        bool CreateSubContainer(string name);
    }
}
