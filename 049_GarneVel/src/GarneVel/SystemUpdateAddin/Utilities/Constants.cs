namespace GarneVel.SystemUpdateAddin.Utilities
{
    public static class Constants
    {
    }
}
