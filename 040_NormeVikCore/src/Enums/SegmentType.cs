namespace NormeVik.Core.Enums
{
    /// <summary>
    /// Any is 0, so it is the default when the segment is omitted. One segment set, each reached by
    /// all its names: Any (Consumer), SegmentB (Baiying, SMB), SegmentC (Commercial), SegmentD (GAMING).
    /// </summary>
    public enum SegmentType
    {
        Any,
        Commercial,
        Baiying,
        General,
        GAMING,
        Consumer = Any,
        SMB = Baiying,
        SegmentB = Baiying,
        SegmentC = Commercial,
        SegmentD = GAMING,
        CONSUMER = Consumer,
        COMMERCIAL = Commercial
    }
}
