/*
 * Owns one TCP connection and a background reader. Launch connects synchronously, then starts a
 * thread that reads messages while _isRunning holds and raises OnServerSendMessage for each one.
 * Stop clears the flag and closes the socket. ServerTcpManagerEvents is told of each connection
 * attempt and each stop.
 */
using System.Threading;
using UnityEngine;
using System;
using System.Net.Sockets;
using Assets.Scripts.Events;

namespace Assets.Scripts.Network
{
    class TcpManager
    {
        private bool _isRunning = false;
        private string _playerName;
        public TcpManager(string playerName)
        {
            _playerName = playerName;
            _isRunning = false;
        }
        public TcpClientEx ClientSocket { get; set; }

        public delegate void ServerSendMessageEventHandler(ServerSendMessageEventArgs e);
        public event ServerSendMessageEventHandler OnServerSendMessage;
        public class ServerSendMessageEventArgs : EventArgs
        {
            public ServerSendMessageEventArgs()
            {
            }
            public byte[] Message { get; set; }
        }
        /// <summary>
        /// Returns whether the connection and the reader thread started. The flag is set just
        /// before the thread starts so its loop condition already holds. On failure Stop resets the
        /// flag, so the connection event and the return value both carry the outcome.
        /// </summary>
        public bool Launch(string address, int port = 1234)
        {
            try
            {
                ClientSocket = new TcpClientEx(new TcpClient())
                {
                    PlayerName = _playerName
                };
                ClientSocket.TcpClient.Connect(address, port);

                Thread clientThread = new Thread(ThreadNewServerMessages) { Name = "ThreadNewServerMessages" };
                _isRunning = true;
                clientThread.Start(ClientSocket);
            }
            catch (Exception exception)
            {
                Debug.LogError("Launch(string address, int port = 1234): " + exception);
                Stop();
            }

            ServerTcpManagerEvents.TcpServerConnection(address,port,_isRunning);

            return _isRunning;
        }
        public bool IsLaunched
        {
            get { return _isRunning; }
        }
        public void Stop()
        {
            try
            {
                _isRunning = false; 
                lock (ClientSocket)
                {
                    if (ClientSocket != null && ClientSocket.TcpClient != null)
                        ClientSocket.TcpClient.Close();
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("TcpManager>Stop(): " + exception);
            }

            ServerTcpManagerEvents.TcpServerStopConnection();
        }
        /// <summary>
        /// A zero-length read ends the loop. An exception from a message handler is logged and
        /// reading continues, while an exception from reading ends the loop silently. Leaving the
        /// loop with _isRunning still true calls Stop to close the socket and raise the stop event;
        /// after an explicit Stop the flag is already false and nothing more happens.
        /// </summary>
        void ThreadNewServerMessages(object clientObj)
        {
            try
            {
                TcpClientEx client = (TcpClientEx)clientObj;
                while (_isRunning && ClientSocket.IsConnected())
                {
                    byte[] message = client.Read();
                    if (message.Length == 0)
                    {
                        break;
                    }
                    if (message != null)
                    {
                        try
                        {
                            ServerSendMessageEventArgs e = new ServerSendMessageEventArgs()
                            {
                                Message = message
                            };

                            if (OnServerSendMessage != null)
                            {
                                OnServerSendMessage(e);
                            }
                        }
                        catch (Exception exception)
                        {
                            Debug.LogError("ThreadNewServerMessages(object clientObj): " + exception);
                        }
                    }
                }
            }
            catch { }

            if (_isRunning)
            {
                Stop();
            }
        }
    }
}
