namespace AppSelWindow.Utils
{
    /// <summary>
    /// SecurtityType
    /// </summary>
    public enum SecurtityType
    {
        /// <summary>
        /// The numeric values matter: Type.ToString() is written to the caller as the enum name.
        /// </summary>
        NONE = 0,
        DigitalSignature = 1,
        UserConsent = 2
    }

    /// <summary>
    /// SecurityInfo
    /// </summary>
    public class SecurityInfo
    {

        #region member variable
        /// <summary>
        /// verification type
        /// </summary>
        private SecurtityType _type;

        /// <summary>
        /// digital signature's signature name
        /// </summary>
        private string _signatureName;

        /// <summary>
        /// User consent's hash value.
        /// </summary>
        private byte[] _SHA256HashValue;

        #endregion member variable


        /// <summary>
        /// verification type
        /// </summary>
        public SecurtityType Type { get => _type; set => _type = value; }


        /// <summary>
        /// digital signature's signature name
        /// </summary>
        public string SignatureName { get => _signatureName; set => _signatureName = value; }


        /// <summary>
        /// User consent's hash value.
        /// </summary>
        public byte[] SHA256HashValue { get => _SHA256HashValue; set => _SHA256HashValue = value; }

    }

}
