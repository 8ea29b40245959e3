/*
 * Contract to read the current PowerMode and set one, returning a bool.
 */
namespace BrivoRix.ContractHandlers.Eco
{
    public interface IPowerManager
    {
        PowerMode GetPowerMode();

        bool SetPowerMode(PowerMode type);
    }
}
