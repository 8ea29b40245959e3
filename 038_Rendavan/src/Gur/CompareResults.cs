namespace Rendavan.Gur
{
    /// <summary>
    /// How the machine's driver date stands against the date a rule expects, as the ordinal
    /// comparison of the two yyyyMMdd strings gives it.
    /// </summary>
    public enum CompareResults
    {
        PRIOR = -1,
        MATCH = 0,
        AHEAD = 1
    }
}
