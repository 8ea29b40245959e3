using System;
using System.Collections;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Gur;

namespace Rendavan.Beans
{
    /// <summary>
    /// Detection results of one update and its place in the coreq tree: the updates it needs
    /// (CoreqUpdates) and the updates that need it (ChildUpdates).
    /// </summary>
    public class UpdateDetector
    {
        private readonly Update update;
        private Update[] coreqUpdates;
        private Update[] childUpdates = new Update[0];

        public UpdateDetector(Update update)
        {
            this.update = update;
        }

        /// <summary>
        /// The package's DetectInstall rule (or, without one, its unmet dependencies) says the
        /// update is installed.
        /// </summary>
        public bool DetectInstalled { get; private set; }

        /// <summary>
        /// The package's Dependencies rule holds on this system.
        /// </summary>
        public bool DetectDependence { get; private set; }

        /// <summary>
        /// The package's DetectVersion, where it has one, finds the version to update.
        /// </summary>
        public bool DetectCriticalVersion { get; private set; } = true;

        public Update[] CoreqUpdates
        {
            get { return coreqUpdates; }
        }

        public Update[] ChildUpdates
        {
            get { return childUpdates; }
        }

        /// <summary>
        /// Links the update to the updates it names as coreqs among GUR2.CandidateUpdates, and
        /// each of them back to it as a child.
        /// </summary>
        public void LoadCoreqs()
        {
            coreqUpdates = GUR2.GetUpdateCoreqs(update);
            if (coreqUpdates != null)
            {
                foreach (Update coreq in coreqUpdates)
                {
                    coreq.Detector.AddChild(update);
                }
            }
        }

        /// <summary>
        /// Runs the package's rules against the gathered system data; afterInstall uses the data
        /// gathered after an install.
        /// </summary>
        public void Detect(bool afterInstall)
        {
            try
            {
                GUR2 gur = afterInstall ? GUR2.CreateGurAfterInstall(update) : GUR2.CreateGur(update);
                gur.IsAfterInstall = afterInstall;
                string matchedHardwareId = string.Empty;
                DetectInstalled = gur.DetectInstall(ref matchedHardwareId);
                DetectDependence = gur.EvaluateDependencies(true, ref matchedHardwareId, afterInstall);
                if (gur.CoreqUpdates != null)
                {
                    coreqUpdates = gur.CoreqUpdates;
                    foreach (Update coreq in coreqUpdates)
                    {
                        coreq.Detector.AddChild(update);
                    }
                }
                if (update.Package != null && update.Package.DetectVersion != null)
                {
                    bool showFlag = false;
                    DetectCriticalVersion = gur.EvaluateDetectVersion(gur.GetInstalledVersion(ref showFlag));
                }
                if (!string.IsNullOrEmpty(matchedHardwareId))
                {
                    update.HardwareId = matchedHardwareId;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Detection of update " + update.Id + " failed: " + ex.Message);
                DetectInstalled = false;
                DetectDependence = false;
            }
        }

        /// <summary>
        /// The installed version that the package's DetectVersion finds, or "".
        /// </summary>
        public string GetInstalledVersion()
        {
            try
            {
                bool showFlag = false;
                return GUR2.CreateGur(update, false).GetInstalledVersion(ref showFlag);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Reading the installed version of " + update.Id + " failed: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Drops the coreqs that are installed already.
        /// </summary>
        public void RemovedInstalledCoreqs()
        {
            if (coreqUpdates == null)
            {
                return;
            }
            ArrayList remaining = new ArrayList();
            foreach (Update coreq in coreqUpdates)
            {
                if (!coreq.Detector.DetectInstalled)
                {
                    remaining.Add(coreq);
                }
            }
            coreqUpdates = remaining.Count == 0 ? null : remaining.ToArray(typeof(Update)) as Update[];
        }

        private void AddChild(Update child)
        {
            if (Array.IndexOf(childUpdates, child) < 0)
            {
                Update[] children = new Update[childUpdates.Length + 1];
                childUpdates.CopyTo(children, 0);
                children[childUpdates.Length] = child;
                childUpdates = children;
            }
        }
    }
}
