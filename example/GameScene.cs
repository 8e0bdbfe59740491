// Unity's part: the scene and its prefabs, built and wired as the editor would load them, on the
// stand-ins in stubs/. The tests build the same scene.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GameScene
{
    /// <summary>
    /// Top edge of the floor. The Floor wall is centred at FloorTop - 0.5 with height 1, so -28.625
    /// ± 0.5 puts its top at -28.125. The ceiling mirrors it with its bottom at 28.125, which
    /// leaves an open height of 56.25.
    /// </summary>
    public const float FloorTop = -28.125f;
    public readonly NetworkManager Network;
    public readonly RelayManager Relay;
    public readonly GameObject Menu, Settings, MinimapCamera;
    public readonly TMP_Text Status, JoinLabel, Speed, WeaponLabel, Players;
    public readonly TMP_InputField JoinCode;
    public readonly Camera MainCamera;

    /// <summary>
    /// Engine.Reset comes first, so the new scene starts with no objects, coroutines or pending
    /// destroys from an earlier one. Nothing below wakes yet: no Awake or OnEnable runs until the
    /// first Engine.Frame loads the scene, so every wired field is in place before any component
    /// reads it.
    /// </summary>
    public GameScene()
    {
        Engine.Reset();
        LayerMask.layers["MinimapBlip"] = 8;

        var network = new GameObject("NetworkManager");
        Network = network.AddComponent<NetworkManager>();
        network.AddComponent<UnityTransport>();
        Network.PlayerPrefab = Ship();
        Relay = new GameObject("RelayManager").AddComponent<RelayManager>();
        new GameObject("WorldManager").AddComponent<WorldManager>();

        var canvas = new GameObject("Canvas");
        Menu = Child("MainMenuPanel", canvas);
        JoinCode = Child("JoinCode", Menu).AddComponent<TMP_InputField>();
        Status = Label("Status", Menu);
        // Wire sets each named field by reflection, as the editor would. MainMenu's Awake then
        // subscribes to these buttons and to RelayManager's events on the first frame.
        Wire(new GameObject("MainMenu").AddComponent<MainMenu>(), ("menuPanel", Menu), ("hostButton", Button("Host", Menu)),
            ("localButton", Button("Local", Menu)), ("joinButton", Button("Join", Menu)), ("joinCodeInput", JoinCode),
            ("statusLabel", Status), ("relayManager", Relay));

        Settings = Child("SettingsPanel", canvas);
        JoinLabel = Label("JoinLabel", Settings);
        Wire(new GameObject("SettingsScreen").AddComponent<SettingsScreen>(), ("settingsPanel", Settings),
            ("mainMenuButton", Button("MainMenu", Settings)), ("joinLabel", JoinLabel), ("relayManager", Relay));
        // This is hidden before the scene is loaded, so no OnDisable is sent. The first frame
        // wakes only objects that are active then, so the panel's children stay unwoken.
        Settings.SetActive(false);

        Speed = Label("Speed", canvas);
        Wire(Speed.gameObject.AddComponent<SpeedHUD>(), ("label", Speed));
        WeaponLabel = Label("Weapon", canvas);
        Wire(WeaponLabel.gameObject.AddComponent<WeaponHUD>(), ("label", WeaponLabel));
        Players = Label("Players", canvas);
        Wire(Players.gameObject.AddComponent<PlayerCountHUD>(), ("label", Players));

        var main = new GameObject("Main Camera") { tag = "MainCamera" };
        main.transform.position = new Vector3(0f, 0f, -10f);
        MainCamera = main.AddComponent<Camera>();
        main.AddComponent<CameraController>();

        var bounds = new GameObject("MinimapBounds").AddComponent<MinimapBounds>();
        MinimapCamera = new GameObject("MinimapCamera");
        MinimapCamera.transform.position = new Vector3(0f, 0f, -10f);
        var minimapCamera = MinimapCamera.AddComponent<Camera>();
        minimapCamera.aspect = 1f;
        Wire(new GameObject("Minimap").AddComponent<MinimapController>(), ("bounds", bounds), ("minimapCamera", minimapCamera));
        // The blip prefab lies outside the scene, so it gets no frame messages and only serves as
        // the template held in blipPrefab.
        var blip = Engine.NewPrefab("Blip");
        blip.AddComponent<SpriteRenderer>();
        blip.AddComponent<MinimapBlip>();
        Wire(new GameObject("MinimapBlipManager").AddComponent<MinimapBlipManager>(), ("blipPrefab", blip),
            ("minimapObjects", new[] { MinimapCamera }));

        // The walls enclose a field 100 wide and 56.25 tall. The side walls sit at ±50.5 with
        // width 1, so their inner faces are at ±50, and their height of 58.25 spans ±29.125 to
        // meet the outer faces of the floor and ceiling. The 102-wide floor and ceiling reach the
        // side walls' outer faces at ±51.
        Wall("Floor", 0f, FloorTop - 0.5f, 102f, 1f);
        Wall("Ceiling", 0f, -FloorTop + 0.5f, 102f, 1f);
        Wall("LeftWall", -50.5f, 0f, 1f, 58.25f);
        Wall("RightWall", 50.5f, 0f, 1f, 58.25f);
        Respawn(-20f, 0f);
        Respawn(20f, 30f);
    }

    // The player's ship: its own components start off where NetworkShipController switches them on.
    private static GameObject Ship()
    {
        var ship = Engine.NewPrefab("Ship");
        ship.tag = "Player";
        ship.transform.position = new Vector3(0f, FloorTop + 4f, 0f);
        ship.AddComponent<NetworkObject>();
        ship.AddComponent<Rigidbody2D>();
        ship.AddComponent<CircleCollider2D>();
        ship.AddComponent<SpriteRenderer>();
        ship.AddComponent<AudioSource>();
        ship.AddComponent<AudioListener>();
        var particles = ship.AddComponent<ParticleSystem>();
        var emission = particles.emission;
        emission.rateOverTime = 40f;
        var controller = ship.AddComponent<ShipController>();
        Wire(controller, ("thrustParticles", particles), ("thrusterClips", new[] { new AudioClip { name = "thrust" } }));
        controller.enabled = false;
        ship.AddComponent<PlayerInput>().enabled = false;
        ship.AddComponent<PlayerInputRouter>().enabled = false;
        ship.AddComponent<ShipBounce>().enabled = false;
        // These are two Weapon components on one object, told apart only by their wired values.
        // The list below fixes their order: the blaster is at index 0 and the bomb at index 1.
        var blaster = Wire(ship.AddComponent<Weapon>(), ("shotPrefab", Shot("BlasterShot")), ("launchSpeed", 15f), ("lifetime", 2f));
        var bomb = Wire(ship.AddComponent<Weapon>(), ("shotPrefab", Shot("Bomb")), ("launchSpeed", 0f), ("lifetime", 4f));
        // When NetworkManager clones the ship, Engine's Remap rebuilds this list with the clone's
        // own two Weapons, because both lie inside the copied object.
        Wire(ship.AddComponent<WeaponManager>(), ("weapons", new List<MonoBehaviour> { blaster, bomb }));
        ship.AddComponent<NetworkWeaponManager>();
        ship.AddComponent<NetworkShipController>();
        var death = Engine.NewPrefab("DeathParticle");
        death.AddComponent<ParticleSystem>();
        // The death prefab is not a child of the ship, so every clone keeps pointing at this same
        // prefab.
        Wire(ship.AddComponent<NetworkShipHealth>(), ("deathParticlePrefab", death), ("deathSpeedFraction", 0.5f));
        return ship;
    }

    private static GameObject Shot(string name)
    {
        var shot = Engine.NewPrefab(name);
        shot.AddComponent<Rigidbody2D>();
        shot.AddComponent<SpriteRenderer>();
        return shot;
    }

    private static void Wall(string name, float x, float y, float width, float height)
    {
        // A wall has no Rigidbody2D, so the physics step gives it zero inverse mass. The moving
        // body takes the whole push-out, and the wall never moves.
        var wall = new GameObject(name) { tag = "Wall" };
        wall.transform.position = new Vector3(x, y, 0f);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
    }

    private static void Respawn(float x, float rotation)
    {
        var point = new GameObject("Respawn") { tag = "Respawn" };
        point.transform.position = new Vector3(x, FloorTop + 4f, 0f);
        point.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    private static TMP_Text Label(string name, GameObject parent) => Child(name, parent).AddComponent<TMP_Text>();
    private static Button Button(string name, GameObject parent) => Child(name, parent).AddComponent<Button>();

    // What the editor's serialized fields would hold.
    private static T Wire<T>(T component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
        return component;
    }

    public static IEnumerable<T> Shown<T>() where T : Component =>
        Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    // Presses the shown Button on the object of that name; false when none shows.
    public bool Click(string name)
    {
        // When several shown buttons share the name, the first one in the unordered results is
        // pressed.
        var button = Shown<Button>().FirstOrDefault(b => b.gameObject.name == name);
        button?.onClick.Invoke();
        return button != null;
    }

    public static InputAction Action(string name) =>
        ShipController.LocalInstance?.GetComponent<PlayerInput>().actions[name];

    public static NetworkShipController[] Ships() => Shown<NetworkShipController>().ToArray();
}
