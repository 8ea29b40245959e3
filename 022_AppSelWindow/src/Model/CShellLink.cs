using System.Runtime.InteropServices;

namespace AppSelWindow.Model
{
    /// <summary>
    /// The shell's ShellLink coclass; cast to IShellLink and IPersistFile.
    /// </summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    internal class CShellLink
    {
    }
}
