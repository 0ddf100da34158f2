/*
 * Drives the HUD after logging in a player named Alice, checking the chat box, the players-online
 * panel and the stats box by searching the engine's list of drawn controls. The chat test counts
 * outgoing chat messages through a handler on the static PacketsManagerEvents.OnSendChatMessage
 * event. It removes that handler in a finally block so it does not keep counting during later
 * tests.
 */
using System;
using System.Linq;
using Assets.Scripts.Events;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HudTests
    {
        [Fact]
        public void ChatShowsHelpAndColouredMessagesAndSendsWhatIsTyped()
        {
            int sent = 0;
            Action<Assets.Scripts.Network.PacketsStructures.ChatMessageForServerStruct> onSend = message => sent++;
            PacketsManagerEvents.OnSendChatMessage += onSend;
            try
            {
                Harness.Ready("Alice");
                Assert.Contains(Engine.Controls, c => c.Kind == "Label" && c.Text == "Reload weapon: R");

                // Pressing Return twice with nothing typed must send no message.
                Harness.Key(KeyCode.Return);
                Harness.Key(KeyCode.Return);
                Assert.Equal(0, sent);

                // The third Return opens the box again; typing into the control named chatbox and
                // pressing Return sends exactly one message, echoed back as "Alice: hello".
                Harness.Key(KeyCode.Return);
                Harness.Type(Harness.Control("TextField", c => c.Name == "chatbox"), "hello");
                Harness.Key(KeyCode.Return);
                Assert.Equal(1, sent);
                Harness.Until(() => Engine.Controls.Any(c => c.Text == "Alice: hello"));

                // The four floats 1, 0, 0, 1 match Color.red, so the newest stored message must
                // carry that colour.
                Harness.Feed(Packets.ReceiveChatMessage, 1f, 0f, 0f, 1f, "Server: red");
                Assert.Equal(Color.red, ChatGUI.Messages.Last().Color);
            }
            finally
            {
                PacketsManagerEvents.OnSendChatMessage -= onSend;
            }
        }

        [Fact]
        public void PlayersOnlineShowsWhileHeld()
        {
            Harness.Ready("Alice");
            // The panel is shown only while the button is held; one frame after release no control
            // mentions players online.
            Input.SetButton("PlayersOnline", true);
            Harness.Until(() => Engine.Controls.Any(c => c.Kind == "Box" && c.Text.StartsWith("Stand-in server")
                && c.Text.Contains("Players online (1/16)") && c.Text.EndsWith("Alice" + Environment.NewLine)));
            Input.SetButton("PlayersOnline", false);
            Harness.Frames(1);
            Assert.DoesNotContain(Engine.Controls, c => c.Text.Contains("Players online"));
        }

        [Fact]
        public void TheStatsBoxShowsTheLocalPlayer()
        {
            Harness.Ready("Alice");
            string nl = Environment.NewLine;
            Harness.Until(() => Engine.Controls.Any(c => c.Kind == "Box" && c.Text == "Health: 100" + nl + "Hunger: 80" + nl + "Thirst: 80" + nl + "Money: 100" + nl));
        }
    }
}
