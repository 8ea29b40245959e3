/// <summary>
/// The plugin's download-and-install progress callback.
/// </summary>
public delegate void plugindownloadandinstallprogressDelegate(DOWNLOAD_AND_INSTALL_PROGRESS_INFO info);
