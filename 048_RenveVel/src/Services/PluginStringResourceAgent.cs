/*
 * Resolves localized strings from an XML mapping resource embedded in the plugin assembly. The
 * constructor loads and deserializes that resource once into _data, and GetString searches its
 * localization list by id through a culture fallback chain. If the resource is missing or cannot
 * be parsed, _data stays null and every lookup returns an empty string instead of throwing.
 */
using RenveVel.Model;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Threading;

namespace RenveVel.Services
{
    public class PluginStringResourceAgent : IStringResourceAgent
    {
        /// <summary>
        /// Holds the deserialized mappings; null after a failed load, which GetString treats as
        /// having no entries.
        /// </summary>
        private PluginXmlData _data;

        public PluginStringResourceAgent()
        {
            XmlDocument doc = new XmlDocument();
            // Keeps whitespace nodes, so the InnerXml handed to the deserializer carries text
            // values unchanged.
            doc.PreserveWhitespace = true;
            var asm = Assembly.GetExecutingAssembly();
            // The name is the assembly's simple name, a dot, then the configured data name; a null
            // stream means no resource matched and is handled below.
            var stream = asm.GetManifestResourceStream(asm.GetName().Name + "." + PluginConstants.Get.PluginXmlDataName);
            try
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Could not find embedded mappings resource file.", PluginConstants.Get.PluginXmlDataName);
                }
                doc.Load(stream);
                _data = Serialization<PluginXmlData>.FromXml(doc.InnerXml);
            }
            catch (Exception ex)
            {
                // Any load or parse failure is swallowed so construction never throws; later
                // lookups then return empty strings.
                _data = null;
                LogUtil.Logger.Warn($"Exception:{ex.Message}. Exception throwed while parsing embedded mappings resource");
            }
            finally
            {
                stream?.Dispose();
            }
        }

        public string GetString(string id, System.Globalization.CultureInfo ci)
        {
            string value = string.Empty;

            if (_data != null)
            {
                // Ids match ignoring case; duplicates are kept, and at each step below the first
                // match in list order wins.
                Text[] texts = _data.Resources.LocalizationList.ToList().FindAll(x => (x.Id.Equals(id, StringComparison.OrdinalIgnoreCase))).ToArray();

                if (texts.Count() > 0)
                {
                    // Fallback order is the full culture name, then its two-letter language, then
                    // "en"; for de-CH this tries "de-CH", "de", "en".
                    Text[] targetTexts = texts.ToList().FindAll(x => (x.Lang.Equals(ci.Name, StringComparison.OrdinalIgnoreCase))).ToArray();

                    if (targetTexts.Count() > 0)
                    {
                        value = targetTexts[0].Value;
                    }
                    else
                    {
                        targetTexts = texts.ToList().FindAll(x => (x.Lang.Equals(ci.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))).ToArray();

                        if (targetTexts.Count() > 0)
                        {
                            value = targetTexts[0].Value;
                        }
                        else
                        {
                            targetTexts = texts.ToList().FindAll(x => (x.Lang.Equals("en", StringComparison.OrdinalIgnoreCase))).ToArray();

                            if (targetTexts.Count() > 0)
                            {
                                value = targetTexts[0].Value;
                            }
                            else
                            {
                                // A warning is logged only when the id exists but none of the
                                // three languages does; an unknown id returns empty silently.
                                LogUtil.Logger.Warn($"Cannot find resource [{id}@{ci}]!");
                            }
                        }
                    }
                }
            }

            return value;
        }

        public string GetString(string id)
        {
            // Uses the calling thread's UI culture, so results can differ between threads.
            return GetString(id, Thread.CurrentThread.CurrentUICulture);
        }
    }
}
