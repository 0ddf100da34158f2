/*
 * Shows the local player's health, hunger, thirst and money, rounded, in a 100×70 box placed 105
 * pixels from the right edge and 80 pixels from the bottom. The PlayerInfo is looked up once in
 * Start, on the object named ServerConnection.PlayerName.
 */
using UnityEngine;

public class PlayerInfoGUI : MonoBehaviour 
{
	private PlayerInfo _playerInfo;

	void Start ()
	{
		_playerInfo = GameObject.Find(ServerConnection.PlayerName).GetComponent<PlayerInfo>();
	}

	void OnGUI ()
	{
		if (_playerInfo == null) return;

		string infoText = "Health: " + Mathf.Round(_playerInfo.Health) + System.Environment.NewLine +
		                  "Hunger: " + Mathf.Round(_playerInfo.Hunger) + System.Environment.NewLine +
		                  "Thirst: " + Mathf.Round(_playerInfo.Thirst) + System.Environment.NewLine +
		                  "Money: " + Mathf.Round(_playerInfo.Money) + System.Environment.NewLine;
		GUI.Box(new Rect(Screen.width - 105, Screen.height - 80, 100, 70), infoText);
	}
}
