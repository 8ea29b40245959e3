namespace Common.telrevex_util
{
    /// <summary>
    /// Registry questions asked by full key path, through SystemContextRegistrySystem.
    /// </summary>
    public static class SystemContextRegistrySystemManager
    {
        public static bool IsKeyPathExsit(string path)
        {
            return new SystemContextRegistrySystem().LoadContainer(path) != null;
        }
    }
}
