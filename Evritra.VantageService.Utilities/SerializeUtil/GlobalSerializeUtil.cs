/// <summary>
/// Callers write SerializeUtil.Serialization&lt;T&gt; and SerializeUtil.ToJson with only
/// "using Evritra.VantageService.Utilities;", naming SerializeUtil as a class, while others import
/// Evritra.VantageService.Utilities.SerializeUtil as a namespace. C# can't hold a class and a
/// namespace of one name side by side, so the class form stands at the root, where every caller
/// reaches it; it hands on to the same serializer.
/// </summary>
public static class SerializeUtil
{
    public static string ToJson(object value)
    {
        return Evritra.VantageService.Utilities.SerializeUtil.SerializeUtil.ToJson(value);
    }

    public class Serialization<T> : Evritra.VantageService.Utilities.SerializeUtil.Serialization<T>
    {
    }
}
