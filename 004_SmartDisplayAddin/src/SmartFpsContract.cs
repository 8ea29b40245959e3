/*
 * Holds a contract-name string and one Initialize command string.
 */
namespace SmartDisplayAddin
{
    public class SmartFpsContract
    {
        public const string ContractNameFPS = "Vantage.SmartFpsContract";
        public const string Initialize = "Initialize";
    }
}
