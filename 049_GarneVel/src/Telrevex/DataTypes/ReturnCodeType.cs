/*
 * Two-valued outcome code; by declaration order Success is 0 and Fail is 1.
 */
using static Rendavan.Logic.ProgressThread;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.LogUtil;
using Telrevex.Util.Enum;
using System.Windows.Forms;

namespace Telrevex.DataTypes
{
    public enum ReturnCodeType
    {
        Success,
        Fail
    }
}
