using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using GarneVel.Addin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinHost
{
    /// <summary>
    /// Plays the part of the service that loads add-ins: finds the add-ins beside it with MEF, sends
    /// one request (or raises one host event) on the add-in of the given name and prints what it
    /// answers as JSON, progress responses first. While it runs it also answers GarneVel.RpcClient
    /// requests on 127.0.0.1, sending each contract to the add-in that rpc-routes.json names for it.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: AddinHost <addin name> <contract> <command> [payload json]\n" +
            "       AddinHost <addin name> --event <event name> [args json]\n" +
            "       AddinHost --serve";

        private static readonly object ConsoleLock = new object();

        private static List<Lazy<IAddin>> _exports;

        private static readonly Dictionary<string, IAddin> Loaded = new Dictionary<string, IAddin>();

        public static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "--serve" && args.Length < 3))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var catalog = new AggregateCatalog();
            foreach (string dll in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(dll));
                    assemblyCatalog.Parts.ToArray();
                    catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"skipped {Path.GetFileName(dll)}: {ex.GetBaseException().Message}");
                }
            }
            _exports = new CompositionContainer(catalog).GetExports<IAddin>().ToList();
            // The custom events that add-ins fire reach the loaded add-ins, as the service's event hub hands them on.
            EventHelper.CustomEventFired += e => { foreach (IAddin loaded in Snapshot()) loaded.OnCustomEvents(e); };
            // An add-in that asks to be unloaded is dropped, as the service unloads it.
            AddinEnvironment.ExitRequested += name => { lock (Loaded) Loaded.Remove(name ?? string.Empty); };
            Thread server = StartRpcServer(folder, args[0] == "--serve");
            if (args[0] == "--serve")
            {
                server?.Join();
                return server == null ? 1 : 0;
            }

            IAddin addin = Find(args[0]);
            if (addin == null)
            {
                Console.Error.WriteLine($"no add-in named {args[0]}");
                return 1;
            }
            // As the service does for the add-in it runs: its name, log and cloud settings.
            AddinEnvironment.Setup(addin.Name);
            if (args[1] == "--event")
            {
                try
                {
                    RaiseEvent(addin, args[2], args.Length > 3 ? args[3] : "{}");
                    Console.WriteLine($"raised {args[2]} on {addin.Name}");
                }
                catch (TargetInvocationException ex)
                {
                    // As the service does, an add-in's failure in an event is reported, not fatal.
                    Console.WriteLine($"{args[2]} failed in {addin.Name}: {ex.InnerException?.GetBaseException().Message}");
                }
            }
            else
            {
                var request = new Request { Contract = args[1], Command = args[2], Payload = args.Length > 3 ? args[3] : null };
                Response response = addin.HandleRequest(request, progress => Print(JsonConvert.SerializeObject(progress)));
                Print(JsonConvert.SerializeObject(response));
            }
            Environment.Exit(0);
            return 0;
        }

        private static List<IAddin> Snapshot()
        {
            lock (Loaded)
            {
                return Loaded.Values.ToList();
            }
        }

        /// <summary>
        /// The add-in of that name; add-ins are created in turn until one answers to the name.
        /// </summary>
        private static IAddin Find(string name)
        {
            lock (Loaded)
            {
                if (Loaded.TryGetValue(name, out IAddin found))
                {
                    return found;
                }
                foreach (Lazy<IAddin> export in _exports)
                {
                    try
                    {
                        IAddin addin = export.Value;
                        Loaded[addin.Name] = addin;
                        if (addin.Name == name)
                        {
                            return addin;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine($"an add-in failed to load: {ex.GetBaseException().Message}");
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Calls the add-in's On{eventName} (or eventName) callback with its argument read from JSON.
        /// </summary>
        private static void RaiseEvent(IAddin addin, string eventName, string argsJson)
        {
            MethodInfo method = typeof(IAddin).GetMethods()
                .FirstOrDefault(m => m.Name == "On" + eventName || m.Name == eventName);
            if (method == null)
            {
                throw new ArgumentException($"no host event {eventName}; events: " +
                    string.Join(", ", typeof(IAddin).GetMethods().Where(m => m.Name.StartsWith("On")).Select(m => m.Name.Substring(2))));
            }
            object[] arguments = method.GetParameters()
                .Select(p => JsonConvert.DeserializeObject(argsJson, p.ParameterType)).ToArray();
            method.Invoke(addin, arguments);
        }

        private static void Print(string line)
        {
            lock (ConsoleLock)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Listens for GarneVel.RpcClient on 127.0.0.1 unless another host does already.
        /// </summary>
        private static Thread StartRpcServer(string folder, bool serving)
        {
            string routesFile = Path.Combine(folder, "rpc-routes.json");
            var routes = File.Exists(routesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(routesFile))
                : new Dictionary<string, string>();
            var listener = new TcpListener(IPAddress.Loopback, GarneVel.RpcClient.Port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                if (serving)
                {
                    Console.Error.WriteLine($"can't listen on port {GarneVel.RpcClient.Port}: {ex.Message}");
                }
                return null;
            }
            if (serving)
            {
                Console.Error.WriteLine($"serving RPC on 127.0.0.1:{GarneVel.RpcClient.Port}");
            }
            var thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Answer(client, routes));
                }
            }) { IsBackground = !serving };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// A response as the service sends it to RPC clients: its names in lower case (errorcode,
        /// payload...), which its callers read.
        /// </summary>
        private static string ToWire(Response response)
        {
            return new JObject(JObject.FromObject(response).Properties()
                .Select(p => new JProperty(p.Name.ToLowerInvariant(), p.Value))).ToString(Formatting.None);
        }

        private static void Answer(TcpClient client, Dictionary<string, string> routes)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
            {
                Response response;
                try
                {
                    JsonConvert.DeserializeObject<string>(reader.ReadLine());
                    var request = Request.FromJson(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
                    IAddin addin = request?.Contract != null && routes.TryGetValue(request.Contract, out string name) ? Find(name) : null;
                    response = addin == null
                        ? new Response { ErrorCode = 404, ErrorDesc = $"no add-in serves {request?.Contract}" }
                        : addin.HandleRequest(request, progress =>
                            writer.WriteLine(JsonConvert.SerializeObject(new { progress = ToWire(progress) })));
                }
                catch (Exception ex)
                {
                    response = new Response { ErrorCode = -1, ErrorDesc = ex.GetBaseException().Message };
                }
                writer.WriteLine(JsonConvert.SerializeObject(new { response = ToWire(response) }));
            }
        }
    }
}
