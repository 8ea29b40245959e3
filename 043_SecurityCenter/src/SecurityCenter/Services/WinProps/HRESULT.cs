namespace SecurityCenter.Services.WinProps
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A COM result code as the Shell and property-system calls return it. Negative values are
    /// failures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HRESULT
    {
        private readonly int value;

        public HRESULT(int value)
        {
            this.value = value;
        }

        public bool Success => value >= 0;

        public static explicit operator HRESULT(int value) => new HRESULT(value);

        public override string ToString() => $"HRESULT 0x{value:X8}";
    }
}
