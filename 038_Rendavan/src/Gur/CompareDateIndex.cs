namespace Rendavan.Gur
{
    /// <summary>
    /// Positions of the two ends of a date range in a rule's date array.
    /// </summary>
    public enum CompareDateIndex
    {
        From = 0,
        To = 1
    }
}
