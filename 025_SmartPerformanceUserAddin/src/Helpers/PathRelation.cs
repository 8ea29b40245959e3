/*
 * Names how two paths relate: equal, inclusion, or either one.
 */
using SmartPerformanceUserAddin.Service;
using Windows.System.UserProfile;

namespace SmartPerformanceUserAddin.Helpers
{
    public enum PathRelation
    {
        Equal,
        Include,
        EqualOrInclude,
    }
}
