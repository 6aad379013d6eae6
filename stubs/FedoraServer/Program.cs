// A small stand-in for a Fedora Commons 3 server: the command line that starts it.
using System;
using System.Threading;

namespace FedoraServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: mono FedoraServer.exe PORT DATA_FOLDER USER PASSWORD");
                return 2;
            }
            Server server = new Server(int.Parse(args[0]), args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine("Fedora stand-in at {0} (data in {1})", server.BaseUrl, args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
