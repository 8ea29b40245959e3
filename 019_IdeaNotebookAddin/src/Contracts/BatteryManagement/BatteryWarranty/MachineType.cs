namespace Evritra.Modern.Contracts.BatteryManagement.BatteryWarranty
{
    public enum MachineType
    {
        Mobile,
        Desktop
    }
}
