using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using Rendavan.Sdk.Event;
using Rendavan.Util;
using Evritra.VantageService.Utilities;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for HelloProcess.
	/// </summary>
	public class HelloProcess : AbstractProcess
	{
        #region Fields
        /// <summary>
        /// This constant is for operating international settings in the Registry.
        /// </summary>
        private const string YES = "YES";
        /// <summary>
        /// Read from HKEY_CURRENT_USER by InternationalValue.
        /// </summary>
        private const string INTERNATIONAL_KEY = @"Control Panel\International";
        private const string SLANGUAGE_VALUE = @"sLanguage";
        private const string PROCESS_NAME = "HelloProcess";
		private const string GROUP_PROCESS_NAME = "HelloGroup";
		private static Rendavan.Environment.EnvironmentManager em = Rendavan.Environment.EnvironmentManager.Instance;
		private bool cancel = false;
		/// <summary>
		/// Drives progress as milestones / TOTAL_MILESTONES; Start sets it to fixed values at
		/// checkpoints.
		/// </summary>
		private int milestones = 0;
		private const int TOTAL_MILESTONES = 13;
        #endregion

        #region Constructors
        /// <summary>
		/// Constructor, which doesn't requires parameters.
		/// </summary>
		public HelloProcess()
		{
		}
        #endregion

        #region API Definition
        /// <summary>
        /// Get the system default language ID.
        /// </summary>
        /// <returns>
        /// The Operation System Language ID.
        /// </returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetSystemDefaultUILanguage", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetSystemDefaultUILanguage();
        
        /// <summary>
        /// Enables an application to retrieve the preferred user interface languages for the current operating system configuration.
        /// The list of languages is ordered by preference level, and conforms to RFC 3066, Tags for the Identification of Languages.
        /// </summary>
        /// <param name="dwFlags">
        /// Flags identifying the language format and the language settings to retrieve.
        /// </param>
        /// <param name="pulNumLanguages">
        /// A pointer to a ULONG variable that receives the number of languages in the list.
        /// </param>
        /// <param name="pwszLanguagesBuffer">
        /// A pointer to either an ANSI or a WCHAR buffer that receives the list of language identifiers (ANSI string),
        /// or the language names (WCHAR string), depending on how dwFlags and currentSetting are set. 
        /// The list is double-null terminated.
        /// To determine the required buffer size, 
        /// set pwszLanguagesBuffer and pcchLanguagesBuffer to NULL and an application can later call this function again 
        /// to perform the requested operation.
        /// </param>
        /// <param name="pcchLanguagesBuffer">
        /// A pointer to a ULONG variable that receives the size, in characters, of the user interface languages buffer, 
        /// including the extra NULL character at the end of the multistring.
        /// </param>
        /// <returns>
        /// A Boolean flag used to identify the result of the invoked method. 
        ///     True: Method has complete normally.
        ///     False: Method has complete abnormally.
        /// </returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetSystemPreferredUILanguages", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern Boolean GetSystemPreferredUILanguages(
             UInt32 dwFlags,
             ref UInt64 pulNumLanguages,
             StringBuilder pwszLanguagesBuffer,
             ref UInt64 pcchLanguagesBuffer
             );
        #endregion

        #region Process Implementation
        /// <summary>
		/// The progress of the hello process, based on the milestones reached.
		/// </summary>
		public override IEvent progress 
		{
			get 
			{
				Rendavan.Sdk.Event.CommonProcessEvent theProgress = new Rendavan.Sdk.Event.CommonProcessEvent();
				theProgress.ProcessName = this.processName;
				theProgress.GroupProcessName = this.GroupProcessName;
				// Exact 100 at the end; otherwise truncated, for example 7 of 13 gives 53.
				if (this.milestones == TOTAL_MILESTONES)
				{
					theProgress.Progress = 100;
					return theProgress;
				}

				theProgress.Progress = (int) (milestones * 1.0 / TOTAL_MILESTONES * 100);
				return theProgress;
			}
		}
		
		/// <summary>
        /// To log the Evritra System Update stage.
		/// </summary>
		public override void PreProcess()
		{
			Rendavan.Util.KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(Rendavan.Util.UpdateSubPhase.ScanInitiated);
		}

		/// <summary>
		/// does nothing.
		/// </summary>
		public override void PostProcess()
		{
		}
		
		/// <summary>
		/// Gathers MTM, OS and language values and stores them in EnvironmentManager for server
		/// queries; throws UserCancelException at any cancel check.
		/// </summary>
		public override void Start()
		{
			IsProcessCancelled();
			milestones++;
			IsProcessCancelled();
			bool exitHello=false;
			// When a properties file is found, the rest is skipped after the WMI check, with
			// progress forced to 100.
			if (!Rendavan.Environment.EnvironmentManager.BOOBEUpdate)
			{
				Boolean bPropFileExists = Rendavan.Environment.EnvironmentManager.CheckForPropertiesFile();
				// Load properties from the test.properties file
				if (bPropFileExists)
				{
					exitHello = true;
					this.milestones = TOTAL_MILESTONES;// To set progress bar 100%.
					LogUtil.Logger.Info("We will return the control since a properties file was found and loaded properly.");
				}
				else
				{
					LogUtil.Logger.Info("The test.properties file was not found, the normal Hello process will continue.");
				}
				IsProcessCancelled();
				LogUtil.Logger.Info("HelloProcess Started");
				milestones++;
				IsProcessCancelled();
				milestones++;
				IsProcessCancelled();
			}
			// Fixed checkpoint so progress is the same whether or not the block above ran.
			milestones = 7;

            //ensure WMI is started.
            try
            {
                // Failures are only logged; later steps go on regardless.
                Tools.EnsureWMIWorking();
            }
            catch (Exception e) 
            {
                //just eat it.
                LogUtil.Logger.Error(e.Message.ToString());
            }

			//if we have a test.properties file lets return immediately.
			if(exitHello) 
			{
                this.milestones = TOTAL_MILESTONES;
                return;
			}

			IsProcessCancelled();
			Rendavan.Egather.EgatherParser egather = null;
			try
			{
				milestones++;
                // Any failure here, cancel included, surfaces as EgatherException.
                egather = Rendavan.Egather.EgatherManager.EgatherMinimal; //Get Egathe Info
				IsProcessCancelled();
			}
			catch (Exception e)
			{
				LogUtil.Logger.Error(e.Message.ToString());
				throw new EgatherException(e.Message);
			}

			string qos = null;
			string qoslang = null;
			string nlsos = null;
			string nlsoslang = null;
			string nlsosnlang = null;
			string mtm = null;
			
			try
			{
				IsProcessCancelled();
				Telrevex.Mapping.MappingParser mapping = null;
				try
				{
					mapping = new Telrevex.Mapping.MappingParser(Rendavan.Environment.EnvironmentManager.MappingInterfacePath);
					milestones++;
				}
				catch (Exception e)
				{
					LogUtil.Logger.Error(e.Message.ToString());
					throw new MappingInterfaceException("Error in the HelloProcess while using the MappingInteface", e);
				}
				Telrevex.Mapping.OSeGatherer os = new Telrevex.Mapping.OSeGatherer();
				try
				{
					//Get eGather OS and MTM
					milestones++;
                    if (egather != null)
					{
                        os.OSTvtia = egather.OS;
                        mtm = egather.MTM;
					}
					LogUtil.Logger.Info("MTM received from eGather: " + (mtm == null?"NULL":mtm));
					// Empty, blank or INVALID MTM values are stored as an empty string; others are
					// upper-cased and trimmed.
					if (mtm == null || mtm.Trim() == string.Empty || mtm.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim() == INVALID_MTM_TEXT)
					{
						mtm = string.Empty;
					}
					else
					{
						mtm = mtm.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim();
					}
				}
				catch (Exception e)
				{
					LogUtil.Logger.Error(e.Message.ToString());
					throw new EgatherException("An error ocurred while accessing the eGather minimal parser properties", e);
				}
                try
                {
                    // Falls back to the ENU mapping when no user language is set or its lookup
                    // throws.
                    if (InternationalValue != null)
                    {
                        qoslang = mapping.Languages[InternationalValue].Quest;
                        nlsoslang = mapping.Languages[InternationalValue].LPS;
                    }
                    else
                    {
                        qoslang = mapping.Languages["ENU"].Quest;
                        nlsoslang = mapping.Languages["ENU"].LPS;
                    }
                }
				catch (Exception e)
				{
					LogUtil.Logger.Error(e.Message.ToString());
                    // If ENU itself is missing this throws to the outer handler, which wraps it as
                    // HelloProcessException.
                    qoslang = mapping.Languages["ENU"].Quest;
                    nlsoslang = mapping.Languages["ENU"].LPS;
				}
				try
				{
					milestones++;
					qos = mapping.OSs[os].OSQuest;
					nlsos = mapping.OSs[os].OSPCDPackSpec;
					nlsosnlang = NativeValue;
				}
				catch (Exception e)
				{
					LogUtil.Logger.Error(e.Message.ToString());
					throw new MappingInterfaceException("Error getting MappingParser properties", e);
				}
			}
			catch (Exception e)
			{
				if (e is UserCancelException)
				{
					throw;
				}
				LogUtil.Logger.Error(e.Message.ToString());
				string egatherOSInfo = string.Empty;
				if (egather != null)
				{
                    if (string.IsNullOrWhiteSpace(egather.OS))
					{
						egatherOSInfo = "OS tag is empty";
					}
					else
					{
                        egatherOSInfo = "OS tag is " + egather.OS;
					}
				}
				throw new HelloProcessException(egatherOSInfo + e.Message);
			}

			milestones = 11;
            IsProcessCancelled();

            if (Rendavan.Util.USBDevInfo.Instance.Refresh())
            {
                LogUtil.Logger.Info("Data to be set in the Environment Manager to use with dock machine type: " + Rendavan.Util.USBDevInfo.Instance.MachineType);
            }

			LogUtil.Logger.Info("Data to be set in the Environment Manager" +
				" to use with Quest: " + System.Environment.NewLine +
				"QOS (Quest OS): " + qos + System.Environment.NewLine +
				"QOSLang (Quest language): " + qoslang + System.Environment.NewLine +
				"MTM: " + mtm);
			try
			{
				milestones++;
				em.QOS = qos;
				em.QOSLang = qoslang;
				em.MTM = mtm;
				em.NLSOS = nlsos;
				em.NLSOSLang = nlsoslang;
				em.NLSOSNLang = nlsosnlang;
                em.DockMachineType = Rendavan.Util.USBDevInfo.Instance.MachineType;

				IsProcessCancelled();
			}
			catch (Exception e)
			{
				// A cancel is passed on as is, not wrapped.
				if (e is UserCancelException)
				{
					throw e;
				}
				LogUtil.Logger.Error(e.Message.ToString());
				throw new HelloProcessException("An error ocurred while setting the Quest values in the Environment Manager", e);
			}
			
			milestones = TOTAL_MILESTONES;
			IsProcessCancelled();
		}
		
		public override void Cancel()
		{
			cancel = true;
		}
		
		/// <summary>
		/// Throws instead of returning, so each call is a cancel checkpoint.
		/// </summary>
		private void IsProcessCancelled()
		{
			if (cancel)
			{
				LogUtil.Logger.Trace("The user cancelled the Hello Process. " + milestones);
				throw new UserCancelException("User cancelled");
			}
		}
		#endregion

		#region Properties

		public override string processName
		{
			get { return PROCESS_NAME; }
		}

		public override string GroupProcessName
		{
			get { return GROUP_PROCESS_NAME; }
		}
        #endregion
        #region Methods

        /// <summary>
        /// Looking for the language setting of the current user.
        /// </summary>
        /// <returns>
        /// The language value of the current user's international settings.
        /// </returns>
        private static String InternationalValue
        {
            get
            {
                String value = null;

                try
                {
                    Common.telrevex_util.RegistryContainer container = new Common.telrevex_util.SystemContextRegistrySystem().LoadContainer(
                        @"HKEY_CURRENT_USER\" + INTERNATIONAL_KEY);

                    if (container != null)
                    {
                        Common.telrevex_util.IContainerValue containerValue = container.GetValue(SLANGUAGE_VALUE);

                        if (containerValue != null)
                        {
                            value = containerValue.GetValueAsString();
                        }
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error("An exception is occured when getting International Language Value, the exception message is: " + e.Message);
                }

                return value;
            }
        }

        /// <summary>
        /// According to the IOS SPEC, it uses this below method to get the right LCID:
        /// 1. Windows XP: GetSystemDefaultUILanguage.
        /// 2. Windows Vista: GetSystemPreferredUILanguages(MUI_LANGUAGE_ID).
        /// 3. Windows 7 and newer: If it's a dual mode system with MUI add-on: 
        /// GetSystemPreferredUILanguages(MUI_LANGUAGE_ID) / for non-WOW64: GetSystemPreferredUILanguages(ALL_LANGUAGE_ID)
        /// </summary>
        /// <returns></returns>
        private static string GetNativeLCID()
        {
            int LCID = 0;

            #region Variable Declaration
            uint dwFlags = 4;

            const uint MUI_MACHINE_LANGUAGE_SETTINGS = 0x0400;
            uint MUI_ALL_LANGUAGE_ID = MUI_MACHINE_LANGUAGE_SETTINGS;

            StringBuilder sb = new StringBuilder(1024);

            UInt64 numberOfLanguage = 0;
            UInt64 bufferSize = 1024;

            string strLCID = string.Empty;
            #endregion

            // Major version below 6 uses GetSystemDefaultUILanguage, keeping the low 16 bits as
            // the language id.
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                strLCID = (GetSystemDefaultUILanguage() & 0xffff).ToString();
                LCID = Int32.Parse(strLCID);

                LogUtil.Logger.Debug("Get Native Language ID successfully, the LCID is:" + strLCID);
            }
            else
            {
                try
                {
                    // Flag 4 together with 0x0400; the buffer text is parsed as a hex number, and
                    // with several languages returned only the first is read because the separator
                    // ends the string.
                    if (GetSystemPreferredUILanguages(dwFlags | MUI_ALL_LANGUAGE_ID, ref numberOfLanguage, sb, ref bufferSize))
                    {
                        strLCID = sb.ToString();
                        LCID = Convert.ToInt32(strLCID, 16);

                        LogUtil.Logger.Debug("Get Native Language ID successfully, the LCID is:" + sb.ToString());
                    }
                    else
                    {
                        LogUtil.Logger.Warn("Get Native Language ID failed, the error code is:" + Marshal.GetLastWin32Error());
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error("An exception is occured when get native lanuage ID, the exception message is: " + e.Message);

                    // Any failure leaves LCID at 0, which is still cast and turned into text
                    // below.
                    LCID = 0;
                }
            }

            // An id not defined in NativeLanguage yields its number as text.
            return ((Telrevex.XmlPackageProcessor.NativeLanguage)LCID).ToString();
        }

        /// <summary>
        /// Getting the native value on the active machine to send it to QUEST server.
        /// </summary>
        /// <returns>
        /// The native value of the locale in which the machine has the OS installed, like zh-cn.
        /// </returns>
        private static string NativeValue
        {
            get
            {
                return HelloProcess.GetNativeLCID();
            }
        }
        /// <summary>
        /// Help to decide if the message to be sent is directed to test probe servers, and add a special header to signal requests from Hello.
        /// </summary>
        private const String HTTP_HELLO_IDENTIFIER = @"RENDAVANWeb/2";

        /// <summary>
        /// This is here to identify the value not known by the WMI wrapper found in the processor.
        /// </summary>
        private const string INVALID_MTM_TEXT = "INVALID";

        private const string UACProcessName = "UACExecuter";

        #endregion
	}
}
