
namespace Evritra.Modern.Contracts.PowerProfile
{
    public enum YesNoType
    {
        No,
        Yes
    }
}
