using System.Runtime.CompilerServices;
using Xunit;

// The parts keep host state in statics (the running add-in's name, its settings, the log), as the
// service does for one add-in at a time: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class TestSettings
    {
        /// <summary>
        /// Before any test, the machine facts are where the host leaves them (examples/AddinHost/MachineFacts.cs):
        /// the SMBIOS values and %PROGRAMDATA%. A test that changes one puts it back as it found it.
        /// </summary>
        [ModuleInitializer]
        internal static void FillMachineFacts() => AddinHost.MachineFacts.Fill();
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's module initializer mark, which .NET Framework 4.8 doesn't define.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
