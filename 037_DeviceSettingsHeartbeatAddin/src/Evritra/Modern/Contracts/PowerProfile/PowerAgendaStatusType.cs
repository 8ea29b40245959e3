
namespace Evritra.Modern.Contracts.PowerProfile
{
    public enum PowerAgendaStatusType
    {
        Disabled,
        Enabled
    }
}
