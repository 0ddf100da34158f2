/*
 * Exercises the local player's inventory: slot buttons drawn on the HUD, slot keys that equip,
 * deselect or use items, dragging and clicking in the bag window, and undoing a change when it
 * cannot be sent. State is read from the static PlayerInventory.Inventory array and from the
 * engine's control list. The assertions rely on button order in that list following slot order.
 */
using System.Linq;
using Assets.Scripts.Player;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Finds the slot button whose tooltip begins with the item name.
        /// </summary>
        private static GuiControl Slot(string itemName)
        {
            return Harness.Control("Button", c => c.Tooltip.StartsWith(itemName));
        }

        [Fact]
        public void TheInventoryIsShownAndSingleSlotRepliesUpdateIt()
        {
            Harness.Ready("Alice");
            GuiControl ammo = Slot("Rifle ammo");
            Assert.Equal("60", ammo.Text);
            Assert.True(ammo.HasImage);
            Assert.Equal(18, PlayerInventory.Inventory.Length);

            // Slot 1 is valid and its button, the second one, must then show 7. Slot 18 is one
            // past the last index of the 18-slot array and must be ignored without an
            // IndexOutOfRangeException being logged.
            Harness.Feed(Packets.InventoryContentsByIdReponse, 1, 3, 7, 0, 0, 0);
            Harness.Feed(Packets.InventoryContentsByIdReponse, 18, 3, 9, 0, 0, 0);
            Harness.Frames(1);

            Assert.Equal("7", Engine.Controls.Where(c => c.Kind == "Button").ElementAt(1).Text);
            Assert.False(Harness.Logged("IndexOutOfRangeException"));
        }

        [Fact]
        public void SlotKeysEquipAWeaponDeselectAndUseOtherItems()
        {
            Harness.Ready("Alice");
            Transform anchor = GameObject.Find("WeaponAnchor").transform;
            var inventory = GameObject.Find("Alice").GetComponent<PlayerInventory>();

            // Slot 1 holds the rifle: the first press selects index 0 and puts an ak47 clone under
            // the weapon anchor, and a second press deselects it (-1) and removes it.
            Harness.Press("Slot 1");
            Assert.Equal(0, inventory.SelectedSlot);
            Assert.Equal("ak47(Clone)", anchor.GetChild(0).name);

            Harness.Press("Slot 1");
            Assert.Equal(-1, inventory.SelectedSlot);
            Assert.Equal(0, anchor.childCount);

            // Slot 3 holds canned food, which is used rather than selected: hunger reaches 100 and
            // the stack drops to 2.
            Harness.Press("Slot 3");
            Assert.Equal(-1, inventory.SelectedSlot);
            Harness.Until(() => GameObject.Find("Alice").GetComponent<PlayerInfo>().Hunger == 100);
            Harness.Until(() => Slot("Canned food").Text == "2");
        }

        [Fact]
        public void TheBagMovesDropsAndSplitsByMouse()
        {
            Harness.Ready("Alice");
            Harness.Press("Inventory");
            Assert.True(Screen.showCursor);
            Assert.Contains(Engine.Controls, c => c.Kind == "Window" && c.Text == "Inventory");
            // The eighth button, index 7, is an empty bag slot; dropping the ammo on it moves item
            // 2 from slot 1 to slot 7.
            GuiControl emptyBagSlot = Engine.Controls.Where(c => c.Kind == "Button").ElementAt(7);

            Harness.Drag(Slot("Rifle ammo"), new Vector2(emptyBagSlot.Rect.x + 5, emptyBagSlot.Rect.y + 5));
            Assert.Equal(2, PlayerInventory.Inventory[7].ItemID);
            Assert.Equal(0, PlayerInventory.Inventory[1].ItemID);

            // Clicking with button argument 2 splits the stack of 60 into 30 in slot 1 and 30 in
            // slot 7.
            Harness.Click(Slot("Rifle ammo"), 2);
            Harness.Until(() => PlayerInventory.Inventory[1].Stack == 30 && PlayerInventory.Inventory[7].Stack == 30);

            // Releasing outside the window, at (900, 300), drops the water bottle: slot 3 empties
            // and a Drop1 object appears.
            Harness.Drag(Slot("Water bottle"), new Vector2(900, 300));
            Assert.Equal(0, PlayerInventory.Inventory[3].ItemID);
            Harness.Until(() => GameObject.Find("Drop1"));

            Harness.Press("Inventory");
            Assert.False(Screen.showCursor);
            Assert.DoesNotContain(Engine.Controls, c => c.Kind == "Window");
        }

        [Fact]
        public void AMoveWhoseSendFailsIsUndone()
        {
            Harness.Ready("Alice");
            // With the connection down, the move and the drop cannot be sent, so after each call
            // the inventory must read as before.
            Harness.Offline();
            PlayerInventory.MoveItem(0, 1);
            Assert.Equal(1, PlayerInventory.Inventory[0].ItemID);
            Assert.Equal(2, PlayerInventory.Inventory[1].ItemID);

            PlayerInventory.DropItem(0);
            Assert.Equal(1, PlayerInventory.Inventory[0].ItemID);
        }
    }
}
