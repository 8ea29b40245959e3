namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// The request format of the eye-care settings, from the "Source" item (3.X, 4.X or 5.X).
    /// </summary>
    public enum VERSION
    {
        VERSION3 = 3,
        VERSION4 = 4,
        VERSION5 = 5
    }
}
