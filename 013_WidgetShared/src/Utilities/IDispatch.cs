/*
 * Managed declaration of the COM IDispatch interface under its standard IID. Because it is
 * declared as IUnknown-based, these four methods map in declaration order onto the vtable slots
 * after IUnknown, so their order must not change.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace WidgetShared.Utilities
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity, ComImport,
     Guid("00020400-0000-0000-C000-000000000046")]
    public interface IDispatch
    {
        [SecurityCritical]
        void GetTypeInfoCount(out uint pctInfo);

        [SecurityCritical]
        void GetTypeInfo(uint iTInfo, int lcid, out IntPtr info);

        /// <summary>
        /// SizeParamIndex 2 points at cNames, which sizes both the names array and the returned
        /// dispId array.
        /// </summary>
        [SecurityCritical]
        void GetIDsOfNames(
            ref Guid iid,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)]
            string[] names,
            uint cNames,
            int lcid,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)]
            int[] dispId);

        /// <summary>
        /// PreserveSig hands back the HRESULT as an int instead of throwing.
        /// </summary>
        [SecurityCritical]
        [PreserveSig]
        int Invoke(int dispIdMember, ref Guid riid, int lcid, System.Runtime.InteropServices.ComTypes.INVOKEKIND flags, ref System.Runtime.InteropServices.ComTypes.DISPPARAMS dispParams,
                   IntPtr varResult, IntPtr exceptionInfo, IntPtr argErr);
    }
}
