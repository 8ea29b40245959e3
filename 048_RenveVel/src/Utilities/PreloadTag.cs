/*
 * Lists preload categories; NotExist comes first, so it is the default value.
 */
namespace RenveVel.Utilities
{
    public enum PreloadTag
    {
        NotExist,
        Consumer,
        Commercial,
        BaiYing,
        Others,
    }
}
