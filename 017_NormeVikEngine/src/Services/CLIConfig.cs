/*
 * Builds a process argument string from its settings; only the WMI flag adds anything, as " -W"
 * with its leading space, otherwise the string is empty.
 */
using System.Text;

namespace NormeVik.Engine.Services
{
    public class CLIConfig
    {
        public bool ShouldStoreScanResultsInWMI { get; set; }

        public string GenerateProcessArguments()
        {
            StringBuilder arguments = new StringBuilder();

            if (ShouldStoreScanResultsInWMI)
            {
                arguments.Append(" -W");
            }

            return arguments.ToString();
        }
    }
}
