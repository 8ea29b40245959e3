// Stand-in for the Windows Runtime type Windows.Services.Store.StoreContext (Windows only), used by 028_DraneVo.
// No Store exists here.
namespace Windows.Services.Store
{
    public sealed class StoreContext
    {
        public static StoreContext GetDefault() => new StoreContext();
    }
}
