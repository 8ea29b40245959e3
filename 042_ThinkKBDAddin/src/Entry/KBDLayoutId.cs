namespace ThinkKBDAddin.Entry
{
    /// <summary>
    /// Named 16-bit keyboard layout IDs, from USEnglish at 0x0409 to Turkish_F at 0xF014. The
    /// underlying type is int, and the enum is internal to the assembly, unlike the public enums
    /// beside it.
    /// </summary>
    enum KBDLayoutId
    {
        USEnglish = 0x0409,
        BelgianComma = 0xF01E,
        Belgian_French = 0x080C,
        Arabic102_AZERTY = 0xF029,
        French = 0x040C,
        Canadian_French = 0x1009,
        Canadian_FrenchLegacy = 0x0C0C,
        German = 0x0407,
        GermanIBM = 0xF012,
        Swiss_German = 0x0807,
        Italian = 0x0410,
        Italian142 = 0xF003,
        Spanish = 0x040A,
        Spanish_Variation = 0xF086,
        Latin_American = 0x080A,
        Turkish_F = 0xF014,
    }
}
