// Stand-in for the game's servers: the command line that starts them.
// dotnet run --project stubs/Server -- [--http PORT] [--game PORT] [--chat PORT] [--files DIR]
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int http = 0, game = 0, chat = 0;
            string files = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string v = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--http": http = int.Parse(v); i++; break;
                    case "--game": game = int.Parse(v); i++; break;
                    case "--chat": chat = int.Parse(v); i++; break;
                    case "--files": files = v; i++; break;
                    default:
                        Console.Error.WriteLine("usage: Server [--http PORT] [--game PORT] [--chat PORT] [--files DIR]");
                        return 2;
                }
            }
            using (GameServers s = GameServers.Start(http, game, chat, files))
            {
                Console.WriteLine("servers on 127.0.0.1: http " + s.HttpPort + " game " + s.GamePort + " chat " + s.ChatPort);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
