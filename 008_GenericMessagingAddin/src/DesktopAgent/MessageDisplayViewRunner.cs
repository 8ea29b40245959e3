using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Evritra.Messaging.Desktop.Agent.Model;
using Evritra.Messaging.Desktop.Agent.Services;
using Evritra.VantageService.Utilities;

namespace Evritra.Messaging.Desktop.Agent
{
    /// <summary>
    /// Opens a pop-up window of the desktop UI library, named by its type, on its own UI thread.
    /// The library is found among the loaded assemblies or beside the add-in. When no window can
    /// be opened, the messages waiting for one end as Invalid (no such window) or Error.
    /// </summary>
    public class MessageDisplayViewRunner
    {
        private static readonly string[] UiAssemblyFiles = { "Evritra.Messaging.Desktop.Ui.dll", "EvritraMessagingDesktopUi.dll" };

        private static readonly Lazy<MessageDisplayViewRunner> Instance = new Lazy<MessageDisplayViewRunner>(() => new MessageDisplayViewRunner());

        private MessageDisplayViewRunner()
        {
        }

        public static MessageDisplayViewRunner GetInstance()
        {
            return Instance.Value;
        }

        public void ShowMessageWindow(string windowType)
        {
            var type = FindType(windowType);
            if (type == null)
            {
                LogUtil.Logger.Error($"MessageDisplayViewRunner: window type '{windowType}' not found");
                MessageManager.GetInstance().CompleteWaiting(DesktopDisplayResult.Invalid);
                return;
            }

            var thread = new Thread(() =>
            {
                try
                {
                    var window = Activator.CreateInstance(type);
                    type.GetMethod("ShowDialog", Type.EmptyTypes)?.Invoke(window, null);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"MessageDisplayViewRunner: cannot show {windowType}. ErrMsg:{ex.Message}");
                    MessageManager.GetInstance().CompleteWaiting(DesktopDisplayResult.Error);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static Type FindType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            string folder = Path.GetDirectoryName(typeof(MessageDisplayViewRunner).Assembly.Location) ?? string.Empty;
            foreach (var file in UiAssemblyFiles)
            {
                string path = Path.Combine(folder, file);
                if (File.Exists(path))
                {
                    try
                    {
                        var type = Assembly.LoadFrom(path).GetType(typeName, false);
                        if (type != null)
                        {
                            return type;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error($"MessageDisplayViewRunner: cannot load {path}. ErrMsg:{ex.Message}");
                    }
                }
            }
            return null;
        }
    }
}
