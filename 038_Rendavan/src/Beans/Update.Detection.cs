using System;
using Newtonsoft.Json;

namespace Rendavan.Beans
{
    /// <summary>
    /// The detection side of an update: its rules run through the GUR.
    /// </summary>
    public partial class Update
    {
        [NonSerialized]
        private UpdateDetector detector;

        /// <summary>
        /// Detection results and coreq links; made on first use.
        /// </summary>
        [JsonIgnore]
        public UpdateDetector Detector
        {
            get
            {
                if (detector == null)
                {
                    detector = new UpdateDetector(this);
                }
                return detector;
            }
        }

        public void LoadUpdateCoreqs()
        {
            Detector.LoadCoreqs();
        }

        public void LoadUpdateDetector(bool afterInstall)
        {
            Detector.Detect(afterInstall);
        }

        /// <summary>
        /// The installed version that the package's DetectVersion finds, or "".
        /// </summary>
        public string GetDetectVersion()
        {
            return Detector.GetInstalledVersion();
        }

        /// <summary>
        /// A copy of the update's values; the package descriptor is shared, the detection is not.
        /// </summary>
        public Update CloneUpdate()
        {
            Update copy = (Update)MemberwiseClone();
            copy.detector = null;
            return copy;
        }
    }
}
