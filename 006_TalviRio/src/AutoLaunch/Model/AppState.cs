/*
 * Holds the single LastRunVersion value that the version provider deserializes from an XML app
 * state file.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Runtime.Serialization;

namespace TalviRio.AutoLaunch.Model
{
    [DataContract(Name = "AppState", Namespace = "")]
    public class AppState
    {
        [DataMember(Name = "LastRunVersion")]
        public string LastRunVersion { set; get; }
    }
}
