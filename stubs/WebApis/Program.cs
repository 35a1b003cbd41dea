// Stands in for the web APIs the streaming providers call: command line host of the replacement server.
using System;
using System.Threading;

namespace WebApis
{
    internal static class Program
    {
        /// <summary>Usage: WebApis &lt;folder&gt; [port]; serves until killed.</summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: WebApis <folder> [port]");
                return 2;
            }
            int port = args.Length == 2 ? int.Parse(args[1]) : 0;
            using (var server = WebApiServer.Start(args[0], port))
            {
                Console.WriteLine("Serving " + args[0] + " at " + server.BaseUrl);
                Console.WriteLine("UNITY_HOST_MAP=" + server.HostMap);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
