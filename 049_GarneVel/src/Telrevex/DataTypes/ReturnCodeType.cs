using Telrevex.XmlPackageProcessor.Contents.CCExitCodes;
using Telrevex.XmlPackageProcessor.Contents.Installer;
using Rendavan.Logic.ProgressThread;
using Telrevex.Logging;
using Telrevex.GeneralUtility;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.WmiUtil;
using Rendavan.Reporting;
using static Rendavan.Reporting.FinishedStatus;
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
