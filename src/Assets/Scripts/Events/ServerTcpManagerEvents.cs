/*
 * Static events for raw byte messages and TCP connection changes, each raised only through its
 * same-named method, which does nothing when no handler is subscribed. The message events give
 * every handler the same byte array, so a handler that changes it changes it for the rest. The
 * connection event carries an address, a port and a running flag, in that order.
 */
using System;

namespace Assets.Scripts.Events
{
    public static class ServerTcpManagerEvents
    {
        public static event Action<byte[]> OnNewServerMessage;
        public static event Action<byte[]> OnSendMessage;
        public static event Action<string, int, bool> OnTcpServerConnection;
        public static event Action OnTcpServerStopConnection;
        public static event Action OnTcpServerLostConnection;
        public static event Action OnTcpServerReconnection;

        public static void NewServerMessage(byte[] message)
        {
            if (OnNewServerMessage != null)
                OnNewServerMessage(message);
        }

        public static void SendMessage(byte[] message)
        {
            if (OnSendMessage != null)
                OnSendMessage(message);
        }

        public static void TcpServerConnection(string address, int port, bool isRunning)
        {
            if (OnTcpServerConnection != null)
                OnTcpServerConnection(address, port, isRunning);
        }

        public static void TcpServerStopConnection()
        {
            if (OnTcpServerStopConnection != null)
                OnTcpServerStopConnection();
        }

        public static void TcpServerLostConnection()
        {
            if (OnTcpServerLostConnection != null)
                OnTcpServerLostConnection();
        }

        public static void TcpServerReconnection()
        {
            if (OnTcpServerReconnection != null)
                OnTcpServerReconnection();
        }
    }
}
