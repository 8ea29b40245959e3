/*
 * Callback that receives a folder name.
 */
namespace Telrevex.Helpcenter.LocalRepository
{
    public delegate void searchingFolderDelegate(string folderName);
}
