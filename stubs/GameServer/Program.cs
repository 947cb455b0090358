// Stand-in for the game's server, which is not part of the project: its console entry point.
// Usage: dotnet run --project stubs/GameServer -- [port]   (default 26950, loopback only)
using System;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 26950;
            try
            {
                new Server(port).Start();
            }
            catch (SocketException e)
            {
                Console.WriteLine("Server stand-in cannot listen on port " + port + ": " + e.Message);
                return 1;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
