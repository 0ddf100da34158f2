using System;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The example's scenes on the engine stand-in, against the server stand-in on a loopback port.
    /// </summary>
    public static class Harness
    {
        public static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "Data");

        public static GameServer.Server Server;
        public static int Port;

        public static void Scene(string scene)
        {
            Engine.Reset();
            Scenes.Register(DataDir);
            Engine.LoadScene(scene);
        }

        /// <summary>
        /// A fresh server, and the game scene logged in as name.
        /// </summary>
        public static void Game(string name, bool newServer = true)
        {
            if (newServer)
            {
                Engine.Reset();
                if (Server != null)
                    Server.Stop();
                Server = new GameServer.Server(DataDir);
                Port = Server.Start(0);
            }
            ServerConnection.PlayerName = name;
            ServerConnection.IpServer = "127.0.0.1";
            ServerConnection.PortServer = Port;
            Scene(Scenes.Game);
        }

        public static void Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Engine.Step();
                Thread.Sleep(5);
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step();
                Thread.Sleep(5);
            }
        }

        public static bool Logged(string text)
        {
            lock (Engine.Log)
                return Engine.Log.Any(l => l.Contains(text));
        }
    }
}
