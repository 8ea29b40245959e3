using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Newtonsoft.Json;

namespace AddinHost
{
    /// <summary>
    /// Receives what the host hands on from the add-ins' domains: custom events they fire and their
    /// requests to be unloaded.
    /// </summary>
    public interface IHostCallbacks
    {
        void FireCustomEvent(string source, string eventJson);

        void Exit(string name);
    }

    /// <summary>
    /// One add-in in an application domain of its own, as the service runs each add-in apart: its
    /// name, log, settings, cloud settings and every static of its code stay its own. Requests and
    /// events cross from the host as JSON and are read here, in the add-in's domain.
    /// </summary>
    public class AddinCell : MarshalByRefObject
    {
        private IAddin _addin;

        private IAddinInstallation _installer;

        private string _name;

        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Finds every add-in and installer that the assemblies in the folder export: for each, its
        /// name (an add-in's as it answers, read without running its constructor, or null where its
        /// type can't be read here; an installer's type name), its assembly and its type. Run in a
        /// domain that is dropped afterwards, since reading a name runs the type's static constructor.
        /// </summary>
        public List<string[]> Discover(string folder)
        {
            string addinContract = AttributedModelServices.GetContractName(typeof(IAddin));
            string installerContract = AttributedModelServices.GetContractName(typeof(IAddinInstallation));
            var found = new List<string[]>();
            foreach (string dll in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    foreach (ComposablePartDefinition part in new AssemblyCatalog(Assembly.LoadFrom(dll)).Parts)
                    {
                        Type type = ReflectionModelServices.GetPartType(part).Value;
                        if (part.ExportDefinitions.Any(e => e.ContractName == installerContract))
                        {
                            found.Add(new[] { type.Name, dll, type.FullName });
                        }
                        else if (part.ExportDefinitions.Any(e => e.ContractName == addinContract))
                        {
                            string name = null;
                            try
                            {
                                name = ProbeName(dll, type.FullName);
                            }
                            catch (Exception)
                            {
                                // Its type can't be read here: the host asks it in a domain of its own.
                            }
                            found.Add(new[] { name, dll, type.FullName });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"skipped {Path.GetFileName(dll)}: {ex.GetBaseException().Message}");
                }
            }
            return found;
        }

        /// <summary>
        /// The name an add-in type answers to, read without running its constructor.
        /// </summary>
        public string ProbeName(string assemblyFile, string typeName)
        {
            Type type = Assembly.LoadFrom(assemblyFile).GetType(typeName, true);
            return ((IAddin)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type)).Name;
        }

        /// <summary>
        /// Sets the add-in's environment up, then builds it with MEF from its type. An installer is
        /// given the environment of the add-in that it installs.
        /// </summary>
        public void Load(string assemblyFile, string typeName, string name, IHostCallbacks host)
        {
            _name = name;
            InstallCloudSettings(name);
            AddinEnvironment.Setup(name);
            EventHelper.CustomEventFired += e => host.FireCustomEvent(name, JsonConvert.SerializeObject(e));
            AddinEnvironment.ExitRequested += _ => host.Exit(name);
            Type type = Assembly.LoadFrom(assemblyFile).GetType(typeName, true);
            using (var container = new CompositionContainer(new TypeCatalog(type)))
            {
                if (typeof(IAddin).IsAssignableFrom(type))
                {
                    _addin = container.GetExportedValue<IAddin>();
                }
                else
                {
                    _installer = container.GetExportedValue<IAddinInstallation>();
                }
            }
        }

        public string Handle(string requestJson, ProgressSink progressSink)
        {
            AddinEnvironment.Setup(_name);
            var request = JsonConvert.DeserializeObject<Request>(requestJson);
            try
            {
                Response response = _addin.HandleRequest(request, progress => progressSink.Write(JsonConvert.SerializeObject(progress)));
                return JsonConvert.SerializeObject(response);
            }
            catch (Exception ex)
            {
                // The add-in's failure reaches the host as its message: its own exception types
                // are not loaded there.
                throw new InvalidOperationException($"{ex.GetType().Name}: {ex.GetBaseException().Message}");
            }
        }

        /// <summary>
        /// Calls the add-in's On{eventName} (or eventName) callback with its argument read from JSON;
        /// answers null, or the add-in's failure, which stays its own.
        /// </summary>
        public string Raise(string eventName, string argsJson)
        {
            AddinEnvironment.Setup(_name);
            MethodInfo method = typeof(IAddin).GetMethods().FirstOrDefault(m => m.Name == "On" + eventName || m.Name == eventName);
            if (method == null)
            {
                return $"no host event {eventName}; events: " +
                    string.Join(", ", typeof(IAddin).GetMethods().Where(m => m.Name.StartsWith("On")).Select(m => m.Name.Substring(2)));
            }
            try
            {
                method.Invoke(_addin, method.GetParameters().Select(p => JsonConvert.DeserializeObject(argsJson, p.ParameterType)).ToArray());
                return null;
            }
            catch (Exception ex)
            {
                return (ex is TargetInvocationException ? ex.InnerException : ex)?.GetBaseException().Message;
            }
        }

        public string RaiseCustomEvent(string eventJson) => _addin == null ? null : Raise(nameof(IAddin.OnCustomEvents), eventJson);

        /// <summary>
        /// Calls the installer's hook: Install after an install or update, else Uninstall.
        /// </summary>
        public string RunInstaller(bool install, string previousVersion)
        {
            try
            {
                if (install)
                {
                    _installer.Install(previousVersion);
                }
                else
                {
                    _installer.Uninstall();
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// The service hands each add-in its cloud settings and data: the ones shipped beside the host
        /// (cloudsettings/{name}.json, AddinData/{name}/*) are put in the add-in's data folder where
        /// none are there yet.
        /// </summary>
        private static void InstallCloudSettings(string name)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string target = Path.Combine(VantageConfigUtil.AddinConfigRoot, name);
            string data = Path.Combine(folder, "AddinData", name);
            var shipped = (Directory.Exists(data) ? Directory.GetFiles(data) : new string[0])
                .Select(file => new { From = file, To = Path.Combine(target, Path.GetFileName(file)) })
                .Concat(new[] { new { From = Path.Combine(folder, "cloudsettings", name + ".json"), To = Path.Combine(target, "cloudsettings.json") } });
            foreach (var file in shipped.Where(f => File.Exists(f.From) && !File.Exists(f.To)))
            {
                Directory.CreateDirectory(target);
                File.Copy(file.From, file.To);
            }
        }
    }
}
