/*
 * Answers whether a language and geography pair is allowed, using the
 * "ValidLangGeoCombinationsInCMS" cloud setting read once by the lazily created singleton. The
 * setting maps each language to a list of allowed geographies. When the map could not be loaded,
 * or a check throws, the answer defaults to true. Only an unknown language, or a known language
 * without that geography, gives false.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Utilities
{
    public class CmsValidCombinationHepler
    {
        /// <summary>
        /// Stays null when the setting is missing, blank or fails to parse.
        /// </summary>
        private ValidCombination _validCombination;

        private CmsValidCombinationHepler()
        {
            try
            {
                if (AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("GenericMessagingAddin"); // for SYSTEM
                }
                if (AddinEnvironment.CloudSettings != null)
                {
                    var validCombiStr = AddinEnvironment.CloudSettings["ValidLangGeoCombinationsInCMS"];
                    if (!string.IsNullOrWhiteSpace(validCombiStr))
                    {
                        _validCombination = ValidCombination.FromJson(validCombiStr);
                        if(_validCombination != null && _validCombination.ValidCombinations != null)
                            LogUtil.Logger.Info(string.Format($"Valid combinations count: {_validCombination.ValidCombinations.Keys.Count}"));
                        else
                            LogUtil.Logger.Warn(string.Format($"Valid combinations are null or empty."));
                    }
                    else
                    {
                        LogUtil.Logger.Warn(string.Format($"No valid combinations found in cloud settings."));
                    }
                }
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error(@"Exception while initializing CmsValidCombinationHepler. ErrMsg: " + exc.Message);
            }
        }
        
        /// <summary>
        /// Get singleton with lazy initialization
        /// </summary>
        public static CmsValidCombinationHepler GetInstance()
        {
            return Instance.Value;
        }

        public bool IsValidCombination(string lang, string geo)
        {
            try
            {
                // With no map loaded, every pair is accepted.
                if (_validCombination == null || _validCombination.ValidCombinations == null)
                {
                    LogUtil.Logger.Warn("Valid combinations are not initialized or empty.");
                    return true;
                }

                // Language keys match case-sensitively; with {"en":["us","gb"]}, ("en","gb") gives
                // true, ("en","fr") gives false and ("de","us") gives false. A null lang throws,
                // and the catch then returns true.
                if (!_validCombination.ValidCombinations.ContainsKey(lang))
                {
                    LogUtil.Logger.Warn($"Language '{lang}' not found in valid combinations.");
                    return false;
                }

                // IndexOf needs an exact, case-sensitive match of geo; a null list stored under
                // the language throws, and the catch returns true.
                if (_validCombination.ValidCombinations[lang].IndexOf(geo) >= 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error($"Exception while IsValidCombination({lang}, {geo}). ErrMsg: " + exc.Message);
            }

            return true;
        }

        #region Instance creation
        private static readonly Lazy<CmsValidCombinationHepler> Instance =
            new Lazy<CmsValidCombinationHepler>(() => new CmsValidCombinationHepler());
        #endregion

        #region Classes
        private class ValidCombination : Serialization<ValidCombination>
        {
            [JsonProperty("ValidCombinations")]
            public Dictionary<string, List<string>> ValidCombinations { get; private set; }
        }
        #endregion
    }
}
