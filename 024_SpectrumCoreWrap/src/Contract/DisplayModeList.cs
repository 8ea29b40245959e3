namespace Spectrum.Contract
{
    /// <summary>
    /// The display modes a request may carry beside its settings; the add-in sends it empty.
    /// </summary>
    public class DisplayModeList
    {
    }
}
