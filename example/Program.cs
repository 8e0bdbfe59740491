// The start: runs the game's scene at 60 frames a second on the stand-ins, takes typed commands
// from standard input, one a line, and prints what the screen would show after each.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // The first Frame loads the scene, so every Awake has subscribed its listeners before any
        // command arrives.
        var scene = new GameScene();
        Engine.Frame();
        Print(scene);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so a blank line is skipped without an echo or a frame.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line);
            string arg = words.Length > 1 ? words[1] : "";
            // The action is looked up only for press and release, and is null when no local ship
            // exists.
            var action = words[0] is "press" or "release" ? GameScene.Action(arg) : null;
            switch (words[0])
            {
                // The guard performs the click itself. The plain case below catches a click that
                // succeeded.
                case "click" when !scene.Click(arg):
                    Console.WriteLine($"no shown button {arg}");
                    break;
                case "click": break;
                case "type": scene.JoinCode.text = arg; break;
                case "press" or "release" when action == null:
                    Console.WriteLine("no local ship");
                    break;
                // Two numbers give the action a Vector2 value. With only one number, the command
                // falls through to a press with no value.
                case "press" when words.Length > 3:
                    action.Perform(new Vector2(Number(words[2]), Number(words[3])));
                    break;
                case "press": action.Perform(); break;
                case "release": action.Cancel(); break;
                // An unknown key name makes Enum.Parse throw, which ends the loop.
                case "key": Input.PressKey(Enum.Parse<KeyCode>(arg)); break;
                // This runs round(seconds × 60) frames, for example 30 for 0.5. The frame below
                // adds one more.
                case "wait": Engine.Run(Number(arg)); break;
                case "connect" when scene.Network.ConnectRemoteClient() == null:
                    Console.WriteLine("not hosting");
                    break;
                case "connect": break;
                default:
                    Console.WriteLine("commands: click NAME, type [TEXT], press ACTION [X Y], release ACTION, key KEY, wait SECONDS, connect");
                    break;
            }
            // Every line, even an unknown command, advances exactly one frame of 1/60 s.
            Engine.Frame();
            Print(scene);
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    private static void Print(GameScene scene)
    {
        Console.WriteLine($"--- {Time.time:F2}s  main menu: {Shows(scene.Menu)}  settings: {Shows(scene.Settings)}");
        foreach (var label in GameScene.Shown<TMP_Text>().Where(l => l.text != ""))
            Console.WriteLine($"  {label.gameObject.name}: {label.text}" + (label == scene.Speed ? $"  {label.color}" : ""));
        foreach (var ship in GameScene.Ships())
        {
            var rb = ship.GetComponent<Rigidbody2D>();
            Console.WriteLine($"  ship of client {ship.NetworkObject.OwnerClientId}{(ship.IsOwner ? " (local)" : "")}  at {(Vector2)ship.transform.position}"
                + $"  velocity {rb.linearVelocity}  rotation {ship.transform.eulerAngles.z:F0}"
                + $"  {(ship.GetComponent<SpriteRenderer>().enabled ? "shown" : "hidden")}"
                + $"  thruster {(ship.GetComponent<ParticleSystem>().isPlaying ? "on" : "off")}");
        }
        foreach (var body in GameScene.Shown<Rigidbody2D>().Where(b => b.GetComponent<NetworkShipController>() == null))
            Console.WriteLine($"  {body.gameObject.name} at {(Vector2)body.transform.position}  velocity {body.linearVelocity}");
        // This matches by name prefix because clones are named "DeathParticle(Clone)".
        foreach (var particle in GameScene.Shown<ParticleSystem>().Where(p => p.gameObject.name.StartsWith("DeathParticle")))
            Console.WriteLine($"  death particle at {(Vector2)particle.transform.position}");
        Console.WriteLine($"  camera at {(Vector2)scene.MainCamera.transform.position}");
        if (!scene.MinimapCamera.activeInHierarchy) return;
        Console.WriteLine($"  minimap size {scene.MinimapCamera.GetComponent<Camera>().orthographicSize:F2} at {(Vector2)scene.MinimapCamera.transform.position}");
        foreach (var blip in GameScene.Shown<MinimapBlip>())
        {
            var color = blip.GetComponent<SpriteRenderer>().color;
            // A blip is called blue when its blue channel exceeds its red one, and red otherwise.
            Console.WriteLine($"  blip {(color.b > color.r ? "blue" : "red")} at {(Vector2)blip.transform.position}");
        }
    }

    private static string Shows(GameObject panel) => panel.activeInHierarchy ? "shown" : "hidden";
}
