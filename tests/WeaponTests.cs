/*
 * Tests the equipped rifle: firing, aiming and reloading. Equip logs in Alice, presses Slot 1 and
 * returns the gun under the weapon anchor. Sent shots and reload requests are recorded through
 * PacketsManagerEvents handlers removed in finally blocks. Rounds in the magazine are read from
 * Option1 of slot 0, spare ammo from the stack of slot 1.
 */
using System.Collections.Generic;
using System.Threading;
using Assets.Scripts.Events;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WeaponTests
    {
        private static ArmBase Equip()
        {
            Harness.Ready("Alice");
            Harness.Press("Slot 1");
            Harness.Frames(1);
            return GameObject.Find("WeaponAnchor").GetComponentsInChildren<ArmBase>()[0];
        }

        [Fact]
        public void FiringSpendsARoundAndNamesTheHitUntilTheMagazineIsEmpty()
        {
            var shots = new List<PacketsStructures.FireGunStruct>();
            System.Action<PacketsStructures.FireGunStruct> onFire = shot => shots.Add(shot);
            PacketsManagerEvents.OnSendFireGun += onFire;
            try
            {
                ArmBase gun = Equip();
                // A wall named Wall_7, placed 6 units ahead, must be the name the single shot
                // reports as hit.
                var wall = (GameObject)Object.Instantiate(Resources.Load("Prefab/WorldObjects/Wall"));
                wall.name = "Wall_7";
                wall.transform.position = new Vector3(0.4f, 1, 6);

                Harness.Press("Fire1");
                Assert.Equal("Wall_7", Assert.Single(shots).TouchedPlayerName);
                // One round is spent, leaving 29, and a bullet is spawned.
                Assert.Equal(29, PlayerInventory.Inventory[0].Option1);
                Assert.Contains("fire", gun.animation.Played);
                Assert.NotNull(GameObject.Find("Bullet(Clone)"));

                // Waiting 150 ms before the second press ties its refusal to the emptied magazine,
                // and no second shot is recorded.
                Thread.Sleep(150);
                PlayerInventory.Inventory[0].Option1 = 0;
                Harness.Press("Fire1");
                Assert.Single(shots);
            }
            finally
            {
                PacketsManagerEvents.OnSendFireGun -= onFire;
            }
        }

        [Fact]
        public void AimingZoomsAndReloadNeedsAmmoAndRoom()
        {
            int reloads = 0;
            System.Action onReload = () => reloads++;
            PacketsManagerEvents.OnSendReloadGun += onReload;
            try
            {
                ArmBase gun = Equip();
                GameObject camera = GameObject.Find("Main Camera");
                // Holding Fire2 narrows the view to 40 and sets the aim ratio to 0.5; releasing it
                // restores 60.
                Input.SetButton("Fire2", true);
                Harness.Frames(1);
                Assert.Equal(40, camera.camera.fieldOfView);
                Assert.Equal(0.5f, camera.GetComponent<MouseLook>().currentAimRacio);
                Input.SetButton("Fire2", false);
                Harness.Frames(1);
                Assert.Equal(60, camera.camera.fieldOfView);

                Harness.Until(() => GameObject.Find("ServerConnectionPrefab").GetComponent<ServerConnection>().IsConnected);
                Harness.Frames(5);
                // A full magazine is not reloaded, so no request goes out.
                Harness.Press("Reload");
                Assert.Equal(0, reloads);

                // An empty magazine with no ammo in slot 1 is also refused; the ammo slot is saved
                // so it can be put back.
                PlayerInventory.Inventory[0].Option1 = 0;
                Assets.Scripts.Database.Slot ammo = PlayerInventory.Inventory[1];
                PlayerInventory.Inventory[1] = new Assets.Scripts.Database.Slot();
                Harness.Press("Reload");
                Assert.Equal(0, reloads);

                PlayerInventory.Inventory[1] = ammo;
                // With both conditions met, one request is sent and the reload animation plays;
                // the magazine ends at 30 while slot 1 shows 60.
                Harness.Press("Reload");
                Assert.Equal(1, reloads);
                Assert.Contains("reload", gun.animation.Played);
                Harness.Until(() => PlayerInventory.Inventory[0].Option1 == 30 && PlayerInventory.Inventory[1].Stack == 60);
            }
            finally
            {
                PacketsManagerEvents.OnSendReloadGun -= onReload;
            }
        }
    }
}
