/*
 * Tests building previews and objects the server places. Slot 6 shows a preview under the weapon
 * anchor that follows the camera pitch, turns with the scroll wheel and is placed with the left
 * mouse button. Packets from the server add and remove tagged objects by name.
 */
using Assets.Scripts.Player;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WorldObjectTests
    {
        [Fact]
        public void APreviewSnapsTurnsAndIsPlaced()
        {
            Harness.Ready("Alice");
            Transform camera = GameObject.Find("Main Camera").transform;
            // At a pitch of 45 degrees the preview sits at (0, 0, 1.5) on layer 2.
            camera.localEulerAngles = new Vector3(45, 0, 0);
            Harness.Press("Slot 6");
            Transform preview = GameObject.Find("WeaponAnchor").transform.GetChild(0);
            Assert.Equal(2, preview.gameObject.layer);
            Assert.True(Vector3.Distance(new Vector3(0, 0, 1.5f), preview.position) < 0.001f);

            // A scroll of -1 turns the preview to 315 degrees, a 45 degree step; +1 brings it back
            // to 0.
            Input.SetAxis("Mouse ScrollWheel", -1);
            Harness.Frames(2);
            Assert.Equal(315, preview.eulerAngles.y, 2);
            Input.SetAxis("Mouse ScrollWheel", 1);
            Harness.Frames(2);
            Assert.Equal(0, preview.eulerAngles.y, 2);

            Input.SetMouseButton(0, true);
            Harness.Frames(1);
            Input.SetMouseButton(0, false);
            Harness.Until(() => GameObject.Find("Foundation_1"));
            Assert.True(Vector3.Distance(new Vector3(0, 0, 1.5f), GameObject.Find("Foundation_1").transform.position) < 0.001f);
            // Placing deselects the slot and uses one item from slot 5, leaving a stack of 4.
            Assert.Equal(-1, GameObject.Find("Alice").GetComponent<PlayerInventory>().SelectedSlot);
            Harness.Until(() => PlayerInventory.Inventory[5].Stack == 4);

            // After the item in slot 6 is moved into slot 5, pressing Slot 6 at a pitch of 10
            // degrees shows no wall preview. Pitching to 45 makes one appear on the next frame.
            PlayerInventory.MoveItem(6, 5);
            camera.localEulerAngles = new Vector3(10, 0, 0);
            Harness.Press("Slot 6");
            Assert.Null(GameObject.Find("Wall(Clone)"));
            camera.localEulerAngles = new Vector3(45, 0, 0);
            Harness.Frames(1);
            Assert.NotNull(GameObject.Find("Wall(Clone)"));
        }

        [Fact]
        public void WorldObjectsAppearAtTheirPlaceAndAreRemoved()
        {
            Harness.Ready("Alice");
            // The object named Wall_9 must appear at (3, 0, 4) with a yaw of 90 degrees and the
            // WorldObjectNetwork tag.
            Harness.Feed(Packets.WorldObject, "Wall_9", 2, new Vector { X = 3, Z = 4 }, new Vector { Y = 90 });
            Harness.Frames(1);
            GameObject wall = GameObject.Find("Wall_9");
            Assert.Equal("WorldObjectNetwork", wall.tag);
            Assert.Equal(new Vector3(3, 0, 4), wall.transform.position);
            Assert.Equal(90, wall.transform.eulerAngles.y, 2);

            Harness.Feed(Packets.RemoveWorldObject, "Wall_9");
            Harness.Frames(1);
            Assert.Null(GameObject.Find("Wall_9"));
        }
    }
}
