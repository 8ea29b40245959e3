/*
 * Abstract shape of a diagnostic module: display texts, module id, contract name, key and pre-scan
 * messages, all read-only properties that each subclass supplies.
 */
using NormeVik.Core.DataTypes;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public abstract class BaseModule
    {
        public abstract string ExtendedDescription { get; }
        public abstract string QuickDescription { get; }
        public abstract string ModuleName { get; }
        public abstract string ModuleId { get; }
        public abstract string ContractName { get; }
        public abstract string Key { get; }
        public abstract List<Message> PreScanMessages { get; }
    }
}
