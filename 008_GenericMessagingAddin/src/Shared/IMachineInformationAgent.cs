using GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation;

namespace GenericMessagingAddin.Shared
{
    public interface IMachineInformationAgent
    {
        MachineInformation GetSystemInformation();
    }
}
