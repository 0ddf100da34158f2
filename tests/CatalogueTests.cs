/*
 * Checks two parts of the client without a live server. The catalogue test builds one login reply
 * and six database replies, reading the replies from the JSON files in the data folder, and hands
 * them straight to the packet parser during an offline session. The timer test checks when a Timer
 * counts as ready.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Events;
using Timer = Assets.Scripts.Others.Timer;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void TheSixCataloguesLoadWithIconsAndRaiseAllDatabasesInizializedOnce()
        {
            Harness.Scene(Example.Scenes.Login);
            new GameObject("TaskExecutor").AddComponent<TaskExecutorScript>();
            new GameObject("Databases").AddComponent<Databases>();
            Harness.Frames(1);
            Harness.Offline();
            int raised = 0;
            // The handler counts raises so the test can require exactly one all-loaded event for
            // the six catalogues. The event is static, so the finally block removes the handler to
            // stop it counting in later tests.
            System.Action onAll = () => raised++;
            OthersEvents.OnAllDatabasesInizialized += onAll;
            try
            {
                // The login reply goes first and the six database replies follow, all joined into
                // one array so the parser receives them in a single call.
                var packets = Server.Build(Packets.LoginReponse, true, string.Empty).ToList();
                foreach (string name in new[] { "EquipmentsDB", "ItemsDB", "UnitsDB", "VehiclesDB", "WeaponsDB", "WorldObjectsDB" })
                    packets.AddRange(Server.Build(Packets.DataBaseReponse, name, File.ReadAllText(Path.Combine(Harness.DataDir, name + ".json"))));
                Assets.Scripts.Network.PacketsManager.Parser(packets.ToArray());
                Harness.Frames(3);

                Assert.Equal(1, raised);
                Assert.Equal(7, Databases.ItemsDB.Items.Count);
                Assert.All(Databases.ItemsDB.Items, item => Assert.NotNull(item.Texture));
                Assert.Equal("ak47", Databases.WeaponsDB.GetWeaponByItemId(1).PrefabName);
                Assert.Equal(6, Databases.WorldObjectsDB.GetWorldObjectByItemId(6).ItemID);
                Assert.Equal("Wall", Databases.WorldObjectsDB.GetWorldObjectById(2).PrefabName);
                // Asking for world object 9 must give an entry whose ID is 0, not a null
                // reference.
                Assert.Equal(0, Databases.WorldObjectsDB.GetWorldObjectById(9).ID);
                Assert.Empty(Databases.UnitsDB.Units);
            }
            finally
            {
                OthersEvents.OnAllDatabasesInizialized -= onAll;
            }
        }

        [Fact]
        public void TimersCountMillisecondsFromTheirStartOrReset()
        {
            // A negative duration is ready at once. With 100 ms, ForceReady makes the timer ready
            // and Reset starts the count again; after a 120 ms sleep, 20 ms past the duration, it
            // is ready once more.
            Assert.True(new Timer(-1).IsReady);

            var timer = new Timer(100);
            Assert.False(timer.IsReady);
            timer.ForceReady();
            Assert.True(timer.IsReady);
            timer.Reset();
            Assert.False(timer.IsReady);
            Thread.Sleep(120);
            Assert.True(timer.IsReady);
        }
    }
}
