using System.Runtime.InteropServices;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    /// <summary>
    /// The machine's processor.
    /// </summary>
    public class ProcessorInfo
    {
        /// <summary>
        /// "X86", "X64", or "ARM" for either ARM architecture, from the operating system's.
        /// </summary>
        public string ProcessorArchitecture
        {
            get
            {
                Architecture architecture = RuntimeInformation.OSArchitecture;
                return architecture == Architecture.Arm || architecture == Architecture.Arm64 ? "ARM" : architecture.ToString().ToUpperInvariant();
            }
        }
    }
}
