/*
 * Exposes Windows device enumeration, device access state, battery reports and PnP object lookup
 * to script through a COM-visible object. Each query awaits a Windows call, turns the result into
 * JSON and passes that string to the script's callback through a COMHelper built on the inherited
 * uiDispatcher. The two FindAll methods share ExtractInfoFromDevices, which reduces each device to
 * its id and enclosure panel, while the battery and PnP lookups serialize the whole Windows
 * object.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using WidgetShared.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Windows.Devices.Enumeration;
using Windows.Devices.Enumeration.Pnp;
using Windows.Foundation;

namespace DraneVo.InjectionObject.Components
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeviceManager : EventListener
    {
        /// <summary>
        /// Internal, so script can only get an instance from an object that creates and exposes
        /// one, such as VantageAPI.DeviceManager.
        /// </summary>
        internal DeviceManager(IVantageUiDispatcher dispatcher) : base(dispatcher) { }

        public DeviceWrapper CreateFromDeviceClass(int deviceClass)
        {
            // Returns null when Windows gives no access information for the class. The int is cast
            // to DeviceClass without a range check.
            return DeviceWrapper.CreateFromDeviceClass(deviceClass, uiDispatcher);
        }

        public async Task FindAllByDeviceClassAsync(int deviceClass, object resultCallback)
        {
            // If FindAllAsync throws, the exception goes into the returned Task and the callback
            // is never called.
            var devices = await DeviceInformation.FindAllAsync((DeviceClass)deviceClass);
            new COMHelper(uiDispatcher).InvokeJsCallBack(resultCallback, ExtractInfoFromDevices(devices));
        }

        public async Task FindAllBySelectorAsync(string selector, string additionalProperties, object resultCallback)
        {
            DeviceInformationCollection devices = null;

            // Null or empty text selects the overload without extra properties. Otherwise the text
            // must be a JSON array of property names, for example ["a","b"] becomes a two-item
            // list, and malformed JSON throws here before any search runs.
            if (string.IsNullOrEmpty(additionalProperties))
            {
                devices = await DeviceInformation.FindAllAsync(selector);
            }
            else
            {
                var properties = JsonConvert.DeserializeObject<List<string>>(additionalProperties);
                devices = await DeviceInformation.FindAllAsync(selector, properties);
            }

            new COMHelper(uiDispatcher).InvokeJsCallBack(resultCallback, ExtractInfoFromDevices(devices));
        }

        /// <summary>
        /// Runs on a pool thread, and nothing awaits it, so a failure is sent to the callback as a
        /// null report. An unknown id yields a null report, which is serialized as is.
        /// </summary>
        public void BatteryFromIdAsync(string id, object resultCallback)
        {
            // Task.Run is not awaited, so this method returns before the report exists and the
            // callback fires later.
            Task.Run(async () =>
            {
                Windows.Devices.Power.BatteryReport report = null;
                try
                {
                    report = (await Windows.Devices.Power.Battery.FromIdAsync(id))?.GetReport();
                }
                catch (Exception)
                {
                    report = null;
                }
                new COMHelper(uiDispatcher).InvokeJsCallBack(resultCallback, Evritra.VantageService.Utilities.SerializeUtil.SerializeUtil.ToJson(report));
            });
        }

        /// <summary>
        /// requestedProperties must be JSON list text. Failures here are sent to the callback as a
        /// null object.
        /// </summary>
        public void CreatePnpObjectFromIdAsync(int type, string id, string requestedProperties, object resultCallback)
        {
            Task.Run(async () =>
            {
                PnpObject pnpObject = null;
                try
                {
                    var properties = JsonConvert.DeserializeObject<List<string>>(requestedProperties);
                    // The int is cast to PnpObjectType unchecked. Deserialization sits inside the
                    // try, so malformed requestedProperties is caught along with lookup failures.
                    pnpObject = await PnpObject.CreateFromIdAsync((PnpObjectType)type, id, properties);
                }
                catch (Exception)
                {
                    pnpObject = null;
                }
                new COMHelper(uiDispatcher).InvokeJsCallBack(resultCallback, Evritra.VantageService.Utilities.SerializeUtil.SerializeUtil.ToJson(pnpObject));
            });
        }

        /// <summary>
        /// Gives each device as {id, enclosureLocation}, where enclosureLocation is {panel} or null
        /// when Windows reports no location. Two devices give a JSON array of two such objects. A
        /// null collection passes through the ?. operator as null and is serialized as is.
        /// </summary>
        private string ExtractInfoFromDevices(DeviceInformationCollection devices)
        {
            return SerializeUtil.ToJson(
                devices?
                    .Select(x => new
                    {
                        id = x.Id,
                        enclosureLocation = (x.EnclosureLocation == null ? null : new { panel = x.EnclosureLocation.Panel })
                    })
            );
        }
    }
}
