using System.Resources;
using System.Text;
using System;
using GenericMessagingAddin.Resources;
using System.Reflection;

namespace GenericMessagingAddin
{
    /// <summary>
    /// Singleton that reads the add-in's resource table and decodes the encoded recommendation
    /// texts stored in it.
    /// </summary>
    public class ResourceLoader
    {
        //NOTE: Lazy<T> implementation is Thread safe, so we don't need SyncLock or something
        private static readonly Lazy<ResourceLoader> Instance = new Lazy<ResourceLoader>
            (()=> new ResourceLoader());
        private readonly ResourceManager _resourceManager;

        private ResourceLoader()
        {
            _resourceManager = new ResourceManager("GenericMessagingAddin.Resources.Resources", typeof(Resources.Resources).Assembly);
        }

        public static ResourceLoader GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Fetch the resource dynamic message based on the key
        /// </summary>
        /// <returns> locale message</returns>
        public string GetString(string key)
        {
            return _resourceManager.GetString( key );
        }

        public string GetSLRecsMessage(string key)
        {
            return DecodeSLRecsMsg(GetString(key));
        }

        /// <summary>
        /// Expects two leading digits: the first is the prefix length and the second the suffix
        /// length. For "32" plus 3 prefix characters, a Base64 body and 2 suffix characters, the
        /// first 5 characters and the last 2 are removed before decoding. A missing key or a
        /// non-digit header throws here.
        /// </summary>
        private string DecodeSLRecsMsg(string resourceMsg)
        {
            // Get value index and length
            int valueIndex = int.Parse(resourceMsg.Substring(0, 1));
            int valueLength = int.Parse(resourceMsg.Substring(1, 1));

            //Remove the randomized prefix
            string SLRecsMsg = resourceMsg.Substring(2 + valueIndex);

            //Remove the randomized suffix
            string sanitizedMsg = SLRecsMsg.Substring(0, SLRecsMsg.Length - valueLength);

            // The stripped body must be valid Base64 of UTF-8 text, or FromBase64String throws.
            return Encoding.UTF8.GetString(Convert.FromBase64String(sanitizedMsg));
        }
    }
}
