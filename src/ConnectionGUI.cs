/*
 * Shows a centred login window for a user name, server address and port. When Connection is
 * clicked with all three fields filled and a port that int.TryParse accepts, it stores the values
 * in the static ServerConnection fields and loads the LostIsland scene. Otherwise it only prints
 * an error.
 */
using UnityEngine;

public class ConnectionGUI : MonoBehaviour
{
	public string Username = "PlayerOne";
    public string ServerIp = "127.0.0.1";
    public string ServerPort = "6587";

    private void OnGUI()
    {
        // Login draws the window's contents on each GUI pass, with positions relative to the 400
        // by 300 window.
        GUI.Window(0, new Rect(Screen.width / 2 - 200, Screen.height / 2 - 150, 400, 300), Login, "Login");
    }

	private void Login(int id)
	{
		GUI.Label(new Rect(20, 50, 100, 20), "Username: ");
		Username = GUI.TextField(new Rect(150, 50, 200, 20), Username);
        GUI.Label(new Rect(20, 80, 100, 20), "Server Ip: ");
		ServerIp = GUI.TextField(new Rect(150, 80, 200, 20), ServerIp);
        GUI.Label(new Rect(20, 110, 100, 20), "Server port: ");
        ServerPort = GUI.TextField(new Rect(150, 110, 200, 20), ServerPort);

		if (GUI.Button (new Rect (120, 150, 80, 30), "Connection")) {
            int port;
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(ServerIp) && !string.IsNullOrEmpty(ServerPort) && int.TryParse(ServerPort, out port)) {
                ServerConnection.PlayerName = Username;
                ServerConnection.IpServer = ServerIp;
                ServerConnection.PortServer = port;
                Application.LoadLevel("LostIsland");
            } else {
                print("Error with your informations.");
            }
        }
	}
}
