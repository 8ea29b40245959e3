// Stand-in for the Windows Runtime type Windows.Foundation.TypedEventHandler<TSender, TResult> (Windows only), used by 028_DraneVo.
// 
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
