
namespace Evritra.Modern.Contracts.OLED
{
    public enum ModeID
    {
        NONE,
        STANDARD,
        PHOTOPRO,
        CINEMA,
        OFFICE,
        EREADER,
        CUSTOM
    }
}
