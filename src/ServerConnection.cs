/*
 * A Unity component that keeps the client connected. Each time the reconnection timer is ready,
 * Update looks for a live connection and, when there is none, ServerLogin rebuilds
 * ServerManager.Current, launches it and sends a login. A successful login answer triggers a stats
 * request for the player.
 */
using Assets.Scripts.Events;
using UnityEngine;
using Assets.Scripts.Network;
using Assets.Scripts.Others;

public class ServerConnection : MonoBehaviour
{
    public static string PlayerName = "Veltevan";

    public static string IpServer = "127.0.0.1";
    public static int PortServer = 6587;

    bool _isConnected = false;
    Timer _timerReconnection = new Timer(3000);

    public bool IsConnected
    {
        get { return _isConnected; }
    }

    /// <summary>
    /// ForceReady makes the first Update run the connection check at once instead of waiting for
    /// the timer.
    /// </summary>
    void Start()
    {
        GameObject.Find("MePlayerObject").name = PlayerName.Trim();

        _timerReconnection.ForceReady();
    }

    void ServerLogin()
    {
        try
        {
            if (ServerManager.Current != null
                && ServerManager.Current.TcpManager != null
                && ServerManager.Current.TcpManager.ClientSocket != null)
                ServerManager.Current.TcpManager.Stop();
        }
        catch { }

        try
        {
            ServerManager.Current = new ServerManager(PlayerName);
            ServerManager.Current.TcpManager.Launch(IpServer, PortServer);

            if (ServerManager.Current.TcpManager.IsLaunched)
            {
                // The event is static, so removing the handler before adding it keeps exactly one
                // subscription across repeated reconnections.
                PacketsManagerEvents.OnLoginReponse -= OnLoginReponse;
                PacketsManagerEvents.OnLoginReponse += OnLoginReponse;

                PacketsManager.SendLoginRequest();
            }
        }
        catch (System.Exception exception)
        {
            Debug.LogError("ServerConnection>ServerLogin(): " + exception);
        }
    }

    void OnLoginReponse(PacketsStructures.LoginReponseStruct reponseresult)
    {
        if (reponseresult.Result)
        {
            PacketsManager.SendPlayerStatRequest(PlayerName);
        }
        else
        {
            Debug.LogError("Cannot login: " + reponseresult.Reason);
        }
    }

    /// <summary>
    /// Logout is sent before the socket is closed, while it is still open.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("ServerConnection > OnDestroy");
        PacketsManager.SendLogout();
        PacketsManagerEvents.OnLoginReponse -= OnLoginReponse;
        
        ServerManager.Current.TcpManager.Stop();
    }

    void Update()
    {
        if (_timerReconnection.IsReady)
        {
            if (ServerManager.Current == null 
                || ServerManager.Current.TcpManager == null 
                || !ServerManager.Current.TcpManager.IsLaunched
                || ServerManager.Current.TcpManager.ClientSocket == null
                || !ServerManager.Current.TcpManager.ClientSocket.IsConnected())
            {
                // The lost-connection event fires only on a change from connected. _isConnected
                // becomes true only on a later tick that finds the socket connected, so a fresh
                // reconnection is not reported as connected until then.
                if (_isConnected)
                    ServerTcpManagerEvents.TcpServerLostConnection();

                _isConnected = false;
                ServerLogin();
                ServerTcpManagerEvents.TcpServerReconnection();

                _timerReconnection.Reset();
                return;
            }

            _isConnected = true;
            _timerReconnection.Reset();
        }
    }
}
