// Stand-in for the client of the Windows Smart Standby service (SmartStandbyClient.RpcClient), which does not
// exist here: initialisation fails (non-zero) and the queries answer with empty values.
namespace SmartStandbyClient
{
    public class RpcClient
    {
        public const int ServiceNotFound = -1;

        public int SmartStandbyClientInitialize() => ServiceNotFound;

        public void ClientGetSmartStandbyEnabled(out bool enabled) => enabled = false;

        public void ClientIsAutonomic(out bool isAutonomic) => isAutonomic = false;

        public void ClientGetActiveStartEnd(out string activeStartEnd) => activeStartEnd = string.Empty;

        public void ClientGetDaysOfWeekOff(out int daysOfWeekBitfield) => daysOfWeekBitfield = 0;
    }
}
