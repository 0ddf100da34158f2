/*
 * Draws a scrolling, coloured chat log in the lower-left corner with Unity's immediate-mode GUI,
 * and sends typed lines to the server. Messages is a static list, so every instance and the static
 * AddMessage share it. AddMessage appends an entry and drops the oldest once the count passes the
 * cap that Start copies from MaxLogMessages. Network chat arrives through the event subscription
 * made in Start and removed in OnDestroy. OnGUI measures and draws the log, then uses the Return
 * key to open a text field and, on the next press, to send its contents.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatGUI : MonoBehaviour {
    public struct MessageStructure {
        public Color Color;
        public string Message;
    }
    public int MaxLogMessages = 200;
    public float LogBoxWidth = 280.0f;
    public float LogBoxHeight = 110.0f;
    public float MaxLogLabelHeight = 100.0f;
    private GUIStyle _printGuiStyle;

    private bool _visible = true;
    private bool _textboxVisible = false;

    /// <summary>
    /// Static so that the static AddMessage can read it; until Start runs it stays at 200.
    /// </summary>
    private static int _maxLogMessages = 200;
    public static List<MessageStructure> Messages = new List<MessageStructure>();
    private int _lastLogLen;
    private bool _chatKeyPressed;
    private Vector2 _scrollPos = new Vector2(0, 0);
    private string _message = string.Empty;

    // Use this for initialization
    private void Start()
    {
        _maxLogMessages = MaxLogMessages;
        _printGuiStyle = new GUIStyle { wordWrap = true };
        // Replacing the list discards any messages added before this Start, so the help lines
        // below come first.
        Messages = new List<MessageStructure>();
	    Assets.Scripts.Events.PacketsManagerEvents.OnReceiveChatMessage += OnReceiveChatMessage;
        AddMessage(Color.yellow, "Lost Island");
        AddMessage(Color.green, "Walk: Shift");
        AddMessage(Color.green, "Interact: E");
        AddMessage(Color.green, "Reload weapon: R");
        AddMessage(Color.green, "Inventory: I");
        AddMessage(Color.green, "Online: Tab");
    }

    private void OnDestroy() {
	    Assets.Scripts.Events.PacketsManagerEvents.OnReceiveChatMessage -= OnReceiveChatMessage;
    }

    // Update is called once per frame
    private void Update () {
    }

    private void OnGUI()
    {
        if (_visible)
        {
            // Sized to every message, but empty messages are skipped, so only the first count
            // slots are filled; the drawing pass below reads them back in the same order.
            var logHeights = new float[Messages.Count];
            var scrollHeight = 0f;
            var count = 0;
            foreach (var log in Messages)
            {
                if (string.IsNullOrEmpty(log.Message))
                {
                    continue;
                }
                // Each height is capped at MaxLogLabelHeight, and each message adds 10 px of gap:
                // two 20 px lines give a scrollHeight of 60.
                var logHeight = Mathf.Min(MaxLogLabelHeight, _printGuiStyle.CalcHeight(new GUIContent(log.Message), LogBoxWidth));
                logHeights[count++] = logHeight;
                scrollHeight += logHeight + 10;
            }
            // The scroll position is moved to the full content height only when the message count
            // changes, so manual scrolling is kept otherwise.
            if (_lastLogLen != Messages.Count)
            {
                _scrollPos = new Vector2(0, scrollHeight);
                _lastLogLen = Messages.Count;
            }
            // The view sits 40 px above the screen bottom and is 30 px wider than the content,
            // leaving room for the scrollbar.
            _scrollPos = GUI.BeginScrollView(new Rect(0, Screen.height - LogBoxHeight - 40, LogBoxWidth + 30, LogBoxHeight), _scrollPos, new Rect(0, 0, LogBoxWidth, scrollHeight));
            var currentHeight = 0f;
            count = 0;
            foreach (var log in Messages)
            {
                if (string.IsNullOrEmpty(log.Message))
                {
                    continue;
                }
                var logHeight = logHeights[count++];
                // The style is shared by every label, so each message's colour is set and then
                // restored.
                var oldColor = _printGuiStyle.normal.textColor;
                _printGuiStyle.normal.textColor = log.Color;
                GUI.Label(new Rect(10, currentHeight, LogBoxWidth, logHeight), log.Message, _printGuiStyle);
                _printGuiStyle.normal.textColor = oldColor;
                currentHeight += logHeight + 10;
            }
            GUI.EndScrollView();
        }
        else if (GUI.Button(new Rect(0, Screen.height - 40, 40, 40), "Show chat"))
        {
            _visible = true;
        }
        // _chatKeyPressed is set once Return is handled and cleared by any event that is not a
        // Return key-down, so back-to-back Return events toggle only once.
        if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return)
        {
            if (!_chatKeyPressed)
            {
                // The second Return sends whatever is typed, including an empty string, then hides
                // and clears the field.
                if (_textboxVisible)
                {
                    _textboxVisible = false;
                    Assets.Scripts.Network.PacketsManager.SendSayChatMessage(_message);
                    _message = string.Empty;
                }
                else
                {
                    _textboxVisible = true;
                }
                _chatKeyPressed = true;
            }
        }
        else
        {
            _chatKeyPressed = false;
        }
        if (_textboxVisible)
        {
            // Naming the field lets FocusControl keep keyboard focus on it on every GUI pass.
            GUI.SetNextControlName("chatbox");
            _message = GUI.TextField(new Rect(5,Screen.height-30,LogBoxWidth,25), _message);
            GUI.FocusControl("chatbox");
        }
    }
    public static void AddMessage(Color color, string msg)
    {
        Messages.Add(new MessageStructure{Color=color, Message=msg});
        // Only one entry is removed per call, which is enough because each call adds one.
        if (Messages.Count > _maxLogMessages)
        {
            Messages.RemoveAt(0);
        }
    }

    private void OnReceiveChatMessage(Assets.Scripts.Network.PacketsStructures.ChatMessageForClientStruct chatmessage)
    {
        AddMessage(chatmessage.Color, chatmessage.Message);
    }
}
