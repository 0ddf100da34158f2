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

        void NewServerMessage(TcpManager.ServerSendMessageEventArgs e)
        {
            try
            {
                if (e.Message != null)
                {
                    PacketsManager.Parser(e.Message);
                    ServerTcpManagerEvents.NewServerMessage(e.Message);
                }
            }
            catch { }
        }
    }
}
