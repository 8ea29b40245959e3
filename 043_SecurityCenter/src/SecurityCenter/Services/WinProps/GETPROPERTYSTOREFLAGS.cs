namespace SecurityCenter.Services.WinProps
{
    /// <summary>
    /// GPS_* flags for IShellItem2.GetPropertyStore and its variants.
    /// </summary>
    [System.Flags]
    enum GETPROPERTYSTOREFLAGS : uint
    {
        GPS_DEFAULT = 0x00000000,
        GPS_HANDLERPROPERTIESONLY = 0x00000001,
        GPS_READWRITE = 0x00000002,
        GPS_TEMPORARY = 0x00000004,
        GPS_FASTPROPERTIESONLY = 0x00000008,
        GPS_OPENSLOWITEM = 0x00000010,
        GPS_DELAYCREATION = 0x00000020,
        GPS_BESTEFFORT = 0x00000040,
        GPS_NO_OPLOCK = 0x00000080,
        GPS_MASK_VALID = 0x000000FF
    }
}
