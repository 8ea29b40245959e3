using System;

namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// dwNotifyFilter of advapi32 RegNotifyChangeKeyValue (REG_NOTIFY_CHANGE_*).
    /// </summary>
    [Flags]
    public enum RegNotifyChange : uint
    {
        Name = 0x1,
        Attributes = 0x2,
        LastSet = 0x4,
        Security = 0x8
    }
}
