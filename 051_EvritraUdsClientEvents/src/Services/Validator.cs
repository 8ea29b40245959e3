/*
 * Checks a JWT's ECDSA signature against the content public key of the configured cloud, returning
 * the utility's verdict as a bool.
 */
using System;
using Evritra.Uds.ClientEvents.Utilities;


namespace Evritra.Uds.ClientEvents.Services
{
    internal class Validator : IValidator
    {

        private readonly CloudDetails _cloud;

        public Validator(CloudDetails cloud)
        {
            _cloud = cloud ?? throw new ArgumentNullException(nameof(cloud));
        }

        public bool ValidateToken(string token)
        {
            return JwtUtility.ValidateEcdsaJwtSignature(token, _cloud.ContentPublicKey);
        }

    }
}
