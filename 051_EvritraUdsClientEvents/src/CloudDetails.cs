using System;

namespace Evritra.Uds.ClientEvents
{
    /// <summary>
    /// Model for passing information about the cloud service to use for connections.
    /// </summary>
    public class CloudDetails
    {
        /// <summary>
        /// Gets or sets the Uri to the policy source.
        /// Should be an absolute https:// URL.
        /// </summary>
        public Uri PolicyLocation { get; set; }

        /// <summary>
        /// Gets or sets the content public key material, used to ensure the information provided from the
        /// location is not tampered with.
        /// </summary>
        public string ContentPublicKey { get; set; }

        /// <summary>
        /// Gets or sets the description of the cloud.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets a properly initialized instance of the default cloud services to use.
        /// </summary>
        public static CloudDetails Default
        {
            // Each access builds a new instance, so a caller that changes the returned object
            // never alters the defaults seen by other clients.
            get
            {
                return new CloudDetails
                {
                    PolicyLocation = Constants.GetPolicyUri,
                    Description = "Prod",
                    ContentPublicKey = Constants.SdkSericesPublicKeyProd,
                };
            }
        }

        /// <summary>
        /// Gets a safe description of the current object in a log friendly format.
        /// </summary>
        /// <returns>Safe value and formatted strign to log.</returns>
        public string GetSafeDescription()
        {
            // Safely create stub from public key
            var pubKeyStubbed = string.IsNullOrWhiteSpace(ContentPublicKey)
                ? "empty"
                : ContentPublicKey.Substring(0, ContentPublicKey.Length / 2);

            // Only the first half of the public key is written, and the length is printed blank
            // when the key is null.
            return $"Description: {Description ?? "Null"}, Location: '{PolicyLocation}', PUBLIC Key Length: {ContentPublicKey?.Length} {pubKeyStubbed}...'";
        }
    }
}
