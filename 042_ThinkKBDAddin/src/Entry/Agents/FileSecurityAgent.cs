/*
 * Decides whether a file passes a digital-signature check and records validation details under a
 * registry key supplied by the caller. SecurityInfo carries the validation type, hash and
 * DpApiValue bytes, and the application-selection method between the caller and this agent.
 * GetSecurityInfoFromFile runs CVlibrary, which asks FileValidator for the trust status of the
 * file and then of each catalog that signs it, and marks the SecurityInfo as DigitalSignature on a
 * pass. WriteSecurityInfoToRegistry then stores the type, the selection method and
 * RequestDispatcher.clientID, plus DpApiValue for user-consent entries.
 */
using Evritra.CertificateValidation;
using Microsoft.Win32;
using System;

namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// A plain data holder; FileSecurityAgent sets Type and reads Type, SelectApplicationMethod and
    /// DpApiValue from it.
    /// </summary>
    public class SecurityInfo
    {
        private SecurtityType _type;
        private string _signatureName;
        private byte[] _SHA256HashValue;
        private byte[] _dpApiValue;
        private SelectApplicationMethod _selectApplicationMethod;

        public SecurtityType Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public string SignatureName
        {
            get
            {
                return _signatureName;
            }

            set
            {
                _signatureName = value;
            }
        }

        public byte[] SHA256HashValue
        {
            get
            {
                return _SHA256HashValue;
            }

            set
            {
                _SHA256HashValue = value;
            }
        }

        public byte[] DpApiValue
        {
            get
            {
                return _dpApiValue;
            }

            set
            {
                _dpApiValue = value;
            }
        }

        public SelectApplicationMethod SelectApplicationMethod
        {
            get
            {
                return _selectApplicationMethod;
            }

            set
            {
                _selectApplicationMethod = value;
            }
        }
    }

    /// <summary>
    /// Do security validation for input file
    /// </summary>
    internal class FileSecurityAgent
    {
        readonly string ValidationTypeKey = "ValidationType";
        readonly string SelectApplicationMethod = "SelectApplicationMethod";
        readonly string ClientID = "ClientID";
        readonly string ValidationInfo = "ValidationInfo";
        /// <summary>
        /// Get security information from input file
        /// </summary>
        /// <param name="filePath">input file path</param>
        /// <returns>secrity information</returns>
        public bool GetSecurityInfoFromFile(string filePath, ref SecurityInfo securityInfo)
        {
            // result stays true when the signature check fails, and only Type is left as the
            // caller set it, so callers must look at Type, not the return value, to learn whether
            // the file passed.
            bool result = true;
            try
            {
                bool isSignaturePass = CVlibrary(filePath);
                if (isSignaturePass)
                {
                    securityInfo.Type = SecurtityType.DigitalSignature;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Write security information to specific registry
        /// </summary>
        /// <param name="securityInfo">input security infomation</param>
        /// <returns></returns>
        public bool WriteSecurityInfoToRegistry(ref RegistryKey key, SecurityInfo securityInfo)
        {
            // Always returns true, and a null key means nothing is written. Type is cast to int
            // before writing. ValidationInfo is written only for UserConsent, so for other types
            // any ValidationInfo already under the key is left in place.
            bool ret = true;
            if (key != null)
            {
                key.SetValue(ValidationTypeKey, (int)securityInfo.Type);
                key.SetValue(SelectApplicationMethod, securityInfo.SelectApplicationMethod);
                key.SetValue(ClientID, RequestDispatcher.clientID);
                if (securityInfo.Type == SecurtityType.UserConsent)
                {
                    key.SetValue(ValidationInfo, securityInfo.DpApiValue);
                }
                
            }

            return ret;
        }

        /// <summary>
        /// Returns true if the file itself is Trusted or ValidBaseline, or else if any catalog
        /// listed by IsCatalogSigned has one of those statuses. Any exception gives false. Example:
        /// an untrusted file listed in two catalogs, the second of them Trusted, returns true on
        /// the second pass of the loop.
        /// </summary>
        public bool CVlibrary(string filePath)
        {
            try
            {
                TrustStatus fileStatus = FileValidator.GetTrustStatus(filePath);
                string[] catalogs;
                // The catalog list is fetched before the file's own status is tested, so an
                // exception here gives false even for a file that is itself trusted.
                FileValidator.IsCatalogSigned(@filePath, out catalogs);
                if (fileStatus == TrustStatus.Trusted || TrustStatus.ValidBaseline == fileStatus)
                    return true;

                foreach (string catalog in catalogs)
                {
                    TrustStatus catalogStatus = FileValidator.GetTrustStatus(catalog);
                    if (catalogStatus == TrustStatus.Trusted || TrustStatus.ValidBaseline == catalogStatus)
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }


        }

    }
}
