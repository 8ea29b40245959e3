using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Base of the host objects that raise events in the page: the page adds a function for an
    /// event name, and DispatchEvent calls each function added for that name with the event's
    /// data.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class EventListener
    {
        protected IVantageUiDispatcher uiDispatcher;

        private readonly Dictionary<string, List<object>> _listeners = new Dictionary<string, List<object>>();

        public EventListener(IVantageUiDispatcher dispatcher)
        {
            uiDispatcher = dispatcher;
        }

        /// <summary>
        /// Event names are matched exactly, case included; one function added twice is called
        /// twice.
        /// </summary>
        public void AddEventListener(string eventName, object callback)
        {
            if(string.IsNullOrEmpty(eventName) || callback == null)
            {
                return;
            }

            lock(_listeners)
            {
                if(!_listeners.TryGetValue(eventName, out var callbacks))
                {
                    callbacks = new List<object>();
                    _listeners[eventName] = callbacks;
                }

                callbacks.Add(callback);
            }
        }

        public void RemoveEventListener(string eventName, object callback)
        {
            if(string.IsNullOrEmpty(eventName))
            {
                return;
            }

            lock(_listeners)
            {
                if(_listeners.TryGetValue(eventName, out var callbacks))
                {
                    callbacks.Remove(callback);
                }
            }
        }

        /// <summary>
        /// A function that fails is logged by COMHelper and does not stop the others.
        /// </summary>
        public void DispatchEvent(string eventName, object data)
        {
            object[] callbacks;
            lock(_listeners)
            {
                if(eventName == null || !_listeners.TryGetValue(eventName, out var list) || list.Count == 0)
                {
                    return;
                }

                callbacks = list.ToArray();
            }

            var comHelper = new COMHelper(uiDispatcher);
            foreach(var callback in callbacks)
            {
                try
                {
                    comHelper.InvokeJsCallBack(callback, data);
                }
                catch(Exception e)
                {
                    LogUtil.Logger.Error("Dispatch event [" + eventName + "] error: " + e.Message);
                }
            }
        }
    }
}
