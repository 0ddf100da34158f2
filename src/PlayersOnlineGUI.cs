/*
 * Shows the server name, player count and player list in the top-left corner while the
 * PlayersOnline button is held. Answers arrive through PacketsManagerEvents callbacks, subscribed
 * in Start and removed in OnDestroy, which only store the values. Update sends the requests, and
 * OnGUI formats whatever has arrived so far.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Assets.Scripts.Events;
using Assets.Scripts.Network;

public class PlayersOnlineGUI : MonoBehaviour 
{
	private GUIStyle _style;

	private bool _inputPlayersOnlineLast = false;

	private int _playersOnlineCount = 0;
	private int _maxPlayersOnline = 0;
	private string _listPlayers = string.Empty;
	private string _serverName = string.Empty;

	void Start ()
	{
		_style = new GUIStyle();
		_style.alignment = TextAnchor.UpperLeft;

		PacketsManagerEvents.OnMaxPlayersReponse += OnMaxPlayersReponse;
		PacketsManagerEvents.OnOnlinePlayersCountReponse += OnOnlinePlayersCountReponse;
		PacketsManagerEvents.OnOnlinePlayersListReponse += OnOnlinePlayersListReponse;
		PacketsManagerEvents.OnServerNameReponse += OnServerNameReponse;
	}

	void OnDestroy ()
	{
		PacketsManagerEvents.OnMaxPlayersReponse -= OnMaxPlayersReponse;
		PacketsManagerEvents.OnOnlinePlayersCountReponse -= OnOnlinePlayersCountReponse;
		PacketsManagerEvents.OnOnlinePlayersListReponse -= OnOnlinePlayersListReponse;
		PacketsManagerEvents.OnServerNameReponse -= OnServerNameReponse;
	}

	void Update ()
	{
		// GetButtonDown is true only on the press frame, so comparing it with the last value gives
		// true on that frame and on the next one, and the requests are sent both times. Max
		// players and server name are requested only until a value has arrived.
		bool playersOnlineInput = Input.GetButtonDown("PlayersOnline");
		if (_inputPlayersOnlineLast != playersOnlineInput)
		{
			if (_maxPlayersOnline == 0)
			{
				PacketsManager.SendMaxPlayersRequest();
			}

			if (string.IsNullOrEmpty(_serverName))
			{
				PacketsManager.SendServerNameRequest();
			}

			PacketsManager.SendOnlinePlayersListRequest();
			PacketsManager.SendOnlinePlayersCountRequest();
		}
		_inputPlayersOnlineLast = playersOnlineInput;
	}

	void OnGUI ()
	{
		if (Input.GetButton("PlayersOnline"))
		{
			string text = string.Concat(_serverName,Environment.NewLine, "Players online (", _playersOnlineCount, "/", _maxPlayersOnline, ")", Environment.NewLine);
			text += _listPlayers;

			Vector2 size = _style.CalcSize(new GUIContent(text));
			GUI.Box(new Rect(10, 10, size.x + 6 , size.y + 6), text, _style);
		}
	}

	void OnOnlinePlayersListReponse (string jsontext)
	{
		// The list is cleared before parsing, so malformed JSON leaves an empty list and the
		// exception is ignored.
		_listPlayers = string.Empty;

		try
		{
			List<string> players= JsonConvert.DeserializeObject<List<string>>(jsontext);
			foreach (var p in players)
			{
				_listPlayers += p + Environment.NewLine;
			}
		}
		catch (Exception)
		{
		}
	}

	void OnOnlinePlayersCountReponse (int playercount)
	{
		_playersOnlineCount = playercount;
	}

	void OnMaxPlayersReponse (int maxplayer)
	{
		_maxPlayersOnline = maxplayer;
	}

	void OnServerNameReponse (string servername)
	{
		// An empty name is ignored, which leaves _serverName empty so it is requested again on the
		// next press.
		if (!string.IsNullOrEmpty(servername))
		{
			_serverName = servername;
		}
	}
}
