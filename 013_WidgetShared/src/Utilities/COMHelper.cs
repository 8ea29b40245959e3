using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Runtime.InteropServices;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using INVOKEKIND = System.Runtime.InteropServices.ComTypes.INVOKEKIND;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Calls a script function that the page handed to a host object. Such a function arrives as
    /// a COM IDispatch object; calling it means invoking its default member (DISPID 0) on the
    /// window's thread.
    /// </summary>
    public class COMHelper
    {
        private const int DispIdValue = 0;
        private const short VT_BSTR = 8;
        private const short VT_DISPATCH = 9;
        private const short VT_UNKNOWN = 13;

        private readonly IVantageUiDispatcher _uiDispatcher;

        public COMHelper(IVantageUiDispatcher uiDispatcher)
        {
            _uiDispatcher = uiDispatcher;
        }

        /// <summary>
        /// Returns the HRESULT of the call, 0 when the function ran; a page that passed no
        /// function has nothing to call, and that gives 0 too.
        /// </summary>
        public int InvokeJsCallBack(object callback, params object[] args)
        {
            if(callback == null)
            {
                return 0;
            }

            var result = -1;
            _uiDispatcher.Run(() =>
            {
                result = Invoke((IDispatch)callback, args ?? new object[0]);
            });

            if(result != 0)
            {
                LogUtil.Logger.Error("Invoke js callback failed, HRESULT: 0x" + result.ToString("X8"));
            }

            return result;
        }

        private static int Invoke(IDispatch callback, object[] args)
        {
            // A VARIANT is 16 bytes in a 32-bit process and 24 in a 64-bit one.
            var variantSize = IntPtr.Size == 8 ? 24 : 16;
            var variants = Marshal.AllocCoTaskMem(variantSize * Math.Max(args.Length, 1));
            var filled = 0;
            try
            {
                // IDispatch takes the arguments last first.
                for(; filled < args.Length; filled++)
                {
                    Marshal.GetNativeVariantForObject(args[args.Length - 1 - filled], IntPtr.Add(variants, filled * variantSize));
                }

                var dispParams = new DISPPARAMS
                {
                    cArgs = args.Length,
                    rgvarg = variants,
                    cNamedArgs = 0,
                    rgdispidNamedArgs = IntPtr.Zero
                };
                var iidNull = Guid.Empty;
                return callback.Invoke(DispIdValue, ref iidNull, 0, INVOKEKIND.INVOKE_FUNC, ref dispParams,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                for(var i = 0; i < filled; i++)
                {
                    ClearVariant(IntPtr.Add(variants, i * variantSize));
                }

                Marshal.FreeCoTaskMem(variants);
            }
        }

        /// <summary>
        /// Frees what GetNativeVariantForObject allocated in a VARIANT: a BSTR or an interface
        /// reference; its other kinds hold their value inline.
        /// </summary>
        private static void ClearVariant(IntPtr variant)
        {
            var type = Marshal.ReadInt16(variant);
            var value = Marshal.ReadIntPtr(variant, 8);
            if(value == IntPtr.Zero)
            {
                return;
            }

            if(type == VT_BSTR)
            {
                Marshal.FreeBSTR(value);
            }
            else if(type == VT_DISPATCH || type == VT_UNKNOWN)
            {
                Marshal.Release(value);
            }
        }
    }
}
