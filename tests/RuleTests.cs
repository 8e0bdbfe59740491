/*
 * Checks single game rules: the pure helpers for minimap framing, speed colour and bounce impulse
 * get fixed inputs, while networked behaviour runs in a hosted scene driven by the SceneTest
 * helpers. Private members are reached by reflection to force the paths that are otherwise hard to
 * reach.
 */
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests : SceneTest
{
    [Fact]
    public void MinimapFraming_CentresWhenItFitsAndCapsWhenNot()
    {
        var bounds = new Vector2(100f, 56.25f);
        // The expected 28.125 is half the 56.25 bound height, under the 30 cap; a square aspect
        // instead hits the cap.
        Assert.Equal((28.125f, false), MinimapController.ComputeFraming(bounds, 16f / 9f, 30f));
        Assert.Equal((30f, true), MinimapController.ComputeFraming(bounds, 1f, 30f));
        // A zero aspect is expected to frame like 16:9 rather than fail.
        Assert.Equal((28.125f, false), MinimapController.ComputeFraming(bounds, 0f, 30f));
    }

    [Fact]
    public void SpeedColour_IsSafeBelowDeathThenYellowToRed()
    {
        Color Colour(float speed) => SpeedHUD.ComputeColor(speed, 0.5f, 0.8f, Color.green, Color.yellow, Color.red);
        // Colours are compared as strings, so they match at the rounding ToString uses.
        Assert.Equal(Color.green.ToString(), Colour(0.49f).ToString());
        // 0.65 lies halfway between 0.5 and 0.8, so the midpoint of yellow and red is expected.
        Assert.Equal(Color.Lerp(Color.yellow, Color.red, 0.5f).ToString(), Colour(0.65f).ToString());
        Assert.Equal(Color.red.ToString(), Colour(0.95f).ToString());
    }

    [Fact]
    public void BounceImpulse_SplitsEvenlyAndTheServerCapsTheOtherShare()
    {
        var (ours, theirs) = ShipBounce.CalculateImpulse(new Vector2(0f, -10f), new Vector2(0f, 1f), 0.7f);
        // 8.5 equals (1 + 0.7) × 10 split evenly between the two ships.
        Assert.Equal(8.5f, ours.y, 4);
        Assert.Equal(-8.5f, theirs.y, 4);

        Host();
        var remote = Scene.Network.ConnectRemoteClient();
        Place(remote, 20f, 0f, Vector2.zero);
        // The RPC is non-public, so it is invoked on the host; the 100 push must arrive capped at
        // 17.
        typeof(ShipBounce).GetMethod("ApplyBounceServerRpc", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Ship.GetComponent<ShipBounce>(), new object[] { remote.NetworkObjectId, new Vector2(100f, 0f) });
        Assert.Equal(17f, remote.GetComponent<Rigidbody2D>().linearVelocity.x, 3);
    }

    [Fact]
    public void RefusedShot_CostsNoCooldown()
    {
        Host();
        var blaster = Ship.GetComponent<Weapon>();
        var field = typeof(Weapon).GetField("shotPrefab", BindingFlags.Instance | BindingFlags.NonPublic);
        var prefab = field.GetValue(blaster);
        // With no prefab the first shot is refused, so no local body may appear.
        field.SetValue(blaster, null);
        Press("Attack");
        Assert.DoesNotContain(GameScene.Shown<Rigidbody2D>(), b => b.GetComponent<NetworkObject>() == null);
        field.SetValue(blaster, prefab);
        // Firing at once after the refusal proves no cooldown was started.
        Press("Attack");
        Assert.Single(GameScene.Shown<Rigidbody2D>(), b => b.GetComponent<NetworkObject>() == null);
    }

    [Fact]
    public void SlowWallTouch_DoesNotKill()
    {
        Host();
        Place(Ship, 45f, GameScene.FloorTop + 0.5f, new Vector2(9f, 0f));
        Engine.Run(1f);
        Assert.True(Ship.GetComponent<SpriteRenderer>().enabled);
        // After a second at speed 9 the ship must still be shown and stopped between x 49 and
        // 49.6.
        Assert.InRange(Ship.transform.position.x, 49f, 49.6f);
    }

    [Fact]
    public void Relay_RefusesBeforeSignInAndOnAWrongJoinCode()
    {
        var scene = new GameScene();
        string failure = null;
        scene.Relay.OnFailed += message => failure = message;
        // No frame has run yet, so starting a host is expected to fail with the not-ready message.
        _ = scene.Relay.StartHostAsync();
        Assert.Equal("UGS not ready, try again.", failure);

        // After one frame, a bad join code must report failure, keep the menu shown and leave the
        // network stopped.
        Engine.Frame();
        scene.JoinCode.text = "WRONG1";
        scene.Click("Join");
        Assert.StartsWith("Join failed: ", scene.Status.text);
        Assert.True(scene.Menu.activeInHierarchy);
        Assert.False(scene.Network.IsListening);
    }
}
