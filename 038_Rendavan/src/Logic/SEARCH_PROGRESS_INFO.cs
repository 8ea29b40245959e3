/// <summary>
/// Search progress handed to the plugin's search callback.
/// </summary>
public class SEARCH_PROGRESS_INFO
{
    public SEARCH_STATUS_TYPE SearchStatus;
    public CURRENT_STEP_TYPE CurrentStep;
    public int Percentage;
}
