/*
 * Controls a smart antenna through the SESmartAntenna native library, choosing its x64 or x86
 * build by Environment.Is64BitProcess and calling it through static delegates. The single instance
 * is built lazily on the first GetInstance call; it registers a native log callback that raises
 * EventLogChanged and then asks for the antenna ability. When the ability is 1, a background task
 * restores the on or off state saved under SAStatus in the local machine registry. On enable, it
 * also requests keep-alive and marks the agent initialised. SetSmartAntennaStatus applies a state
 * to the device and then saves it, so the next start restores it.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.Addin;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SmartAntennaAgent
    {
        #region delegate method

        /// <summary>
        /// Only this delegate is marked cdecl, because it is the one handed to native code to be
        /// called back; the other delegate types just point at the imported functions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleLogCallback(string log);
        public delegate int DelSWRegisterLogCallback(DeleLogCallback callback);
        public delegate int DelSAGetAbility();
        public delegate int DelSAGetSmartAntennaStatus(ref int status, ref int mode, ref int signal1, ref int signal2, ref int signal3, ref int signal4);
        public delegate int DelSetSmartAntennaStatus(int status);

        #endregion

        #region Const

        private const string SmartAntennaRegPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartDisplayAddin\SmartAntenna";
        const string StatusKey = @"SAStatus";
        private const string NativeDllName86 = "x86\\SESmartAntenna.dll";
        private const string NativeDllName64 = "x64\\SESmartAntenna.dll";

        #endregion

        #region SE dll Export Method

        /// <summary>
        /// Each export is imported twice under the same entry point, once per DLL folder, and the
        /// library is looked up in the assembly directory.
        /// </summary>
        [DllImport(NativeDllName64, EntryPoint = "SARegisterLogCallback"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SARegisterLogCallback64(DeleLogCallback callback);
        [DllImport(NativeDllName86, EntryPoint = "SARegisterLogCallback"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SARegisterLogCallback86(DeleLogCallback callback);


        [DllImport(NativeDllName64, EntryPoint = "GetAbility"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SAGetAbility64();
        [DllImport(NativeDllName86, EntryPoint = "GetAbility"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SAGetAbility86();


        [DllImport(NativeDllName64, EntryPoint = "GetSmartAntennaStatus"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SAGetSmartAntennaStatus64(ref int status, ref int mode, ref int signal1, ref int signal2, ref int signal3, ref int signal4);
        [DllImport(NativeDllName86, EntryPoint = "GetSmartAntennaStatus"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SAGetSmartAntennaStatus86(ref int status, ref int mode, ref int signal1, ref int signal2, ref int signal3, ref int signal4);


        [DllImport(NativeDllName64, EntryPoint = "SetSmartAntennaStatus"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SASetSmartAntennaStatus64(int status);
        [DllImport(NativeDllName86, EntryPoint = "SetSmartAntennaStatus"), DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern int SASetSmartAntennaStatus86(int status);

        #endregion
        #region SE_dll Method Handle
        /// <summary>
        /// The 64-bit or 32-bit choice is made once, when the type is initialised, and all later
        /// native calls go through these delegates.
        /// </summary>
        static readonly DelSWRegisterLogCallback SWRegisterLogCallback = Environment.Is64BitProcess ? new DelSWRegisterLogCallback(SARegisterLogCallback64) : new DelSWRegisterLogCallback(SARegisterLogCallback86);
        static readonly DelSAGetAbility SAGetAbility = Environment.Is64BitProcess ? new DelSAGetAbility(SAGetAbility64) : new DelSAGetAbility(SAGetAbility86);
        static readonly DelSAGetSmartAntennaStatus SAGetSmartAntennaStatus = Environment.Is64BitProcess ? new DelSAGetSmartAntennaStatus(SAGetSmartAntennaStatus64) : new DelSAGetSmartAntennaStatus(SAGetSmartAntennaStatus86);
        static readonly DelSetSmartAntennaStatus SASetSmartAntennaStatus = Environment.Is64BitProcess ? new DelSetSmartAntennaStatus(SASetSmartAntennaStatus64) : new DelSetSmartAntennaStatus(SASetSmartAntennaStatus86);

        #endregion

        #region Event
        /// <summary>
        /// The event is static. Each native log line is passed to every subscriber, and with no
        /// subscribers the line is dropped.
        /// </summary>
        public static event DeleLogCallback EventLogChanged;    //Log回调
        #endregion

        #region public method

        public static SmartAntennaAgent GetInstance()
        {
            // Lazy runs in its default thread-safe mode, so concurrent first calls still run the
            // constructor, and with it Initialize, only once.
            return _instance.Value;
        }

        public void GetSmartAntennaStatus(ref int status, ref int mode, ref int signal1, ref int signal2, ref int signal3, ref int signal4)
        {
            // The six ref arguments go to the native call, which fills in the state, mode and four
            // signal values.
            SAGetSmartAntennaStatus(ref status, ref mode, ref signal1, ref signal2, ref signal3, ref signal4);
        }

        public void GetSmartAntennaAbility(ref int ability)
        {
            int ret = SAGetAbility();
            // Any non-zero native result counts as supported; for example, 2 gives ability 1.
            // Initialize, by contrast, starts its background setup only for exactly 1.
            if(ret != 0)
            {
                ability = 1;
                Logger.Info("get sa ability = 1");
            }
            else
            {
                ability = 0;
                Logger.Info("get sa ability = 0");
            }
        }

        public void SetSmartAntennaStatus(int status)
        {
            // The device is set first and the registry second. The stored value is what Initialize
            // reads at the next start, and a registry failure is logged without undoing the device
            // change.
            SASetSmartAntennaStatus(status);
            UpdateReg(status);
        }

        public bool InitStatus()
        {
            // This becomes true only in the background task, after a saved non-zero status has
            // been applied. It reads false just after construction, when the antenna is saved as
            // off, and when the ability is not 1.
            return _isInited;
        }
        public int GetSmartAntennaUIStatus()
        {
            Logger.Info("get smartantenna UI status begin");
            int state = 0;
            try
            {
                using (RegistryKey SubKey = Registry.LocalMachine.OpenSubKey(SmartAntennaRegPath))
                {
                    if (SubKey != null)
                    {
                        // A missing key or value leaves state at 0. A value that is not an int
                        // makes the cast throw, which is caught and also yields 0.
                        state = (int)SubKey.GetValue(StatusKey, state);
                        Logger.Info($"get smart antenna = {state}");
                        SubKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("get reg value failed:" + ex.Message);
            }

            return state;
        }
        #endregion
        #region private method Imp
        private static void DeleLogCallback_IMP(string wlog)
        {
            // The null check lets native log lines arrive while nobody is subscribed.
            EventLogChanged?.Invoke(wlog);
        }
        private static void TheCallBackImp(IntPtr msgData,int len)
        {
            Logger.Info($" The Call BackImp");
        }
        #endregion

        #region constructor

        static SmartAntennaAgent() { }
        private SmartAntennaAgent()
        {
            // Initialize runs inside the private constructor, so the native log hook and the
            // ability query happen during the first GetInstance call.
            Initialize();
        }
       private void UpdateReg(int state)
        {
            Logger.Info($"update smart antenna status = {state}");

            try
            {
                // CreateSubKey opens the key or creates it if it is absent, so the first save
                // works even before any status has been stored.
                using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(SmartAntennaRegPath))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(StatusKey, state);
                        subKey.Close();
                        Logger.Info("end set regedit for smart antenna.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Info("update reg failed:" + ex.Message);
            }
        }
        private void Initialize()
        {

            // The delegate is kept in a static field so the native library can keep calling it
            // after Initialize returns; GC.KeepAlive below covers only up to its own call.
            deleLogCallbackHand = DeleLogCallback_IMP;
            SWRegisterLogCallback(deleLogCallbackHand);
            GC.KeepAlive(deleLogCallbackHand);  
            int ret = SAGetAbility();
            if (ret == 1)
            {
                Logger.Info("Initialize SmartAntenna success, ability = 1.");

                Task.Run(() =>
                {
                    try
                    {
                        // The task waits 100 ms and then reads the saved status. Any exception is
                        // caught and logged so it does not escape the task.
                        System.Threading.Thread.Sleep(100);
                        var isEnable = GetSmartAntennaUIStatus();
                        // Any non-zero saved value enables the antenna; for example, a stored 2
                        // sends status 1. A saved 0 or a missing value sends 0.
                        if (isEnable != 0)
                        {
                            Logger.Info("SmartAntenna status = 1.");
                            SASetSmartAntennaStatus(1);
                            AddinEnvironment.RequestKeepAlive();
                            Logger.Info("Initialize SmartAntenna success.");
                            _isInited = true;
                        }
                        else
                        {
                            SASetSmartAntennaStatus(0);
                            Logger.Info("SmartAntenna status = 0.");
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Info($"err {ex.Message}");
                    }
                });
            }
            else
                Logger.Info("Initialize SmartAntenna success, ability = 0.");


        }
        #endregion
        #region singleton

        private static readonly Lazy<SmartAntennaAgent> _instance = new Lazy<SmartAntennaAgent>(() => new SmartAntennaAgent());
        #endregion

        private static DeleLogCallback deleLogCallbackHand;
        /// <summary>
        /// This instance field is written by the background task and read by InitStatus.
        /// </summary>
        private bool _isInited;
    }
}
