// Start of the stand-in web server (stubs/Servers/LocalWebServer.cs) from a shell: it serves a folder on
// 127.0.0.1 at the port given, and prints the body of each request that posts to it, until it is stopped.
using System;
using System.Threading;
using Stubs.Servers;

namespace Stubs.WebServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WebServer.exe <folder> <port>");
                Environment.Exit(2);
            }
            var server = new LocalWebServer(args[0], int.Parse(args[1]));
            Console.WriteLine($"serving {args[0]} at {server.BaseUrl}");
            while (true)
            {
                while (server.Posts.TryDequeue(out string body))
                {
                    Console.WriteLine("posted: " + body);
                }
                Thread.Sleep(200);
            }
        }
    }
}
