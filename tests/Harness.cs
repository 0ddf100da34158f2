using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Assets.Scripts.Network;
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
        public static void NewServer()
        {
            Engine.Reset();
            // A server left from an earlier test is stopped before the new one is made.
            if (Server != null)
                Server.Stop();
            Server = new GameServer.Server(DataDir);
            // Start(0) returns the port that was picked. Game hands it to the client, and the
            // reconnection test starts its second server on it.
            Port = Server.Start(0);
        }

        /// <summary>
        /// With newServer false, the existing Server and Port are used unchanged, for tests that
        /// prepare or stop the server themselves.
        /// </summary>
        public static void Game(string name, bool newServer = true)
        {
            if (newServer)
                NewServer();
            ServerConnection.PlayerName = name;
            ServerConnection.IpServer = "127.0.0.1";
            ServerConnection.PortServer = Port;
            Scene(Scenes.Game);
        }

        public static void Until(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // The condition is checked first, so one that already holds returns without stepping a
            // frame. Each later pass fails once the deadline has passed, then steps one frame and
            // sleeps 5 ms to let background threads progress.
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

        /// <summary>
        /// Logged in, the catalogues loaded and the inventory bar drawn.
        /// </summary>
        public static void Ready(string name)
        {
            bool received = false;
            Action<Assets.Scripts.Database.Slot[]> onContents = slots => received = true;
            // The handler is added before Game so the inventory reply cannot arrive unseen. Two
            // more frames follow once it has arrived.
            Assets.Scripts.Events.PacketsManagerEvents.OnGetInventoryContentsReponse += onContents;
            try
            {
                Game(name);
                Until(() => received);
                Frames(2);
            }
            finally
            {
                Assets.Scripts.Events.PacketsManagerEvents.OnGetInventoryContentsReponse -= onContents;
            }
        }

        /// <summary>
        /// A session whose sends fail, for packets fed straight to PacketsManager.Parser.
        /// </summary>
        public static void Offline()
        {
            ServerManager.Current = new ServerManager("Offline");
            // The socket wraps a TcpClient that is never connected.
            ServerManager.Current.TcpManager.ClientSocket = new TcpClientEx(new TcpClient());
        }

        public static GuiControl Control(string kind, Func<GuiControl, bool> match)
        {
            // The last match wins, so the most recently listed control is chosen when several fit.
            return Engine.Controls.Last(c => c.Kind == kind && match(c));
        }

        public static void Click(GuiControl control, int button = 0)
        {
            // The click lands on the rectangle's centre: x 10 and width 100 give 60. The button is
            // held for one frame, then released for one more.
            Input.MouseScreen = new Vector2(control.Rect.x + control.Rect.width / 2, control.Rect.y + control.Rect.height / 2);
            Input.SetMouseButton(button, true);
            Frames(1);
            Input.SetMouseButton(button, false);
            Frames(1);
        }

        public static void Drag(GuiControl from, Vector2 to)
        {
            // Presses at the source's centre, moves to the target on the next frame, and releases
            // on a third.
            Input.MouseScreen = new Vector2(from.Rect.x + from.Rect.width / 2, from.Rect.y + from.Rect.height / 2);
            Input.SetMouseButton(0, true);
            Frames(1);
            Input.MouseScreen = to;
            Frames(1);
            Input.SetMouseButton(0, false);
            Frames(1);
        }

        public static void Type(GuiControl field, string text)
        {
            Engine.Type(field.Rect, text);
            Frames(1);
        }

        public static void Press(string button)
        {
            Input.SetButton(button, true);
            Frames(1);
            Input.SetButton(button, false);
            Frames(1);
        }

        public static void Key(KeyCode key)
        {
            Engine.KeyDown(key);
            Frames(2);
        }

        public static void Feed(GameServer.Packets packet, params object[] fields)
        {
            // Builds the packet bytes with the server's own builder and parses them directly, with
            // no socket involved.
            PacketsManager.Parser(GameServer.Server.Build(packet, fields));
        }

        public static bool Logged(string text)
        {
            // The log list is locked while it is scanned, as other code locks it when adding
            // entries.
            lock (Engine.Log)
                return Engine.Log.Any(l => l.Contains(text));
        }
    }
}
