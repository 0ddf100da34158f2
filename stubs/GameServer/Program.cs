// Stand-in for the game's server: starts it on 127.0.0.1 (port 6587 unless an argument gives
// another) and takes the console commands `remote NAME FUNCTION [VALUE]` and
// `broadcast NAME FUNCTION [VALUE]`.
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new Server(Path.Combine(AppContext.BaseDirectory, "Data"));
            int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 6587);
            Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 3 && (words[0] == "remote" || words[0] == "broadcast"))
                    server.Remote(words[0] == "broadcast", words[1], words[2], words.Length > 3 ? words[3] : null);
                else if (words.Length > 0)
                    Console.WriteLine("Commands: remote NAME FUNCTION [VALUE], broadcast NAME FUNCTION [VALUE]");
            }
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
