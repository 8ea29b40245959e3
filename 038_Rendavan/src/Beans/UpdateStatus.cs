using System;

namespace Rendavan.Beans
{
    /// <summary>
    /// Where an update stands in the engine's life cycle: found, picked, downloaded, installed,
    /// declined or deferred by the user, and the failure states. Kept by name in the status
    /// database and the update history.
    /// </summary>
    [Serializable]
    public enum UpdateStatus
    {
        NEW,
        PICK_LIST,
        TO_INSTALL,
        DOWNLOADING,
        DOWNLOAD_FAILED,
        INSTALLING,
        INSTALLING_REBOOT,
        INSTALL_PENDING,
        INSTALL_SUCCESSFUL,
        INSTALL_FAILED,
        INSTALL_AFTER_REBOOT,
        INSTALL_PAUSE_CANCEL,
        INSTALL_PAUSE_CANCEL_DEFERRED,
        CANCELED,
        CanceledNoACAdapter,
        DECLINING,
        DECLINED,
        DEFERRED,
        EXPIRED,
        NOT_SUPPORTED,
        // Names the System Update add-in (049) reads.
        InstallSuccessAndWaitingForReboot,
        RollbackSuccess,
        UPDATE_INSTALL,
        UPDATE_DEPENDENT_SUCCESS,
        // The add-in's names of the engine's states.
        AVAILABLE = PICK_LIST,
        INSTALLED = INSTALL_SUCCESSFUL,
        DWNLDERR = DOWNLOAD_FAILED,
        SVCERR = INSTALL_FAILED
    }
}
