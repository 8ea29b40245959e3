namespace Evritra.Modern.Contracts.Power
{
    public enum ItsModeType
    {
        UnityStamina,
        QuickCooling
    }
}
