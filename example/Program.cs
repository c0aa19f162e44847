// Plays the host's part for the scripts in src/: builds the scene, holds keys and sends
// collisions as standard input asks, and steps frames on the Unity stand-in.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

// Runs the player and camera scripts from text commands on standard input. A frame command sets
// the horizontal axis and Space, then steps both objects. A collision or trigger command sends one
// message to the player. Each accepted command prints the resulting state, direction, velocity,
// gravity scale and positions. State carries over between commands, because the objects are built
// once and Input is static.
var player = new GameObject { tag = "Player" };
var body = player.AddComponent<Rigidbody2D>();
var movement = player.AddComponent<playerMovement>();
var camera = new GameObject();
var cameraFollow = camera.AddComponent<follow>();
// As the engine's scene loader sets a [SerializeField] field.
typeof(follow).GetField("target", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cameraFollow, player.transform);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ');
    // A blank line gives an empty first word and is skipped without any output.
    if (words[0] == "")
        continue;
    // Everything after the first word, so a tag with spaces such as Lamp Post stays whole; an
    // empty tag sends a bare collision word to the usage text.
    string tag = string.Join(' ', words, 1, words.Length - 1);
    // A float axis read in invariant culture, a frame count, and optionally the word space; for
    // example, 0.5 50 space holds the axis at 0.5 with Space for 50 frames.
    if (words.Length is 2 or 3 && float.TryParse(words[0], CultureInfo.InvariantCulture, out float axis)
        && int.TryParse(words[1], out int frames) && (words.Length == 2 || words[2] == "space"))
    {
        Input.axes["Horizontal"] = axis;
        if (words.Length == 3)
            Input.keysHeld.Add(KeyCode.Space);
        else
            Input.keysHeld.Remove(KeyCode.Space);
        for (int i = 0; i < frames; i++)
            Scene.Step(player, camera);
    }
    else if (tag != "" && words[0] is "CollisionEnter" or "CollisionStay" or "CollisionExit")
    {
        player.SendMessage("On" + words[0] + "2D", new Collision2D { gameObject = new GameObject { tag = tag } });
    }
    else if (tag != "" && words[0] == "TriggerEnter")
    {
        player.SendMessage("OnTriggerEnter2D", new GameObject { tag = tag }.AddComponent<Collider2D>());
    }
    else
    {
        Console.WriteLine("Commands: AXIS FRAMES [space], or CollisionEnter|CollisionStay|CollisionExit|TriggerEnter TAG");
        // Rejected input prints only the usage, not the status line.
        continue;
    }
    Vector3 position = player.transform.position, view = camera.transform.position;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
        "{0} direction {1:0.##} velocity ({2:0.##}, {3:0.##}) gravity {4:0.##} player ({5:0.##}, {6:0.##}) camera ({7:0.##}, {8:0.##}, {9:0.##})",
        movement.GetPlayerState(), movement.GetDirection().x, body.velocity.x, body.velocity.y, body.gravityScale,
        position.x, position.y, view.x, view.y, view.z));
}
