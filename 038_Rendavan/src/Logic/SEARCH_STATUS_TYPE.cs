/// <summary>
/// Search state reported to the plugin.
/// </summary>
public enum SEARCH_STATUS_TYPE
{
    Searching,
    SearchComplete
}
