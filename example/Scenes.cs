// The engine's part of the start: builds the two scenes and the prefabs as the project's scenes
// would hold them. Art is a blank placeholder.
using System.IO;
using Assets.Scripts.Database;
using Assets.Scripts.Player;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Prefabs and icons are built and registered at once from the data folder, while each scene is
    /// handed over as a callback that builds its objects. Program calls Register before loading the
    /// login scene.
    /// </summary>
    public static class Scenes
    {
        public const string Login = "Login";
        public const string Game = "LostIsland";

        /// <summary>
        /// Registers both scenes, and the prefabs and icons for the server's catalogue in dataDir.
        /// </summary>
        public static void Register(string dataDir)
        {
            Engine.RegisterScene(Login, () => new GameObject("ConnectionGUI").AddComponent<ConnectionGUI>());
            Engine.RegisterScene(Game, BuildGame);

            Engine.RegisterAsset("Prefab/PlayerNetwork", PlayerNetwork());
            // The pickup box is half a unit each way and tagged ItemObjectNetwork. It gets its
            // collider from Box and a Renderer here.
            GameObject pickup = Box("ItemPickup", null, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f), "ItemObjectNetwork");
            pickup.AddComponent<ItemPickup>();
            pickup.AddComponent<Renderer>();
            Engine.RegisterAsset("Prefab/ItemPickup", pickup);

            Engine.RegisterAsset("Images/ItemsIcon/unknown", new Texture2D { name = "unknown" });
            foreach (Item item in BaseDB.Load<ItemsDB>(File.ReadAllText(Path.Combine(dataDir, "ItemsDB.json"))).Items)
                Engine.RegisterAsset("Images/ItemsIcon/" + item.Icon, new Texture2D { name = item.Icon });

            // This one bullet object is registered as a prefab and also given to every gun as its
            // bullet, so all weapons share it.
            var bullet = new GameObject("Bullet");
            bullet.AddComponent<Rigidbody>();
            Engine.RegisterAsset("Prefab/Bullet", bullet);
            foreach (Weapon weapon in BaseDB.Load<WeaponsDB>(File.ReadAllText(Path.Combine(dataDir, "WeaponsDB.json"))).Weapons)
                Engine.RegisterAsset("Prefab/Weapons/" + weapon.PrefabName, Gun(weapon.PrefabName, bullet.transform));

            foreach (WorldObject worldObject in BaseDB.Load<WorldObjectsDB>(File.ReadAllText(Path.Combine(dataDir, "WorldObjectsDB.json"))).WorldObjects)
            {
                var root = new GameObject(worldObject.PrefabName) { tag = "WorldObjectNetwork" };
                // Foundations get a flat 5 by 0.5 by 5 slab; every other world object gets an
                // upright 5 by 3 by 0.3 panel.
                Vector3 size = worldObject.Foundation ? new Vector3(5, 0.5f, 5) : new Vector3(5, 3, 0.3f);
                // The box is a child named like the root, so the collider and renderer sit on the
                // child, not on the root.
                Box(worldObject.PrefabName, root.transform, Vector3.zero, size, "WorldObjectNetwork").AddComponent<Renderer>();
                Engine.RegisterAsset("Prefab/WorldObjects/" + worldObject.PrefabName, root);
            }
        }

        /// <summary>
        /// Each object is created before the fields that point at it are set: the inventory gets
        /// the camera and anchor, the manager gets the player, and the arms camera gets the main
        /// camera.
        /// </summary>
        private static void BuildGame()
        {
            new GameObject("TaskExecutor").AddComponent<TaskExecutorScript>();

            var serverConnection = new GameObject("ServerConnectionPrefab");
            serverConnection.AddComponent<ServerConnection>();
            serverConnection.AddComponent<Databases>();
            var manager = serverConnection.AddComponent<GameObjectNetworkManager>();

            // Centred one unit up with unit size, so its base is at 0.5.
            GameObject player = Box("MePlayerObject", null, new Vector3(0, 1, 0), Vector3.one, "Player");
            player.AddComponent<PlayerInfo>();
            var inventory = player.AddComponent<PlayerInventory>();
            inventory.ControlledByPlayer = true;
            player.AddComponent<CharacterMotor>();
            Child("Bip001 Head", player.transform, new Vector3(0, 0.4f, 0));
            GameObject camera = Child("Main Camera", player.transform, new Vector3(0, 0.4f, 0));
            camera.AddComponent<Camera>();
            camera.AddComponent<MouseLook>();
            camera.AddComponent<PlayerInteract>();
            // Offset 0.3 right, 0.3 down and 0.5 ahead in the camera's own axes; being a child of
            // the camera, it moves with the view.
            GameObject anchor = Child("WeaponAnchor", camera.transform, new Vector3(0.3f, -0.3f, 0.5f));
            inventory.MainCameraTransform = camera.transform;
            inventory.WeaponTransform = anchor.transform;
            manager.MainPlayerGameObject = player;

            var armsCamera = new GameObject("ArmsCamera");
            armsCamera.AddComponent<Camera>();
            armsCamera.AddComponent<ArmsCameraScript>().MainCamera = camera.transform;

            var hud = new GameObject("HUD");
            hud.AddComponent<ChatGUI>();
            hud.AddComponent<InventoryGUI>();
            hud.AddComponent<PlayersOnlineGUI>();
            hud.AddComponent<PlayerInfoGUI>();
            hud.AddComponent<HideMouse>();

            // 200 by 1 by 200, centred at -0.5, so its top face lies at y 0.
            Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200), "Untagged");
        }

        /// <summary>
        /// Remote players share this one prefab: a body box and a head, plus a weapon child whose
        /// SameLocalRotationThat is given the head.
        /// </summary>
        private static GameObject PlayerNetwork()
        {
            var root = new GameObject("PlayerNetwork") { tag = "PlayerNetwork" };
            root.AddComponent<PlayerInfo>();
            root.AddComponent<CharacterMotor>();
            Box("Body", root.transform, Vector3.zero, new Vector3(1, 2, 1), "Untagged");
            GameObject head = Child("Bip001 Head", root.transform, new Vector3(0, 0.4f, 0));
            GameObject weapon = Child("Weapon", root.transform, new Vector3(0.3f, 0.1f, 0.5f));
            weapon.AddComponent<SameLocalRotationThat>().SameThat = head.transform;
            return root;
        }

        private static GameObject Gun(string prefabName, Transform bullet)
        {
            var gun = new GameObject(prefabName);
            gun.AddComponent<Animation>();
            gun.AddComponent<AudioSource>();
            // The component type is the one in ak47's assembly whose full name equals the prefab
            // name, or ak47 when none does; the cast needs that type to derive from ArmBase.
            var arm = (ArmBase)gun.AddComponent(typeof(ak47).Assembly.GetType(prefabName) ?? typeof(ak47));
            // The spawn point sits 0.8 units ahead of the gun's origin.
            arm.SpawnPointTransform = Child("SpawnPoint", gun.transform, new Vector3(0, 0, 0.8f)).transform;
            arm.BulleTransform = bullet;
            arm.FireAudioClip = new AudioClip { name = "fire" };
            arm.ReloadAudioClip = new AudioClip { name = "reload" };
            arm.BaseScale = Vector3.one;
            return gun;
        }

        private static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, string tag)
        {
            GameObject box = Child(name, parent, position);
            box.tag = tag;
            // Size is the local scale, so it multiplies with any parent's scale.
            box.transform.localScale = size;
            box.AddComponent<Collider>();
            return box;
        }

        private static GameObject Child(string name, Transform parent, Vector3 localPosition)
        {
            var child = new GameObject(name);
            // The parent is set before the local position, so the position is relative to that
            // parent; a null parent makes a root object.
            child.transform.parent = parent;
            child.transform.localPosition = localPosition;
            return child;
        }
    }
}
