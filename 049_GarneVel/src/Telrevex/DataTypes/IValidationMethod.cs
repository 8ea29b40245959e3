namespace Telrevex.DataTypes
{
    public interface IValidationMethod
    {
        /// <summary>
        /// Validates the content.
        /// </summary>
        /// <returns>true is valid</returns>
        bool Validate();
    }
}
