namespace SecurityCenter.Services.WinProps
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A property-system key: format id and property id, as PSGetPropertyKeyFromName writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct PROPERTYKEY
    {
        public Guid fmtid;
        public uint pid;
    }
}
