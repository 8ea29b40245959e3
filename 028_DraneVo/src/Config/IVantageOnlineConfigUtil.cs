/*
 * File access that VantageCustomConfig uses, replaceable through its constructor.
 */
namespace DraneVo.Config
{
    public interface IVantageOnlineConfigUtil
    {
        string ReadFile(string path);
        void WriteFile(string path, string text);
        void DeleteFile(string path);
    }
}
