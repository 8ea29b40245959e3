namespace Rendavan.Engine
{
    /// <summary>
    /// Stage of the session task list (UpdateTaskList.xml keeps its name as text). The engine
    /// writes the lower-case names; the add-in also keeps its own stages here.
    /// </summary>
    public enum UpdateTaskStage
    {
        idle,
        checking,
        cmdchecking,
        manualchecking,
        downloading,
        installing,
        None,
        Idle,
        Idel,
        InitState,
        Initialized,
        NotRunning,
        Search,
        SearchStarted,
        SearchTaskStarted,
        SearchAborted,
        CheckedUpdate,
        Download,
        DownloadedUpdate,
        DownloadTaskCompleted,
        Install,
        InstallTaskDownloadStarted,
        InstallTaskErrorConditionsExists,
        InstallTaskCompleted
    }
}
