/*
 * Holds process-wide BITS state: a cached registry policy switch, an availability flag and the
 * HRESULT of the last failure. Setting IsBitsAvailable writes all of it to a JSON file under the
 * common application data folder. LoadAndDelete reads that file once and removes it, falling back
 * to defaults when the file is absent.
 */
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json;
using Vanara.PInvoke;
using System;
using System.IO;

namespace Common.telrevex_filedownloader
{
    public static class BitsStateManager
    {
        /// <summary>
        /// Replace this through SetRegistryHelper before IsBitsDownloadEnable is first read,
        /// because the result is cached after that.
        /// </summary>
        private static IRegistryQuery _registryHelper = new RegistryHelper();
        public static void SetRegistryHelper(IRegistryQuery registryHelper)
        {
            _registryHelper = registryHelper;
        }
        private static readonly string BITSStateFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Evritra\\Vantage\\AddinData\\EvritraSystemUpdateAddin\\session",
            "bits_state.json");
        private static bool? _IsBitsDownloadEnable;

        public static bool IsBitsDownloadEnable
        {
            get
            {
                // Read once and cached; only the string "1" enables it, and a missing value or any
                // other string gives false.
                if (_IsBitsDownloadEnable == null)
                {
                    string sharedFolderState = _registryHelper.QueryValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Evritra\\Commercial Vantage", "BITSEnabled", !Environment.Is64BitOperatingSystem);
                    _IsBitsDownloadEnable = (sharedFolderState != null && sharedFolderState.Equals("1"));
                }
                return (bool)_IsBitsDownloadEnable;
            }
        }

        private static bool _IsBitsAvailable = true;
        public static bool IsBitsAvailable
        {
            get => _IsBitsAvailable;
            // Every assignment rewrites the state file, even when the value is unchanged.
            set
            {
                _IsBitsAvailable = value;
                Save();                
            }
        }

        private static HRESULT _hresult;
        /// <summary>
        /// Write-only and read only by Save, so it must be set before IsBitsAvailable for the file
        /// to carry it.
        /// </summary>
        public static HRESULT Hresult
        {
            set => _hresult = value;
        }

        /// <summary>
        /// Any failure, such as a missing session folder, is swallowed, and the in-memory flag has
        /// already changed by then.
        /// </summary>
        private static void Save()
        {
            try
            {               
                BitsState state = new BitsState
                {
                    IsBitsAvailable = IsBitsAvailable,
                    IsBitsDownloadEnable = IsBitsDownloadEnable,
                    FacilityCode = (int)_hresult.Facility,
                    ErrorCode = _hresult.Code
                };
                string json = JsonConvert.SerializeObject(state, Formatting.Indented);
                File.WriteAllText(BITSStateFilePath, json);
            }
            catch { }
        }

        public static BitsState LoadAndDelete()
        {
            if (File.Exists(BITSStateFilePath))
            {
                string json = File.ReadAllText(BITSStateFilePath);
                // The file is deleted before parsing, so malformed JSON throws and the file is
                // gone either way.
                File.Delete(BITSStateFilePath);                
                return JsonConvert.DeserializeObject<BitsState>(json);
            }
            else
            {
                // With no file, BITS counts as available and both error fields are zero.
                return new BitsState
                {
                    IsBitsAvailable = true,
                    IsBitsDownloadEnable = IsBitsDownloadEnable,
                    FacilityCode = 0,
                    ErrorCode = 0
                };
            }
        }

        /// <summary>
        /// Does not restore the registry helper or touch the state file.
        /// </summary>
        public static void ResetForTests()
        {
            _IsBitsDownloadEnable = null;
            _IsBitsAvailable = true;
            _hresult = default;
        }
    }

    public class BitsState
    {
        public bool IsBitsAvailable { get; set; }
        public bool IsBitsDownloadEnable { get; set; }
        public int FacilityCode { get; set; }
        public int ErrorCode { get; set; }       
    }
}
