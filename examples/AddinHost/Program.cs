using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinHost
{
    /// <summary>
    /// Plays the part of the service that loads add-ins: finds the add-ins beside it with MEF, runs
    /// each in an application domain of its own, sends requests (or raises host events) on the
    /// add-ins of the given names, one step after another, and prints what they answer as JSON,
    /// progress responses first. While it runs it also answers GarneVel.RpcClient requests on
    /// 127.0.0.1: the service's own contracts, and each other contract sent to the add-in that
    /// rpc-routes.json names for it.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: AddinHost [--client <id>] <step> [--then <step>]... [--wait <seconds>]\n" +
            "  a step: <addin name> <contract> <command> [payload json]\n" +
            "          <addin name> --event <event name> [args json]\n" +
            "          --install <installer type> [previous version] | --uninstall <installer type>\n" +
            "          --send <contract> <command> [payload json]   (over RPC, to the host that serves)\n" +
            "       AddinHost --serve";

        private static readonly object ConsoleLock = new object();

        private static readonly Dictionary<string, KeyValuePair<string, string>> Types = new Dictionary<string, KeyValuePair<string, string>>();

        private static readonly Dictionary<string, AddinCell> Loaded = new Dictionary<string, AddinCell>();

        /// <summary>
        /// The add-in that each installer installs, from addin-installers.json beside the host.
        /// </summary>
        private static Dictionary<string, string> Installs;

        private static Dictionary<string, string> Routes;

        private static readonly Hub TheHub = new Hub();

        private static string _folder;

        public static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "--serve" && args.Length < 2))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            _folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            MachineFacts.Fill();
            Installs = ReadMap("addin-installers.json");
            Routes = ReadMap("rpc-routes.json");
            Thread server = StartRpcServer(args[0] == "--serve");
            if (args[0] == "--serve")
            {
                server?.Join();
                return server == null ? 1 : 0;
            }
            string clientId = null;
            var step = new List<string>();
            for (int i = 0; i <= args.Length; i++)
            {
                if (i == args.Length || args[i] == "--then" || args[i] == "--wait")
                {
                    if (step.Count > 0 && !Run(step, clientId))
                    {
                        Exit(1);
                    }
                    step.Clear();
                    if (i < args.Length - 1 && args[i] == "--wait")
                    {
                        // Lets the work that the steps started go on, answering RPC meanwhile.
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(args[++i])));
                    }
                }
                else if (args[i] == "--client" && i < args.Length - 1 && step.Count == 0)
                {
                    clientId = args[++i];
                }
                else
                {
                    step.Add(args[i]);
                }
            }
            Exit(0);
            return 0;
        }

        [DllImport("libc", EntryPoint = "_exit")]
        private static extern void NativeExit(int code);

        /// <summary>
        /// Ends the process once the answers are printed. Under Mono, Environment.Exit unloads the
        /// add-ins' domains while their threads still run, which can crash on the way out.
        /// </summary>
        private static void Exit(int code)
        {
            Console.Out.Flush();
            Console.Error.Flush();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                NativeExit(code);
            }
            Environment.Exit(code);
        }

        /// <summary>
        /// Runs one step; false when its add-in or installer can't be had.
        /// </summary>
        private static bool Run(List<string> step, string clientId)
        {
            string Arg(int index, string otherwise = null) => step.Count > index ? step[index] : otherwise;
            if (step[0] == "--install" || step[0] == "--uninstall")
            {
                AddinCell installer = Find(Arg(1));
                // No ?. on a cell: after it the compiler calls without the check by which Mono
                // sends the call into the add-in's domain.
                string failure = installer == null ? null : installer.RunInstaller(step[0] == "--install", Arg(2));
                Print(installer == null ? $"no installer named {Arg(1)}"
                    : failure == null ? $"{step[0].Substring(2)} hook of {Arg(1)} ran" : $"{step[0].Substring(2)} hook of {Arg(1)} failed: {failure}");
                return installer != null;
            }
            if (step[0] == "--send" && step.Count > 2)
            {
                // Over RPC, to the host that serves on the port (this one where no other does), as
                // the UI sends it: a step reaches the add-ins of a running --serve host.
                var sent = new Request { Contract = step[1], Command = step[2], Payload = Arg(3) };
                Print(new GarneVel.RpcClient(clientId).MakeRequest(JsonConvert.SerializeObject(sent), progress =>
                {
                    Print(progress);
                    return GarneVel.RpcCommon.RpcCallbackResult.Continue;
                }, null));
                return true;
            }
            AddinCell addin = Find(step[0]);
            if (addin == null || step.Count < 3)
            {
                Console.Error.WriteLine(addin == null ? $"no add-in named {step[0]}" : Usage);
                return false;
            }
            if (step[1] == "--event")
            {
                string failure = addin.Raise(step[2], Arg(3, "{}"));
                // As the service does, an add-in's failure in an event is reported, not fatal.
                Print(failure == null ? $"raised {step[2]} on {step[0]}" : $"{step[2]} failed in {step[0]}: {failure}");
                return true;
            }
            var request = new Request { Contract = step[1], Command = step[2], Payload = Arg(3), ClientId = clientId };
            try
            {
                Print(addin.Handle(JsonConvert.SerializeObject(request), new ProgressSink(Print)));
            }
            catch (Exception ex)
            {
                // As the service does, an add-in's failure in a request is reported, not fatal.
                Print($"{step[2]} failed in {step[0]}: {ex.GetBaseException().Message}");
            }
            return true;
        }

        /// <summary>
        /// Finds every add-in and installer that the assemblies beside the host export, and the name
        /// each add-in answers to, without building any: in a domain that is then dropped, so that
        /// no add-in code stays behind in the host's.
        /// </summary>
        private static void Discover()
        {
            foreach (string[] found in Probe("probe", cell => cell.Discover(_folder)) ?? new List<string[]>())
            {
                // A type that can't be read beside the others is asked in a domain of its own.
                string name = found[0] ?? Probe(found[2], cell => cell.ProbeName(found[1], found[2]));
                if (name != null)
                {
                    Types[name] = new KeyValuePair<string, string>(found[1], found[2]);
                }
            }
        }

        private static T Probe<T>(string what, Func<AddinCell, T> ask) where T : class
        {
            AppDomain domain = NewDomain("probe");
            try
            {
                return ask(NewCell(domain));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"skipped {what}: {ex.GetBaseException().Message}");
                return null;
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static AppDomain NewDomain(string name)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = _folder,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            return AppDomain.CreateDomain(name, null, setup);
        }

        private static AddinCell NewCell(AppDomain domain)
        {
            return (AddinCell)domain.CreateInstanceFromAndUnwrap(typeof(AddinCell).Assembly.Location, typeof(AddinCell).FullName);
        }

        /// <summary>
        /// The loaded add-in (or installer) of that name, built in its own domain on first use.
        /// </summary>
        private static AddinCell Find(string name)
        {
            lock (Loaded)
            {
                if (Types.Count == 0)
                {
                    // On first use, so that a run that only sends over RPC starts at once.
                    Discover();
                }
                if (name == null || Loaded.TryGetValue(name, out AddinCell found))
                {
                    return name == null ? null : Loaded[name];
                }
                if (!Types.TryGetValue(name, out KeyValuePair<string, string> where))
                {
                    return null;
                }
                try
                {
                    AddinCell cell = NewCell(NewDomain(name));
                    // An installer runs in the environment of the add-in that it installs.
                    cell.Load(where.Key, where.Value, Installs.TryGetValue(name, out string addin) ? addin : name, TheHub);
                    return Loaded[name] = cell;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{name} failed to load: {ex.GetBaseException().Message}");
                    return null;
                }
            }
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
        private static Thread StartRpcServer(bool serving)
        {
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
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = !serving };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// A JSON object of names beside the host, empty where the file is not there.
        /// </summary>
        private static Dictionary<string, string> ReadMap(string fileName)
        {
            string file = Path.Combine(_folder, fileName);
            return File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// A response as the service sends it to RPC clients: its names in lower case (errorcode,
        /// payload...), which its callers read.
        /// </summary>
        private static string ToWire(string responseJson)
        {
            return new JObject(JObject.Parse(responseJson).Properties()
                .Select(p => new JProperty(p.Name.ToLowerInvariant(), p.Value))).ToString(Formatting.None);
        }

        private static void Answer(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
            {
                string response;
                try
                {
                    string clientId = JsonConvert.DeserializeObject<string>(reader.ReadLine());
                    var request = JsonConvert.DeserializeObject<Request>(JsonConvert.DeserializeObject<string>(reader.ReadLine()));
                    request.ClientId = request.ClientId ?? clientId;
                    AddinCell addin = Routes.TryGetValue(request.Contract ?? string.Empty, out string name) ? Find(name) : null;
                    response = ServiceContracts.Answer(request, _folder)
                        ?? (addin == null ? null : addin.Handle(JsonConvert.SerializeObject(request), new ProgressSink(progress =>
                            writer.WriteLine(JsonConvert.SerializeObject(new { progress = ToWire(progress) })))))
                        ?? JsonConvert.SerializeObject(new Response { ErrorCode = 404, ErrorDesc = $"no add-in serves {request.Contract}" });
                }
                catch (Exception ex)
                {
                    response = JsonConvert.SerializeObject(new Response { ErrorCode = -1, ErrorDesc = ex.GetBaseException().Message });
                }
                writer.WriteLine(JsonConvert.SerializeObject(new { response = ToWire(response) }));
            }
        }

        /// <summary>
        /// Where the add-ins' domains reach the host: custom events go to every loaded add-in, each on
        /// its own, and an add-in that asks to exit is dropped, as the service does.
        /// </summary>
        private class Hub : MarshalByRefObject, IHostCallbacks
        {
            public override object InitializeLifetimeService() => null;

            public void FireCustomEvent(string source, string eventJson)
            {
                List<KeyValuePair<string, AddinCell>> loaded;
                lock (Loaded)
                {
                    loaded = Loaded.ToList();
                }
                foreach (KeyValuePair<string, AddinCell> addin in loaded)
                {
                    new Thread(() =>
                    {
                        string failure = addin.Value.RaiseCustomEvent(eventJson);
                        if (failure != null)
                        {
                            Console.Error.WriteLine($"CustomEvents from {source} failed in {addin.Key}: {failure}");
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            public void Exit(string name)
            {
                lock (Loaded)
                {
                    Loaded.Remove(name);
                }
            }
        }
    }

    /// <summary>
    /// Takes an add-in's progress responses, as JSON, from its domain to the host's.
    /// </summary>
    public class ProgressSink : MarshalByRefObject
    {
        private readonly Action<string> _write;

        public ProgressSink(Action<string> write)
        {
            _write = write;
        }

        public override object InitializeLifetimeService() => null;

        public void Write(string responseJson) => _write(responseJson);
    }
}
