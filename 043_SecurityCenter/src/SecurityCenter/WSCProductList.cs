namespace SecurityCenter
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The WSCProductList COM class.
    /// </summary>
    [ComImport, Guid("17072F7B-9ABE-4A74-A261-1EB76B55107A")]
    public class WSCProductList
    {
    }
}
