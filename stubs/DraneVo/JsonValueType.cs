// Stand-in for the Windows Runtime type Windows.Data.Json.JsonValueType (Windows only), used by 028_DraneVo.
// 
namespace Windows.Data.Json
{
    public enum JsonValueType { Null, Boolean, Number, String, Array, Object }
}
