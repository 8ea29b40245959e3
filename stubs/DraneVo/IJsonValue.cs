// Stand-in for the Windows Runtime type Windows.Data.Json.IJsonValue (Windows only), used by 028_DraneVo.
// A JSON value of the page metrics; Stringify gives its JSON text.
namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        JsonValueType ValueType { get; }
        string Stringify();
        string GetString();
    }
}
