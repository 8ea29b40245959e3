namespace Evritra.LdeApi.Core.Models
{
    /// <summary>
    /// Holds the single switch for whether the log is saved.
    /// </summary>
    public class LogConfig 
    {

        /// <summary>
        /// Gets or sets a value indicating whether is save the log
        /// </summary>
        public bool isSaveLog { get; set; }

    }

}
