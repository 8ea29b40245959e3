/*
 * Binds the x64 build of McSysSecCheck.dll through P/Invoke; the static facade also uses it for
 * every process that isn't ARM64. Each wrapper copies string inputs into BSTRs and frees them
 * after the call. BSTR outputs are turned into managed strings only when the call returns S_OK,
 * and are freed in every case. CheckIfSdkHashCorrect hashes the DLL file beside the assembly and
 * compares it with the stored SHA-256.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using McAfeeSdkApi.Utilities;

namespace McAfeeSdkApi
{
    class McAfeeSdkNativeX64 : AbstractMcAfeeSdkNative
    {
        /// <summary>
        /// The imports and CheckIfSdkHashCorrect share this relative path, so the hashed file sits
        /// at the path the imports name.
        /// </summary>
        private const string McAfeeSdkName = @"SDK\x64\McSysSecCheck.dll";
        /// <summary>
        /// Stored as uppercase hex; the hasher returns lowercase, hence the case-insensitive
        /// comparison.
        /// </summary>
        private const string SdkFileHash256 = "8BD21F7FB37D28B7DC08E2EE48BF6EB78325AE5979BE443FF2DEA6665F8F40CB";

        /// <summary>
        /// All imports use the Cdecl convention and search only the assembly's directory for the
        /// DLL.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetMcAfeeProtectionStatus")]
        private static extern HRESULT GetMcAfeeProtectionStatus(ref IntPtr result);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegisterAppWithMcAfeeOEMKit")]
        private static extern HRESULT RegisterAppWithMcAfeeOEMKit(IntPtr applicationId);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UnregisterAppWithMcAfeeOEMKit")]
        private static extern HRESULT UnregisterAppWithMcAfeeOEMKit(IntPtr applicationId);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "InitSecurityFramework")]
        private static extern HRESULT InitSecurityFramework();

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UninitSecurityFramework")]
        private static extern HRESULT UninitSecurityFramework();

        /// <summary>
        /// Returns protection status and promotion statistics as two separate BSTRs.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetMcAfeeProtectionStatusEx")]
        private static extern HRESULT GetMcAfeeProtectionStatusEx(ref IntPtr pbstrMcAfeeProtectionStatus,
            ref IntPtr pbstrMcAfeePromotionStatistics);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CapabilityCheck")]
        private static extern HRESULT CapabilityCheck(ref IntPtr pbstrMcAfeeSupportedAPIs);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenWSSInContext")]
        private static extern HRESULT OpenWSSInContext(IntPtr pbstrWSSContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport(McAfeeSdkName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LaunchMcAfeeBuy")]
        private static extern HRESULT LaunchMcAfeeBuy();

        public override HRESULT RegisterMcAfeeService(string appId)
        {
            // The BSTR copy of the id lives only for the duration of the native call and is freed
            // straight after.
            var appIdPtr = Marshal.StringToBSTR(appId);
            var hr = RegisterAppWithMcAfeeOEMKit(appIdPtr);
            Marshal.FreeBSTR(appIdPtr);
            return hr;
        }

        public override HRESULT InitializeService()
        {
            return InitSecurityFramework();
        }

        public override HRESULT UnInitializeService()
        {
            return UninitSecurityFramework();
        }

        public override HRESULT UnRegisterMcAfeeService(string appId)
        {
            var appIdPtr = Marshal.StringToBSTR(appId);
            var hr = UnregisterAppWithMcAfeeOEMKit(appIdPtr);
            Marshal.FreeBSTR(appIdPtr);
            return hr;
        }

        public override HRESULT GetMcAfeeProtectionStatusPhase2(ref string strResult)
        {
            IntPtr result = IntPtr.Zero;
            IntPtr promotionResult = IntPtr.Zero;
            var hr = GetMcAfeeProtectionStatusEx(ref result, ref promotionResult);
            // The managed string is built only on S_OK; any other code, S_FALSE included, leaves
            // strResult unchanged.
            if (hr == HRESULT.S_OK)
                strResult = Marshal.PtrToStringBSTR(result);
            // Promotion statistics are discarded unread. Both pointers are freed on every path,
            // and freeing one still at IntPtr.Zero does nothing.
            Marshal.FreeBSTR(promotionResult);
            Marshal.FreeBSTR(result);
            return hr;
        }

        public override HRESULT GetMcAfeeProtectionStatusPhase1(ref string strResult)
        {
            IntPtr result = IntPtr.Zero;
            var hr = GetMcAfeeProtectionStatus(ref result);
            if (hr == HRESULT.S_OK)
                strResult = Marshal.PtrToStringBSTR(result);
            Marshal.FreeBSTR(result);
            return hr;
        }

        public override HRESULT OpenWSSInContextCall(string contextParam)
        {
            // An empty BSTR replaces null so the native side never gets a null context pointer.
            if (string.IsNullOrEmpty(contextParam))
            {
                contextParam = "";
            }
            var contextParamPtr = Marshal.StringToBSTR(contextParam);
            var hr = OpenWSSInContext(contextParamPtr);
            Marshal.FreeBSTR(contextParamPtr);
            return hr;
        }

        public override HRESULT LaunchMcAfeeBuyCall()
        {
            return LaunchMcAfeeBuy();
        }

        public override HRESULT CapabilityCheckCall(ref string strResult)
        {
            IntPtr result = IntPtr.Zero;
            var hr = CapabilityCheck(ref result);
            // Same pattern as the status calls: the capability XML is copied only on S_OK and the
            // BSTR is freed regardless.
            if (hr == HRESULT.S_OK)
                strResult = Marshal.PtrToStringBSTR(result);
            Marshal.FreeBSTR(result);
            return hr;
        }

        public override bool CheckIfSdkHashCorrect()
        {
            // Resolves to the executing assembly's folder joined with SDK\x64\McSysSecCheck.dll.
            string sdkFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), McAfeeSdkName);
            // An empty string here means hashing failed, and it compares unequal to the constant.
            string hashResult = HashCalculator.GetSha256OfFile(sdkFilePath);
            string expectedHashResult = SdkFileHash256;
            // Ignores case so the lowercase digest and the uppercase constant can match; any other
            // difference returns false.
            return string.Equals(hashResult, expectedHashResult, StringComparison.OrdinalIgnoreCase);
        }
    }
}
