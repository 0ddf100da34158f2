/*
 * Acts as a second player over a plain TCP socket to the local test server on Harness.Port. It
 * logs in with the given name and keeps the first reply, then lets tests send packets built by
 * Server.Build and poll for whatever arrives. Dispose closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using GameServer;

namespace Tests
{
    /// <summary>
    /// Another player, speaking the wire format by hand.
    /// </summary>
    public sealed class RawClient : IDisposable
    {
        private readonly TcpClient _tcp;

        public RawClient(string name)
        {
            // The constructor blocks until the login reply arrives or a second passes.
            _tcp = new TcpClient("127.0.0.1", Harness.Port);
            Send(Packets.LoginRequest, name);
            LoginReply = Read();
        }

        public byte[] LoginReply { get; private set; }

        public void Send(Packets packet, params object[] fields)
        {
            byte[] bytes = Server.Build(packet, fields);
            _tcp.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// What has arrived within a second.
        /// </summary>
        public byte[] Read()
        {
            // Waits up to one second for a first byte, then keeps reading while more bytes are
            // already buffered, so a reply ends at the first gap. If nothing arrives it returns an
            // empty array after a second.
            var bytes = new List<byte>();
            DateTime end = DateTime.UtcNow.AddSeconds(1);
            while (DateTime.UtcNow < end && (bytes.Count == 0 || _tcp.Available > 0))
            {
                // Reads one byte at a time, sleeping 5 ms between checks when nothing is buffered.
                if (_tcp.Available > 0)
                    bytes.Add((byte)_tcp.GetStream().ReadByte());
                else
                    Thread.Sleep(5);
            }
            return bytes.ToArray();
        }

        public void Dispose()
        {
            _tcp.Close();
        }
    }
}
