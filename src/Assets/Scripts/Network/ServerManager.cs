/*
 * Holds the process-wide connection in Current. The constructor creates a TcpManager for the
 * player and subscribes to its incoming messages; each message is decoded by PacketsManager.Parser
 * and then raised raw through ServerTcpManagerEvents.
 */
using Assets.Scripts.Events;

namespace Assets.Scripts.Network
{
    class ServerManager
    {
        public static ServerManager Current;
        TcpManager _tcpManager;

        public ServerManager(string playerName)
        {
            _tcpManager = new TcpManager(playerName);
            _tcpManager.OnServerSendMessage += NewServerMessage;
        }

        public TcpManager TcpManager
        {
            get { return _tcpManager; }
            set { _tcpManager = value; }
        }

        /// <summary>
        /// Runs on TcpManager's reader thread, so parsing and every event it raises happen off
        /// Unity's main thread.
        /// </summary>
        void NewServerMessage(TcpManager.ServerSendMessageEventArgs e)
        {
            try
            {
                if (e.Message != null)
                {
                    PacketsManager.Parser(e.Message, _tcpManager.ClientSocket);
                    ServerTcpManagerEvents.NewServerMessage(e.Message);
                }
            }
            catch (System.Exception exception)
            {
                UnityEngine.Debug.LogError("NewServerMessage(TcpManager.ServerSendMessageEventArgs e): " + exception);
            }
        }
    }
}
