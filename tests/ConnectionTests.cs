using Assets.Scripts.Events;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void LoginIsAcceptedAndAsksItsOwnStat()
        {
            string asked = null;
            System.Action<string> onAsk = name => asked = name;
            PacketsManagerEvents.OnSendPlayerStatRequest += onAsk;
            try
            {
                Harness.Game("Alice");
                Harness.Until(() => asked != null);
                Assert.Equal("Alice", asked);
            }
            finally
            {
                PacketsManagerEvents.OnSendPlayerStatRequest -= onAsk;
            }
        }
    }
}
