/*
 * Seven independent bool flags, each reporting whether one part of the system is up or running.
 */
namespace Evritra.LdeApi.Core.Models
{
    public class Status
    {
        public bool IsLsdkUp { get; set; }
        public bool IsModuleRunning { get; set; }
        public bool IsDeviceRunning { get; set; }
        public bool IsExecutionRunning { get; set; }
        public bool IsTestRunning { get; set; }
        public bool IsToolRunning { get; set; }
        public bool IsLogHistoryRunning { get; set; }

        /// <summary>
        /// With all flags false this gives "LDE:False; MOD:False; DEV:False; EXE:False; TST:False;
        /// TOL:False". IsLogHistoryRunning does not appear.
        /// </summary>
        public override string ToString()
        {
            return $"LDE:{ IsLsdkUp}; " +
                $"MOD:{ IsModuleRunning}; " +
                $"DEV:{ IsDeviceRunning}; " +
                $"EXE:{ IsExecutionRunning}; " +
                $"TST:{ IsTestRunning}; " +
                $"TOL:{IsToolRunning}";
        }
    }
}
