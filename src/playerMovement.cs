/*
 * Drives a 2D player's horizontal speed from input and from flags set by collision callbacks.
 * Update calls DetermineVelocity, which picks one mode in priority order (railing boost, lamp-post
 * ejection, obstacle knockback, then accelerate, brake or decay), updates the tracked
 * currentVelocity and, outside knockback, writes its x onto the Rigidbody2D while leaving y to
 * physics. Collision and trigger callbacks set grounded, railingBoost, lampPostEject and
 * hitObstacle, and Invoke timers later clear the last two. Jumps are impulses, gated by grounded
 * and by a block that lifts once vertical speed stops rising.
 */
using System;
using UnityEngine;

public class playerMovement : MonoBehaviour
{
    public enum PlayerState {
        Still,
        Accelerating,
        Braking,
        Decay,
        OnRailing,
        OnLampPost,
        HitObstacle
    }

    public float maxPlayerVelocity = 20f;
    public float acceleration = 5f;
    public float brakingDeceleration = 7f;
    public float naturalDeceleration = 1f;
    public float jumpHeight = 10f;
    public float maxRailingVelocity = 40f;
    public float railingAcceleration = 20f; // added to velocity per second

    public float lampPostEjectSpeed = 40f;
    /// <summary>
    /// Seconds passed to Invoke: the delay is the hang time before ejection, and the duration is
    /// how long the eject flag stays set after it.
    /// </summary>
    public int lampPostEjectDuration = 2;
    public int lampPostEjectDelay = 2;
    public float lampPostEjectHeight = 10f;

    public float obstacleKnockbackStrength = 4f; 
    public int obstacleKnockbackDuration = 2;

    private Vector2 currentVelocity = Vector2.zero;
    private Rigidbody2D playerRigidbody;
    private Vector2 direction;
    /// <summary>
    /// Set to (1,0) or (-1,0) by SetCurrentDirection on railing, obstacle and lamp-post contact,
    /// and used for the boost, eject and knockback directions.
    /// </summary>
    private Vector2 currentDirection;
    /// <summary>
    /// Counts slow Decay frames before speed snaps to zero. It is reset by accelerating, railing
    /// and lamp-post frames.
    /// </summary>
    private int stillCounter;

    private bool railingBoost = false;
    private bool grounded = false;
    private bool jumpBlock = false;
    private bool lampPostEject = false;
    private bool hitObstacle = false;

    private PlayerState playerState;

    // Start is called before the first frame update
    void Start()
    {
        playerRigidbody = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        DetermineVelocity();

        // jump block
        if (playerRigidbody.velocity.y <= 0) {
            // Holding Space cannot fire a second impulse while still rising, even if a ground
            // contact sets grounded again.
            jumpBlock = false;
        }

        // Check for jump key
        if (Input.GetKey(KeyCode.Space) && grounded && !jumpBlock && !lampPostEject) {
            Jump();
        }
    }

    private void DetermineVelocity() {
        float horizontalInput = Input.GetAxis("Horizontal");
        direction = new Vector2(horizontalInput, 0);
        // Any nonzero axis value becomes exactly -1 or 1, so analog strength is discarded, and
        // zero input stays zero.
        direction.Normalize();

        if (railingBoost) {
            // With railingAcceleration 20 and deltaTime 0.02, this adds 0.4 per frame along
            // currentDirection, up to maxRailingVelocity.
            currentVelocity += currentDirection * railingAcceleration * Time.deltaTime;
            playerState = PlayerState.OnRailing;
            stillCounter = 0;
            if (currentVelocity.magnitude > maxRailingVelocity) {
                currentVelocity.Normalize();
                currentVelocity *= maxRailingVelocity;
            }
        } else if (lampPostEject) {
            playerState = PlayerState.OnLampPost;
            stillCounter = 0;
        } else if (hitObstacle) {
            // currentVelocity is left alone and the rigidbody write below is skipped, so the
            // knockback impulses play out under physics.
            playerState = PlayerState.HitObstacle;
        } else if (direction.x > 0 && currentVelocity.x >= 0 || direction.x < 0 && currentVelocity.x <= 0) {
            // Add acceleration
            currentVelocity += direction * acceleration * Time.deltaTime;
            playerState = PlayerState.Accelerating;
            stillCounter = 0;
            // Клампим скорость
            if (currentVelocity.magnitude > maxPlayerVelocity) {
                currentVelocity.Normalize();
                currentVelocity *= maxPlayerVelocity;
            }
        } else if (direction.x > 0 && currentVelocity.x < 0 || direction.x < 0 && currentVelocity.x > 0) {
            // Input opposes motion. For example, at x = -3 with right input, each 0.02 s frame
            // adds 7 × 0.02 = 0.14 toward the right.
            currentVelocity += direction * brakingDeceleration * Time.deltaTime;
            playerState = PlayerState.Braking;
        } else {     // Меняем скорость к нулю естественным замедлением
            // dir is the sign of x velocity, so deceleration opposes motion. At exactly zero it
            // stays zero and nothing changes.
            Vector2 dir = Vector2.zero;
            if (currentVelocity.x > 0) {
                dir.x = 1;
            } else if (currentVelocity.x < 0) {
                dir.x = -1;
            }
            currentVelocity += -1 * dir * naturalDeceleration * Time.deltaTime;

            playerState = PlayerState.Decay;
            if (currentVelocity.magnitude < 0.05f && currentVelocity.magnitude > -0.05f) {
                // Ten slow frames raise the counter to 10, and the next one zeroes the velocity.
                // The counter then stays at 10, so later slow Decay frames snap to Still at once.
                if (stillCounter != 10) {
                    stillCounter += 1;
                } else {
                    currentVelocity = Vector2.zero;
                    playerState = PlayerState.Still;
                }
            }
        }

        if (!hitObstacle) {
            // Only x is written so gravity and jump impulses keep control of y.
            playerRigidbody.velocity = new Vector2(currentVelocity.x, playerRigidbody.velocity.y);
        }
    }

    private void Jump()
    {
        // An impulse, so jumpHeight is a momentum change rather than a height.
        playerRigidbody.AddForce(transform.up * jumpHeight, ForceMode2D.Impulse);
        grounded = false;
        jumpBlock = true;
    }

    private void EjectFromLampPostStart() {
        // The lampPostEject branch never changes currentVelocity, so this speed is reapplied to
        // the rigidbody every frame until EjectFromLampPostEnd.
        currentVelocity = currentDirection * lampPostEjectSpeed;
        playerRigidbody.gravityScale = 1f;
        playerRigidbody.AddForce(transform.up * lampPostEjectHeight, ForceMode2D.Impulse); 
        Invoke("EjectFromLampPostEnd", lampPostEjectDuration);
    }

    private void EjectFromLampPostEnd() {
        lampPostEject = false;
    }

    private void HitObstacleStart() {
        float obstacleKnockbackUp = 2f; // вертикальное отталкивание
        hitObstacle = true;
        currentVelocity = Vector2.zero;
        // Zeroing first makes the knockback independent of the previous motion.
        playerRigidbody.velocity = currentVelocity;
        playerRigidbody.AddForce(transform.up * obstacleKnockbackUp, ForceMode2D.Impulse); 
        // Pushes opposite the direction captured just before in OnCollisionEnter2D.
        playerRigidbody.AddForce(-1f * currentDirection * obstacleKnockbackStrength, ForceMode2D.Impulse); 
        Invoke("HitObstacleEnd", obstacleKnockbackDuration);
    }
    private void HitObstacleEnd() {
        hitObstacle = false;
    }

    // Метод, вызываемый при столкновении с землей
    private void OnCollisionEnter2D(Collision2D collision)
    {
        
        if (collision.gameObject.tag == "Ground") {
            grounded = true;
        } else if (collision.gameObject.tag == "Railing" && playerRigidbody.velocity.y <= 0 && !grounded) {
            SetCurrentDirection();
            grounded = true;
            railingBoost = true;  
        }

        // A separate if, so obstacle contact is checked whatever the earlier tags.
        if (collision.gameObject.tag == "Obstacle") {
            SetCurrentDirection();
            HitObstacleStart();
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Wall") {
            // Clears tracked speed on every wall contact frame, so the next velocity write does
            // not keep pushing into the wall.
            currentVelocity = Vector2.zero;
        }

        if (collision.gameObject.tag == "Ground") {
            grounded = true;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // Check if the game object we are colliding with is tagged as "ground"
        if (collision.gameObject.tag == "Ground") {
            grounded = false;
        } else if (collision.gameObject.tag == "Railing") {
            // Ends the boost, and the normal modes then act on the boosted speed.
            railingBoost = false;   
            grounded = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision) {

        // Freezes the player, then EjectFromLampPostStart fires after the delay and clears the
        // flag after the duration, about 4 s with the defaults.
        if (collision.gameObject.tag == "Lamp Post") {
            SetCurrentDirection();
            lampPostEject = true;

            // Обнуляет текущую скорость, чтобы отменить горизонтальное притяжение к столбу
            currentVelocity = Vector2.zero;
            playerRigidbody.velocity = Vector2.zero;
            playerRigidbody.gravityScale = 0f;
            Invoke("EjectFromLampPostStart", lampPostEjectDelay);
        }        
    }

    public PlayerState GetPlayerState() {
        return playerState;
    }

    private void SetCurrentDirection() {
        // Zero velocity counts as facing right.
        if (currentVelocity.x >= 0) {
            currentDirection = new Vector2(1, 0);
        } else {
            currentDirection = new Vector2(-1, 0);
        }
    }

    /// <summary>
    /// Returns the last normalized input, not currentDirection.
    /// </summary>
    public Vector2 GetDirection() {
        return direction;
    }
}
