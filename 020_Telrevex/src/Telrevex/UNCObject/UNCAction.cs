/*
 * UNC action codes numbered implicitly from 0; Connect (0) and CONNECT (12) are distinct values.
 */
namespace Telrevex.UNCObject
{
    public enum UNCAction
    {
        Connect,
        DownloadBean,
        DownloadFile,
        IsFileExist,
        IsFolderExist,
        GetFilesInFolder,
        GetSubFolder,
        QueryFile,
        LaunchIE,
        None,
        GET_UNC_STATUS,
        MapTo,
        CONNECT,
        EXIST
    }
}
