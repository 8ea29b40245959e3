using System;
using System.IO;
using Evritra.VantageService.Utilities;
using Telrevex.FileDownloader;
using Telrevex.UNCObject;

namespace Telrevex.UNC_Authenticator
{
    /// <summary>
    /// Runs share actions (existence checks, copies) on behalf of the caller and keeps the answer of
    /// the last one in Current.
    /// </summary>
    public class Connector
    {
        public object Current { get; private set; }

        public void DoEvent(UNCAction action, string path)
        {
            GeneralStatus status = new GeneralStatus();
            try
            {
                switch (action)
                {
                    case UNCAction.IsFileExist:
                        status.IsSuccess = File.Exists(path);
                        break;
                    case UNCAction.IsFolderExist:
                    case UNCAction.GET_UNC_STATUS:
                    case UNCAction.EXIST:
                    case UNCAction.CONNECT:
                    case UNCAction.Connect:
                    case UNCAction.MapTo:
                        status.IsSuccess = Directory.Exists(path);
                        break;
                    default:
                        status.Message = "Action not supported: " + action;
                        break;
                }
            }
            catch (Exception e)
            {
                status.Message = e.Message;
            }
            Current = status;
        }

        public void DoEventDownloadBean(FileToDownloadBean bean, ref bool cancelled, downloadingDelegate progress = null)
        {
            UNCObject.DownloadStatus status = new UNCObject.DownloadStatus();
            try
            {
                if (!cancelled)
                {
                    string dir = Path.GetDirectoryName(bean.LocalPath);
                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);
                    File.Copy(bean.ServerPath, bean.LocalPath, true);
                    status.DownloadSize = new FileInfo(bean.LocalPath).Length;
                    status.IsSuccess = true;
                    progress?.Invoke(status.DownloadSize);
                }
            }
            catch (Exception e)
            {
                status.Message = e.Message;
                LogUtil.Logger.Error("connector copy of " + bean.ServerPath + " failed: " + e.Message);
            }
            Current = status;
        }
    }
}
