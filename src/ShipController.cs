/*
 * Flies a 2D ship. moveInput.x rotates it, thrust pushes along its up axis, and speed is capped at
 * maxSpeed every physics step. A cancel-movement mode steers the ship against its velocity and
 * brakes, or points it upright and hovers when nearly still. isThrusting and isCancellingMovement
 * are set by Begin/End calls, and each End call only silences effects when the other mode is off.
 * Thrust intensity scales particle emission and speed from their authored values, and a looping
 * AudioSource steps to the next clip each time it starts.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(AudioSource))]
public class ShipController : MonoBehaviour
{
    public bool    IsThrusting  => isThrusting;
    public float   MaxSpeed     => maxSpeed;
    public Rigidbody2D Rb       => rb;

    /// <summary>
    /// Set from outside this class. MinimapController and SpeedHUD read it to find the local ship
    /// and treat null as having no ship.
    /// </summary>
    public static ShipController LocalInstance { get; set; }

    [SerializeField] private float thrustForce             = 10f;
    [SerializeField] private float rotationSpeed           = 180f;
    [SerializeField] private float maxSpeed                = 20f;
    [SerializeField] private float cancelMovementThreshold = 0.5f;

    [SerializeField] private ParticleSystem thrustParticles;
    [SerializeField] private AudioClip[]    thrusterClips;

    private Rigidbody2D rb;
    private AudioSource  audioSource;
    private Vector2      moveInput;
    private bool         isThrusting;
    private bool         isCancellingMovement;
    private int          thrusterClipIndex;
    private float        baseEmissionRate;
    private float        baseStartSpeed;
    private readonly ContactPoint2D[] _contactBuffer = new ContactPoint2D[1];

    /// <summary>
    /// Changes only particles and audio, not isThrusting, so no force is applied through this call.
    /// </summary>
    public void SetThrustState(bool thrusting)
    {
        ApplyThrustIntensity(thrusting ? 1f : 0f);
        if (thrusting) PlayThrusterAudio();
        else if (audioSource != null) audioSource.Stop();
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Zero damping means speed changes only through thrust, gravity, collisions and the
        // maxSpeed cap.
        rb.linearDamping  = 0f;
        rb.angularDamping = 0f;

        audioSource = GetComponent<AudioSource>();
        audioSource.loop        = true;
        audioSource.playOnAwake = false;

        if (thrustParticles != null)
        {
            // The authored rates are the full-intensity baseline that ApplyThrustIntensity scales
            // by t.
            baseEmissionRate = thrustParticles.emission.rateOverTime.constant;
            baseStartSpeed   = thrustParticles.main.startSpeed.constant;
        }
    }

    public void SetMoveInput(Vector2 input) => moveInput = input;

    public void BeginThrust()
    {
        isThrusting = true;
        ApplyThrustIntensity(1f);
        PlayThrusterAudio();
    }

    public void EndThrust()
    {
        isThrusting = false;
        if (!isCancellingMovement)
        {
            ApplyThrustIntensity(0f);
            if (audioSource != null) audioSource.Stop();
        }
    }

    public void BeginCancelMovement() => isCancellingMovement = true;

    public void EndCancelMovement()
    {
        isCancellingMovement = false;
        if (!isThrusting)
        {
            ApplyThrustIntensity(0f);
            if (audioSource != null) audioSource.Stop();
        }
    }

    public void StopAllInput()
    {
        isThrusting          = false;
        isCancellingMovement = false;
        moveInput            = Vector2.zero;
        ApplyThrustIntensity(0f);
        if (audioSource != null) audioSource.Stop();
    }

    private void ApplyThrustIntensity(float t)
    {
        if (thrustParticles == null) return;
        // Stops emitting but lets particles already alive finish.
        if (t <= 0f)
        {
            if (thrustParticles.isPlaying)
                thrustParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        else
        {
            var emission       = thrustParticles.emission;
            emission.rateOverTime = baseEmissionRate * t;
            var main           = thrustParticles.main;
            main.startSpeed    = baseStartSpeed * t;
            // The isEmitting check stops the system from restarting on every call;
            // UpdateCancelMovement calls this each physics step.
            if (!thrustParticles.isEmitting) thrustParticles.Play();
        }
    }

    private void PlayThrusterAudio()
    {
        if (audioSource == null || thrusterClips == null || thrusterClips.Length == 0) return;
        // The counter wraps over the array: with 3 clips, starts 0,1,2,3 play clips 0,1,2,0.
        audioSource.clip = thrusterClips[thrusterClipIndex % thrusterClips.Length];
        thrusterClipIndex++;
        audioSource.Play();
    }

    private void FixedUpdate()
    {
        // Cancel mode steers only when not also thrusting; otherwise input rotates. Subtracting
        // makes positive x turn clockwise. For example, rotationSpeed 180 and a 0.02 step turn 3.6
        // degrees per step.
        if (isCancellingMovement && !isThrusting)
            UpdateCancelMovement();
        else
            rb.MoveRotation(rb.rotation - moveInput.x * rotationSpeed * Time.fixedDeltaTime);

        if (isThrusting)
            rb.AddForce(transform.up * thrustForce);

        // The cap runs after thrust is added. A velocity of (30,0) with maxSpeed 20 becomes
        // (20,0).
        if (rb.linearVelocity.magnitude > maxSpeed)
            rb.linearVelocity = rb.linearVelocity.normalized * maxSpeed;
    }

    private void UpdateCancelMovement()
    {
        // At or below cancelMovementThreshold the ship aims straight up to hover; above it, it
        // aims opposite its velocity to brake.
        Vector2 targetDir = rb.linearVelocity.magnitude <= cancelMovementThreshold
                            ? Vector2.up
                            : -rb.linearVelocity.normalized;

        // The angle from up to targetDir is the rotation that turns transform.up onto it. Velocity
        // (1,0) gives targetDir (-1,0) and an angle of 90.
        float targetAngle    = Vector2.SignedAngle(Vector2.up, targetDir);
        // DeltaAngle wraps to the shortest signed turn, so 350 against 10 gives 20, not -340.
        float angleDiff      = Mathf.DeltaAngle(rb.rotation, targetAngle);
        float maxRotateStep  = rotationSpeed * Time.fixedDeltaTime;
        rb.MoveRotation(rb.rotation + Mathf.Clamp(angleDiff, -maxRotateStep, maxRotateStep));

        // Force is applied only once the nose is within 20 degrees of the target direction.
        if (Mathf.Abs(angleDiff) < 20f)
        {
            float cancelForce;
            if (targetDir == Vector2.up)
            {
                // While touching anything, hovering stops and effects are turned off.
                if (rb.GetContacts(_contactBuffer) > 0)
                {
                    ApplyThrustIntensity(0f);
                    if (audioSource != null) audioSource.Stop();
                    return;
                }
                // Worked example: mass 1, gravity -4.905 and vertical velocity -1 give 4.905 + 5 =
                // 9.905. With thrustForce 10 that clamps to 9.905, an intensity of about 0.99.
                float hoverForce       = rb.mass * -Physics2D.gravity.y;
                float velocityDamping  = -rb.linearVelocity.y * rb.mass * 5f;
                cancelForce = Mathf.Clamp(hoverForce + velocityDamping, 0f, thrustForce);
            }
            else
            {
                // Braking uses full thrust.
                cancelForce = thrustForce;
            }
            rb.AddForce(transform.up * cancelForce);
            ApplyThrustIntensity(cancelForce / thrustForce);
            // Audio is only started when silent, so the clip does not advance on every step.
            if (audioSource != null && !audioSource.isPlaying) PlayThrusterAudio();
        }
        else if (!isThrusting)
        {
            ApplyThrustIntensity(0f);
            if (audioSource != null && audioSource.isPlaying) audioSource.Stop();
        }
    }
}
