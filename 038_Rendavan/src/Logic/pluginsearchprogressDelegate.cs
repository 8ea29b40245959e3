/// <summary>
/// The plugin's search progress callback.
/// </summary>
public delegate void pluginsearchprogressDelegate(SEARCH_PROGRESS_INFO info);
