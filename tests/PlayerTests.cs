/*
 * Exercises playerMovement, and in the last test follow, frame by frame on the stub engine. Each
 * test sets the horizontal axis and Space through the static Input, steps Scene, and sends
 * collision and trigger messages straight to the player. It then asserts on the resulting state,
 * direction, velocity, gravity scale and positions. Every test builds its own untagged player with
 * a Rigidbody2D and playerMovement.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using State = playerMovement.PlayerState;

// The stand-in's state is static, so all tests stay in this one class.
public class PlayerTests
{
    private readonly GameObject player = new GameObject();
    private readonly Rigidbody2D body;
    private readonly playerMovement movement;

    public PlayerTests()
    {
        body = player.AddComponent<Rigidbody2D>();
        movement = player.AddComponent<playerMovement>();
        // Input is static, so an axis or key left by an earlier test would otherwise carry over.
        Input.axes.Clear();
        Input.keysHeld.Clear();
    }

    private void Run(float axis, int frames, bool space = false)
    {
        Input.axes["Horizontal"] = axis;
        // Without space, Clear releases every held key, not only Space.
        if (space) Input.keysHeld.Add(KeyCode.Space); else Input.keysHeld.Clear();
        for (int i = 0; i < frames; i++)
            Scene.Step(player);
    }

    /// <summary>
    /// Sent between frames, and its effect is visible at once, as the knock-back test checks before
    /// any further frame.
    /// </summary>
    private void Collide(string message, string tag) =>
        player.SendMessage(message, new Collision2D { gameObject = new GameObject { tag = tag } });

    [Fact]
    public void RunsBrakesAndCoastsToStill()
    {
        // One frame at full axis gives 0.1, 251 frames give 20, and one frame against the motion
        // takes 0.14 off, leaving 19.86.
        Run(1, 1);
        Assert.Equal(State.Accelerating, movement.GetPlayerState());
        Assert.Equal(new Vector2(1, 0), movement.GetDirection());
        Assert.Equal(0.1f, body.velocity.x, 3);
        Run(1, 250);
        Assert.Equal(20f, body.velocity.x, 3);
        Run(-1, 1);
        Assert.Equal(State.Braking, movement.GetPlayerState());
        Assert.Equal(19.86f, body.velocity.x, 3);
        Run(0, 1);
        Assert.Equal(State.Decay, movement.GetPlayerState());
        // After speed falls under 0.05, the state must stay Decay for nine more frames and turn
        // Still, with speed exactly 0, on the tenth.
        while (body.velocity.x >= 0.05f)
            Run(0, 1);
        Run(0, 9);
        Assert.Equal(State.Decay, movement.GetPlayerState());
        Run(0, 1);
        Assert.Equal(State.Still, movement.GetPlayerState());
        Assert.Equal(0f, body.velocity.x);
    }

    [Fact]
    public void JumpsOnlyFromTheGround()
    {
        // Without a Ground contact, Space does nothing: the stub's gravity takes 9.81 × 0.02 =
        // 0.1962 off, and the floor at y = 0 resets the vertical speed to 0.
        Run(0, 1, true);
        Assert.Equal(0f, body.velocity.y);
        Collide("OnCollisionEnter2D", "Ground");
        Run(0, 1, true);
        Assert.Equal(10f, body.velocity.y, 3);
        // An up-speed of 10 under 9.81 gravity lands after about 2 × 10 / 9.81 ≈ 2.04 s, some 102
        // frames, so 150 frames end on the floor.
        Run(0, 150, true);
        Assert.Equal(0f, player.transform.position.y);
        Collide("OnCollisionEnter2D", "Ground");
        Run(0, 1, true);
        Assert.Equal(10f, body.velocity.y, 3);
        Collide("OnCollisionStay2D", "Ground");
        Run(0, 1, true);
        Assert.True(body.velocity.y < 10);
    }

    [Fact]
    public void RailingBoostsWhenLandedOnFromAbove()
    {
        Collide("OnCollisionEnter2D", "Ground");
        Run(1, 250);
        Run(1, 1, true);
        Collide("OnCollisionEnter2D", "Railing");
        Run(1, 1);
        Assert.Equal(State.Accelerating, movement.GetPlayerState());
        while (body.velocity.y > 0)
            Run(1, 1);
        Collide("OnCollisionEnter2D", "Railing");
        Run(0, 1);
        Assert.Equal(State.OnRailing, movement.GetPlayerState());
        // Landing on the railing while falling adds 0.4 to the 20 held before; without input the
        // speed reaches 40 after 100 frames.
        Assert.Equal(20.4f, body.velocity.x, 3);
        Run(0, 100);
        Assert.Equal(40f, body.velocity.x, 3);
        Collide("OnCollisionExit2D", "Railing");
        Run(1, 1);
        Assert.Equal(20f, body.velocity.x, 3);
    }

    [Fact]
    public void LampPostHoldsThenFlings()
    {
        Run(-1, 50);
        // The test expects the post to hold the player still without gravity for 99 frames. It
        // then flings the player at -40 on x, against the axis of 1, with gravity restored.
        player.SendMessage("OnTriggerEnter2D", new GameObject { tag = "Lamp Post" }.AddComponent<Collider2D>());
        Run(1, 99, true);
        Assert.Equal(State.OnLampPost, movement.GetPlayerState());
        Assert.Equal(Vector2.zero, body.velocity);
        Assert.Equal(0f, body.gravityScale);
        Run(1, 2, true);
        Assert.Equal(-40f, body.velocity.x, 3);
        Assert.Equal(1f, body.gravityScale);
        Assert.True(body.velocity.y > 9);
        Run(1, 97, true);
        Assert.Equal(State.OnLampPost, movement.GetPlayerState());
        Assert.Equal(-40f, body.velocity.x, 3);
        Run(1, 2);
        Assert.Equal(State.Braking, movement.GetPlayerState());
    }

    [Fact]
    public void ObstacleKnocksBack()
    {
        Run(1, 50);
        Collide("OnCollisionEnter2D", "Obstacle");
        // After the knock-back, x stays at -4 for 99 frames, and input takes over again by frame
        // 101.
        Assert.Equal(new Vector2(-4, 2), body.velocity);
        Run(1, 99);
        Assert.Equal(State.HitObstacle, movement.GetPlayerState());
        Assert.Equal(-4f, body.velocity.x);
        Run(1, 2);
        Assert.Equal(State.Accelerating, movement.GetPlayerState());
        Assert.True(body.velocity.x > 0);
    }

    [Fact]
    public void WallZeroesTheSpeed()
    {
        Run(1, 50);
        Collide("OnCollisionStay2D", "Wall");
        Run(1, 1);
        Assert.Equal(0.1f, body.velocity.x, 3);
    }

    [Fact]
    public void CameraFollowsBehindThePlayer()
    {
        player.transform.position = new Vector3(3, 0, 0);
        var camera = new GameObject();
        var cameraFollow = camera.AddComponent<follow>();
        typeof(follow).GetField("target", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cameraFollow, player.transform);
        for (int i = 0; i < 15; i++)
            Scene.Step(player, camera);
        Assert.InRange(camera.transform.position.z, -7f, -5f);
        for (int i = 0; i < 60; i++)
            Scene.Step(player, camera);
        Assert.Equal(3f, camera.transform.position.x, 1);
        Assert.Equal(-10f, camera.transform.position.z, 1);
    }
}
