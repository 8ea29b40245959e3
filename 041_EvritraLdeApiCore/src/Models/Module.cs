/*
 * A module has an Id, a Name, a loading status (Success by default), an optional error message and
 * the devices it holds. Devices is exposed only as a read-only view.
 */
using Evritra.LdeApi.Core.Enums;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Models
{
    public class Module : ModelCommonProperties
    {
        private List<Device> _devices = new List<Device>();

        public Module(string id, string name, List<Device> devices = null, ModuleLoadingStatus loadingStatus = ModuleLoadingStatus.Success, string loadingErrorMessage = null)
        {
            Id = id;
            Name = name;
            LoadingStatus = loadingStatus;
            LoadingErrorMessage = loadingErrorMessage;
            // Unlike Device, this keeps the caller's list itself rather than a copy, so later
            // changes to that list show through Devices.
            if (devices != null)
            {
                this._devices = devices;
            }
        }

        public IReadOnlyCollection<Device> Devices => _devices.AsReadOnly();
        public ModuleLoadingStatus LoadingStatus { get; set; }
        public string LoadingErrorMessage { get; set; }
    }
}
