/*
 * Theme choices: follow the system, or force dark or light.
 */
namespace DraneVo.Utilities 
{
    public enum ThemeMode
    {
        System,
        Dark,
        Light
    }
}
