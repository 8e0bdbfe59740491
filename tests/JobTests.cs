/*
 * Plays the example's game scene through its buttons, input actions and the Escape key, moving the
 * engine on by single frames or by seconds of game time, then checks menus, labels, ships, effects
 * and network state. SceneTest gives each test a fresh GameScene and one frame, and its helpers
 * follow each action with a frame so that its effect shows before the next assertion. The local
 * ship, the engine's scene, the pressed keys and the relay's folder are static or on disk and so
 * shared, which is why the assembly attribute turns parallel runs off.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's scene, loaded, with what a player does to it.
public abstract class SceneTest
{
    /// <summary>
    /// xUnit builds the test class once per test, so every test gets its own scene.
    /// </summary>
    protected readonly GameScene Scene = new GameScene();

    /// <summary>
    /// One frame first, so that the scene has loaded and its components have woken before a test
    /// looks at it.
    /// </summary>
    protected SceneTest() => Engine.Frame();

    /// <summary>
    /// Read anew on each use, so it follows whichever ship the static currently names instead of
    /// holding an earlier one.
    /// </summary>
    protected static ShipController Ship => ShipController.LocalInstance;
    protected static Rigidbody2D Body => Ship.Rb;
    /// <summary>
    /// Single throws unless exactly one ship is not owned here, so this needs exactly one
    /// ConnectRemoteClient call first.
    /// </summary>
    protected static NetworkShipController Remote => GameScene.Ships().Single(s => !s.IsOwner);
    /// <summary>
    /// The conversion to Vector2 drops z, so the ship and a camera at z -10 compare equal when x
    /// and y match.
    /// </summary>
    protected static Vector2 Position(Component c) => c.transform.position;

    protected void Host()
    {
        Scene.Click("Host");
        // After these 1.5 seconds the tests expect the menu hidden and the local ship spawned.
        Engine.Run(1.5f);
    }

    protected static void Press(string action, object value = null)
    {
        // The value is null for button actions such as Thrust and a Vector2 for Move; the frame
        // after it lets the ship act on it.
        GameScene.Action(action).Perform(value);
        Engine.Frame();
    }

    protected static void Key()
    {
        // The stub clears pressed keys when a frame ends, so each call is one press; one press
        // shows the settings panel and the next hides it.
        Input.PressKey(KeyCode.Escape);
        Engine.Frame();
    }

    protected static void Place(Component ship, float x, float y, Vector2 velocity)
    {
        // Setting the transform and body directly skips physics for this step; the test's next
        // frames carry on from the new state.
        ship.transform.position = new Vector3(x, y, 0f);
        ship.GetComponent<Rigidbody2D>().linearVelocity = velocity;
    }

    /// <summary>
    /// Private fields of base classes are not found by GetField, and a missing name gives null, so
    /// GetValue then throws NullReferenceException.
    /// </summary>
    protected static object Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
}

// One test a job of JOBS.md, on the example's scene, played through its buttons and actions.
public class JobTests : SceneTest
{
    [Fact]
    public void Start_ShowsTheMainMenuSignedIn()
    {
        // Only the constructor's single frame has run, so the menu and the anonymous sign-in must
        // both be ready after it.
        Assert.True(Scene.Menu.activeInHierarchy);
        Assert.True(AuthenticationService.Instance.IsSignedIn);
        Assert.Equal("", Scene.Status.text);
    }

    [Fact]
    public void HostOnline_ShowsTheJoinCodeAndSpawnsTheShip()
    {
        Host();
        Assert.False(Scene.Menu.activeInHierarchy);
        Assert.True(Ship.GetComponent<NetworkShipController>().IsOwner);
        Key();
        // The pattern fits the six-character codes of uppercase letters and digits that the relay
        // hands out.
        Assert.Matches("^Join Code: [A-Z0-9]{6}$", Scene.JoinLabel.text);
    }

    [Fact]
    public async Task Join_TheCodeOfAnotherCopy_MakesAClientWithItsShip()
    {
        // Goes through the same relay folder that a second copy of the game would use, so Join
        // finds the code; the stub ignores the 7.
        var allocation = await RelayService.Instance.CreateAllocationAsync(7);
        Scene.JoinCode.text = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
        Scene.Click("Join");
        Engine.Frame();
        Assert.True(Scene.Network.IsClient && !Scene.Network.IsServer);
        // Netcode gives the server the id 0, so a client's id must differ from it, and the local
        // ship must be owned by that id.
        Assert.NotEqual(0ul, Scene.Network.LocalClientId);
        Assert.Equal(Scene.Network.LocalClientId, Ship.GetComponent<NetworkObject>().OwnerClientId);
        Assert.False(Scene.Menu.activeInHierarchy);
    }

    [Fact]
    public void HostLocally_UsesLoopbackWithNoJoinCode()
    {
        Scene.Click("Local");
        Engine.Frame();
        // The host listens on loopback at port 7777, UnityTransport's default, with no relay, so
        // the settings panel later shows no code.
        Assert.Equal(("127.0.0.1", (ushort)7777), Scene.Network.GetComponent<UnityTransport>().ConnectionData);
        Assert.NotNull(Ship);
        Key();
        Assert.Equal("(not hosting)", Scene.JoinLabel.text);
    }

    [Fact]
    public void Pause_TakesNoInputWhileSettingsShow()
    {
        Host();
        Key();
        Assert.True(Scene.Settings.activeInHierarchy);
        // With the settings panel open, the action fires but must not reach the ship; after the
        // second Key closes the panel, the same action thrusts.
        Press("Thrust");
        Assert.False(Ship.IsThrusting);
        Key();
        Press("Thrust");
        Assert.True(Ship.IsThrusting);
    }

    [Fact]
    public void MainMenuButton_DisconnectsAndShowsTheMenu()
    {
        Host();
        Key();
        var input = Ship.GetComponent<PlayerInput>();
        Scene.Click("MainMenu");
        // Checked before any frame runs; the menu, the disconnection and the removal of every ship
        // only show after the next frame.
        Assert.True(input.enabled);
        Engine.Frame();
        Assert.True(Scene.Menu.activeInHierarchy);
        Assert.False(Scene.Settings.activeInHierarchy);
        Assert.False(Scene.Network.IsListening);
        Assert.Empty(GameScene.Ships());
        Assert.Equal("0", Scene.Players.text);
    }

    [Fact]
    public void Fly_TurnsThrustsAlongTheNoseAndFalls()
    {
        Host();
        Press("Thrust");
        Engine.Run(1f);
        Assert.True(Body.linearVelocity.y > 3f);
        Assert.True(Ship.GetComponent<ParticleSystem>().isPlaying && Ship.GetComponent<AudioSource>().isPlaying);
        GameScene.Action("Thrust").Cancel();
        float climbing = Body.linearVelocity.y;
        Engine.Run(0.5f);
        // With thrust released, the upward speed must drop by more than 2 in half a second, and
        // the particles must stop.
        Assert.True(Body.linearVelocity.y < climbing - 2f);
        Assert.False(Ship.GetComponent<ParticleSystem>().isPlaying);
        Press("Move", new Vector2(1f, 0f));
        Engine.Run(0.5f);
        // Turning right for half a second brings z near 270, where up = (-sin 270°, cos 270°) =
        // (1, 0), so the nose points along +x.
        Assert.InRange(Ship.transform.eulerAngles.z, 260f, 280f);
        Place(Ship, 0f, 0f, new Vector2(50f, 0f));
        Engine.Run(0.05f);
        // A speed of 50 set directly comes back near MaxSpeed within 0.05 seconds.
        Assert.InRange(Body.linearVelocity.magnitude, Ship.MaxSpeed - 0.1f, Ship.MaxSpeed + 0.1f);
    }

    [Fact]
    public void Brake_TurnsAgainstTheMotionAndRestsOnTheFloor()
    {
        Host();
        Press("CancelMovement");
        Engine.Run(0.5f);
        Assert.False(Ship.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Body.linearVelocity.magnitude < 0.2f);
        Place(Ship, 0f, 0f, new Vector2(10f, 0f));
        Engine.Run(1f);
        // A negative dot product means the nose points against the motion, and the speed of 10
        // must fall below 7 within a second.
        Assert.True(Vector2.Dot(Ship.transform.up, Body.linearVelocity) < 0f);
        Assert.True(Body.linearVelocity.x < 7f);
        Place(Ship, 0f, 0f, Vector2.zero);
        Engine.Run(1f);
        Assert.InRange(Ship.transform.position.y, -0.5f, 0.5f);
        Assert.True(Ship.GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void Weapons_FireWithADelayAndCycle()
    {
        Host();
        Press("Attack");
        Press("Attack");
        var shot = GameScene.Shown<Rigidbody2D>().Single(b => b.gameObject.name == "BlasterShot(Clone)");
        Assert.True(shot.linearVelocity.y > 14f);
        Press("CycleWeapon");
        Assert.Equal("BOMB", Scene.WeaponLabel.text);
        Engine.Run(0.3f);
        Press("Attack");
        Assert.Single(GameScene.Shown<Rigidbody2D>(), b => b.gameObject.name == "Bomb(Clone)");
        Engine.Run(2f);
        Assert.DoesNotContain(GameScene.Shown<Rigidbody2D>(), b => b.gameObject.name == "BlasterShot(Clone)");
    }

    [Fact]
    public void SpeedLabel_ShowsPercentOfMaxSpeed()
    {
        Host();
        Assert.Equal("0%", Scene.Speed.text);
        Assert.Equal(Color.green.ToString(), Scene.Speed.color.ToString());
        Place(Ship, 0f, 0f, new Vector2(12f, 0f));
        Engine.Frame();
        // A speed of 12 shown as 60% means MaxSpeed is 20 here, as 12 / 20 = 0.6; Color has no
        // equality override, so the colours are compared through their two-decimal strings.
        Assert.Equal("60%", Scene.Speed.text);
        Assert.NotEqual(Color.green.ToString(), Scene.Speed.color.ToString());
    }

    [Fact]
    public void PlayerCount_CountsShips()
    {
        Host();
        Assert.Equal("1", Scene.Players.text);
        Scene.Network.ConnectRemoteClient();
        // No frame is run, so the count must change as soon as the client connects.
        Assert.Equal("2", Scene.Players.text);
    }

    [Fact]
    public void Minimap_FollowsTheLocalShipWithABlipPerShip()
    {
        // The minimap camera stays hidden until a session starts.
        Assert.False(Scene.MinimapCamera.activeInHierarchy);
        Host();
        var remote = Scene.Network.ConnectRemoteClient();
        Engine.Frame();
        Assert.Equal(30f, Scene.MinimapCamera.GetComponent<Camera>().orthographicSize);
        Assert.Equal(Position(Ship), Position(Scene.MinimapCamera.transform));
        var blips = GameScene.Shown<MinimapBlip>().Select(b => b.GetComponent<SpriteRenderer>().color).ToList();
        Assert.Equal(2, blips.Count);
        Assert.Single(blips, c => c.b > c.r);
        // The local and remote blips differ in colour, one with more blue than red and one with
        // more red than blue.
        Assert.Single(blips, c => c.r > c.b);
        remote.Despawn();
        Engine.Frame();
        // After the remote ship is despawned, its blip is gone within one frame.
        Assert.Single(GameScene.Shown<MinimapBlip>());
    }

    [Fact]
    public void CrashIntoAWall_KillsThenRespawnsAtTheNearestPoint()
    {
        Host();
        // Half a unit above the floor and moving right at 15, the ship must have crashed within
        // half a second: its renderer is off and one death particle shows.
        Place(Ship, 45f, GameScene.FloorTop + 0.5f, new Vector2(15f, 0f));
        Engine.Run(0.5f);
        var renderer = Ship.GetComponent<SpriteRenderer>();
        Assert.False(renderer.enabled);
        Assert.Single(GameScene.Shown<ParticleSystem>(), p => p.gameObject.name == "DeathParticle(Clone)");
        Vector2 camera = Position(Scene.MainCamera);
        Press("Thrust");
        // A dead ship ignores thrust.
        Assert.False(Ship.IsThrusting);
        Engine.Run(3f);
        Assert.Equal(20f, Ship.transform.position.x, 3);
        Assert.Equal(30f, Ship.transform.eulerAngles.z, 3);
        // Three seconds after the crash, the ship is back at x 20, turned 30 degrees, and drawn
        // but translucent; 1.2 seconds later it is fully opaque.
        Assert.True(renderer.enabled && renderer.color.a < 1f);
        Engine.Run(1.2f);
        Assert.Equal(1f, renderer.color.a);
        Assert.Equal(Position(Ship), Position(Scene.MainCamera));
        // The camera matches the respawned ship and not the spot saved at death, so it moved with
        // the respawn.
        Assert.NotEqual(camera, Position(Ship));
    }

    [Fact]
    public void Camera_FollowsTheLocalShip()
    {
        Host();
        Press("Thrust");
        Engine.Run(1f);
        Assert.Equal(Position(Ship), Position(Scene.MainCamera));
        // The camera keeps z at -10 while its x and y match the ship.
        Assert.Equal(-10f, Scene.MainCamera.transform.position.z);
    }

    [Fact]
    public void Bounce_PushesBothShipsApart()
    {
        Host();
        Scene.Network.ConnectRemoteClient();
        Place(Ship, -3f, GameScene.FloorTop + 0.5f, new Vector2(8f, 0f));
        Place(Remote, 0f, GameScene.FloorTop + 0.5f, Vector2.zero);
        Engine.Run(0.35f);
        Assert.True(Body.linearVelocity.x < 2f);
        // The ship came in at 8 and the remote one must leave faster than 9, more than the ship
        // brought, while the ship drops below 2.
        Assert.True(Remote.GetComponent<Rigidbody2D>().linearVelocity.x > 9f);
    }

    [Fact]
    public void RemoteShip_TakesNoInputAndMirrorsItsOwnersThrust()
    {
        Host();
        Scene.Network.ConnectRemoteClient();
        Press("Thrust");
        var remote = Remote.GetComponent<ShipController>();
        Assert.False(remote.enabled || remote.IsThrusting || remote.GetComponent<PlayerInputRouter>().enabled);
        // A spatial blend of 1 makes the remote copy's thrust sound fully 3D in Unity.
        Assert.Equal(1f, remote.GetComponent<AudioSource>().spatialBlend);
        // The value the owner's peer writes arrives in the remote copy's NetworkVariable.
        var thrusting = (NetworkVariable<bool>)Field(Remote, "_isThrusting");
        // Setting the variable directly must start and then stop the remote copy's particles, with
        // no input on that copy.
        thrusting.Value = true;
        Assert.True(remote.GetComponent<ParticleSystem>().isPlaying);
        thrusting.Value = false;
        Assert.False(remote.GetComponent<ParticleSystem>().isPlaying);
    }
}
