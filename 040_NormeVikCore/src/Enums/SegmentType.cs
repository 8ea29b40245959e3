namespace NormeVik.Core.Enums
{
    /// <summary>
    /// Any is 0, so it is the default when the segment is omitted.
    /// </summary>
    public enum SegmentType
    {
        Any,
        Commercial,
        Consumer,
        Baiying,
        General,
        GAMING,
        SMB,
        SegmentB,
        SegmentC,
        SegmentD,
        CONSUMER = Consumer,
        COMMERCIAL = Commercial
    }
}
