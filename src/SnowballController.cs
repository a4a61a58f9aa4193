/*
 * Drives a growing snowball down a slope: each physics step it aligns a horizontal track frame
 * with the snow surface below, applies scaled custom gravity, eases forward speed toward a
 * scale-based target, applies steering input, and grows the ball while it touches snow and moves
 * toward world +z. currentScale is the central state, setting size, mass, speed, gravity and
 * handling, and it changes through SetScale or MultiplyScale, which raise OnScaleChanged. Obstacle
 * hits and hard landings trigger debris, camera shake and sound, and hits shrink the ball;
 * SetScale reaching 0.1 or below ends play through OnDeath.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SnowballController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float baseSpeed = 25f;
    [SerializeField] private float speedPerScale = 8f;
    [SerializeField] private float baseHandling = 45f;
    [SerializeField] private float handlingLossPerScale = 0.5f;
    [SerializeField] private float minHandling = 15f;
    [SerializeField] private float maxHorizontalSpeed = 40f;

    [Header("Gravity")]
    [SerializeField] private float baseGravity = 3f;
    [SerializeField] private float gravityPerScale = 0.3f;

    [Header("Growth")]
    [SerializeField] private float growthRate = 0.02f;
    [SerializeField] private float maxScale = 20f;
    [SerializeField] private float baseMass = 1f;
    [SerializeField] private float massPerScale = 0.3f;
    
    [Header("Collision")]
    [SerializeField] private LayerMask obstacleLayer;
    [SerializeField] private LayerMask snowLayer;
    [SerializeField] private SlopeCamera slopeCamera;

    [Header("Snow VFX")]
    [SerializeField] private ParticleSystem snowTrailVFX;

    [SerializeField] private float cameraShakeIntensity = 0.5f;

    [Header("Fall Damage")]
    [SerializeField] private float fallDamageThreshold = 15f;
    [SerializeField] private float fallDamageMultiplier = 0.02f;

    private Rigidbody rb;
    private Vector3 initialScale;
    private bool isDead;
    private bool hasShield;
    private bool isFrozen;
    private SnowDebris snowDebris;
    /// <summary>
    /// Multiplier on initialScale; 1 is the starting size.
    /// </summary>
    private float currentScale = 1f;
    private Vector3 trackForward = Vector3.forward;
    private Vector3 trackRight = Vector3.right;
    /// <summary>
    /// Last surface direction found under the ball, kept when the ground check misses.
    /// </summary>
    private Vector3 targetTrackForward = Vector3.forward;

    // Fall damage tracking
    private bool wasInAir;
    private float maxFallSpeed;

    public event System.Action OnDeath;
    public event System.Action<float> OnScaleChanged;

    public Vector3 TrackForward => trackForward;
    public float CurrentScale => currentScale;
    /// <summary>
    /// Full 3D speed including vertical motion, read by the camera zoom and motion blur.
    /// </summary>
    public float Speed => rb.linearVelocity.magnitude;
    /// <summary>
    /// World z velocity, independent of the track direction.
    /// </summary>
    public float DownhillSpeed => rb.linearVelocity.z;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        snowDebris = GetComponent<SnowDebris>();
        initialScale = transform.localScale;
        // Built-in gravity is off because FixedUpdate applies its own scaled gravity each step.
        rb.useGravity = false;
        
        if (snowTrailVFX != null)
        {
            snowTrailVFX.Stop();
        }
        
        // Sets mass for the starting scale before the first physics step.
        UpdatePhysics();
    }

    private void FixedUpdate()
    {
        if (isDead || isFrozen) return;

        UpdateTrackDirection();
        
        // Dynamic gravity - stronger at full scale for downhill boost
        float gravityMult = baseGravity + (currentScale - 1f) * gravityPerScale;
        rb.AddForce(Physics.gravity * gravityMult, ForceMode.Acceleration);
        
        // Order matters: forward speed is set first, steering then reads that velocity and adds
        // lateral input, and growth sees the combined result.
        ApplyForwardMovement();
        HandleMovement();
        CollectSnow();
    }

    public void SetFrozen(bool frozen)
    {
        isFrozen = frozen;
        
        if (rb != null)
        {
            if (frozen)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                // Kinematic stops physics from moving the ball, and FixedUpdate also skips its
                // steps while frozen.
                rb.isKinematic = true;
            }
            else
            {
                rb.isKinematic = false;
            }
        }
    }

    private void UpdateTrackDirection()
    {
        float radius = transform.localScale.x * 0.5f;
        RaycastHit hit;
        
        // Cast radius is a quarter of the ball's diameter and reaches one unit past its bottom;
        // the snow collider's own forward axis defines the slope direction.
        if (Physics.SphereCast(transform.position, radius * 0.5f, Vector3.down, out hit, radius + 1f, snowLayer))
        {
            Transform snowTransform = hit.collider.transform;
            targetTrackForward = snowTransform.forward;
        }
        
        // Eases toward the surface direction, then flattens it so the frame stays horizontal and
        // trackRight stays perpendicular to it.
        trackForward = Vector3.Slerp(trackForward, targetTrackForward, Time.fixedDeltaTime * 3f);
        trackForward.y = 0;
        trackForward.Normalize();
        
        trackRight = Vector3.Cross(Vector3.up, trackForward).normalized;
    }

    private void ApplyForwardMovement()
    {
        // Defaults: scale 3 gives a target of 41; at 10 per second with a 0.02 s step, forward
        // speed changes by at most 0.2 per step.
        float targetSpeed = baseSpeed + (currentScale - 1f) * speedPerScale;
        
        float currentForwardSpeed = Vector3.Dot(rb.linearVelocity, trackForward);
        float newForwardSpeed = Mathf.MoveTowards(currentForwardSpeed, targetSpeed, Time.fixedDeltaTime * 10f);
        
        float lateralSpeed = Vector3.Dot(rb.linearVelocity, trackRight);
        
        // Rebuilding the velocity in the track frame keeps the lateral and vertical parts and
        // replaces only the forward part.
        Vector3 newVelocity = trackForward * newForwardSpeed + trackRight * lateralSpeed;
        newVelocity.y = rb.linearVelocity.y;
        rb.linearVelocity = newVelocity;
    }

    private void HandleMovement()
    {
        float horizontalInput = Input.GetAxis("Horizontal");
        
        // Handling drops 0.5 per scale unit above 1: 45 at scale 1 and 35.5 at scale 20, never
        // below minHandling.
        float handling = Mathf.Max(minHandling, baseHandling - (currentScale - 1f) * handlingLossPerScale);
        
        Vector3 currentVelocity = rb.linearVelocity;
        float lateralVelocity = Vector3.Dot(currentVelocity, trackRight);
        lateralVelocity += horizontalInput * handling * Time.fixedDeltaTime;
        // Only sideways speed is capped; forward and vertical speed pass through.
        lateralVelocity = Mathf.Clamp(lateralVelocity, -maxHorizontalSpeed, maxHorizontalSpeed);
        
        float forwardVel = Vector3.Dot(currentVelocity, trackForward);
        rb.linearVelocity = trackForward * forwardVel + trackRight * lateralVelocity + Vector3.up * currentVelocity.y;
        
        // Torque built in world axes from the track-frame speeds spins the ball along with its
        // motion.
        Vector3 torque = new Vector3(forwardVel, 0, -lateralVelocity) * 0.5f;
        rb.AddTorque(torque, ForceMode.Force);
    }

    private void CollectSnow()
    {
        bool isOnSnow = IsOnSnow(out Vector3 contactPoint, out Vector3 contactNormal);

        // Trail and fall tracking run before the early return so they also see airborne steps.
        UpdateSnowVFX(isOnSnow, contactPoint, contactNormal);
        UpdateFallDamage(isOnSnow);

        if (!isOnSnow) return;

        float downhill = Mathf.Max(0, rb.linearVelocity.z);
        // Example: 25 units/s toward +z with growthRate 0.02 and a 0.02 s step adds 0.01 scale;
        // moving toward -z adds nothing.
        float growth = downhill * growthRate * Time.fixedDeltaTime;
        SetScale(currentScale + growth);
    }

    private void UpdateFallDamage(bool onSnow)
    {
        float fallSpeed = -rb.linearVelocity.y; // Positive when falling

        if (!onSnow)
        {
            // In the air - track max fall speed
            wasInAir = true;
            // Keeps the fastest downward speed of the whole airborne stretch, not the speed at
            // touchdown.
            maxFallSpeed = Mathf.Max(maxFallSpeed, fallSpeed);
        }
        else if (wasInAir)
        {
            // Just landed - apply damage if falling fast enough
            if (maxFallSpeed > fallDamageThreshold)
            {
                // Example: peak 25 with threshold 15 and multiplier 0.02 gives 0.2, which sizes
                // the camera shake.
                float damage = (maxFallSpeed - fallDamageThreshold) * fallDamageMultiplier;
                
                // Spawn debris at landing point
                if (snowDebris != null)
                {
                    // Passing the peak fall speed as impact force means any peak of 20 or more
                    // spawns the maximum chunk count.
                    snowDebris.SpawnDebris(transform.position - Vector3.up * currentScale * 0.5f, Vector3.up, maxFallSpeed);
                }

                if (slopeCamera != null)
                {
                    slopeCamera.Shake(damage * cameraShakeIntensity);
                }

                if (AudioController.Instance != null)
                {
                    AudioController.Instance.PlayDamage();
                }
            }

            // Reset on every landing, soft ones included, so the next airborne stretch starts from
            // zero.
            wasInAir = false;
            maxFallSpeed = 0f;
        }
    }

    private bool IsOnSnow(out Vector3 contactPoint, out Vector3 contactNormal)
    {
        float radius = transform.localScale.x * 0.5f;
        float checkDistance = radius + 0.5f;
        RaycastHit hit;

        // Wider (0.8 of radius) and shorter (half a unit past the bottom) than the track cast; a
        // miss reports world up as the normal.
        if (Physics.SphereCast(transform.position, radius * 0.8f, Vector3.down, out hit, checkDistance, snowLayer))
        {
            contactPoint = hit.point;
            contactNormal = hit.normal;
            return true;
        }
        
        contactPoint = Vector3.zero;
        contactNormal = Vector3.up;
        return false;
    }

    private void UpdateSnowVFX(bool isOnSnow, Vector3 contactPoint, Vector3 contactNormal)
    {
        if (snowTrailVFX == null) return;

        if (isOnSnow && !isFrozen && !isDead)
        {
            snowTrailVFX.transform.position = contactPoint;
            // Points the emitter's forward axis along the surface normal; the trail then grows 0.3
            // per scale unit above 1.
            snowTrailVFX.transform.rotation = Quaternion.LookRotation(contactNormal);
            
            float scaleMultiplier = 1f + (currentScale - 1f) * 0.3f;
            snowTrailVFX.transform.localScale = Vector3.one * scaleMultiplier;
            
            if (!snowTrailVFX.isPlaying)
            {
                snowTrailVFX.Play();
            }
        }
        else if (snowTrailVFX.isPlaying)
        {
            snowTrailVFX.Stop();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (isDead) return;
        // Bitmask test that ignores colliders whose layer is not in obstacleLayer.
        if ((obstacleLayer & (1 << collision.gameObject.layer)) == 0) return;

        ObstacleDamage obstacle = collision.gameObject.GetComponent<ObstacleDamage>();
        if (obstacle == null) return;

        if (hasShield)
        {
            // A shield absorbs one obstacle: it is spent, the obstacle may break, and debris,
            // shake, sound and shrinking are skipped.
            hasShield = false;
            if (obstacle.CanBeDestroyed(currentScale))
            {
                DestroyObstacle(collision.gameObject);
            }
            return;
        }

        // Spawn debris
        if (snowDebris != null && collision.contactCount > 0)
        {
            ContactPoint contact = collision.GetContact(0);
            float impactForce = collision.relativeVelocity.magnitude;
            snowDebris.SpawnDebris(contact.point, contact.normal, impactForce);
        }

        // Camera shake on impact
        if (slopeCamera != null)
        {
            float shakeIntensity = obstacle.GetDamage() * cameraShakeIntensity;
            slopeCamera.Shake(shakeIntensity);
        }

        // Impact sound
        if (AudioController.Instance != null)
        {
            AudioController.Instance.PlayDamage();
        }

        // Breaking an obstacle costs 30% of its damage, otherwise the full amount: damage 2 gives
        // -0.6 or -2.
        if (obstacle.CanBeDestroyed(currentScale))
        {
            DestroyObstacle(collision.gameObject);
            SetScale(currentScale - obstacle.GetDamage() * 0.3f);
        }
        else
        {
            SetScale(currentScale - obstacle.GetDamage());
        }
    }

    private void DestroyObstacle(GameObject obstacle)
    {
        Rigidbody obstacleRb = obstacle.GetComponent<Rigidbody>();
        if (obstacleRb != null)
        {
            obstacleRb.isKinematic = false;
            // An explosion of force 500 and radius 5 centred on the ball pushes the freed body
            // away.
            obstacleRb.AddExplosionForce(500f, transform.position, 5f);
        }
        else
        {
            // Obstacles without a Rigidbody simply disappear.
            obstacle.SetActive(false);
        }
    }

    private void SetScale(float newScale)
    {
        // Clamped to 0..maxScale; listeners receive the new scale before any death, so the last
        // OnScaleChanged precedes OnDeath.
        currentScale = Mathf.Clamp(newScale, 0f, maxScale);
        transform.localScale = initialScale * currentScale;
        OnScaleChanged?.Invoke(currentScale);
        
        // At 0.1 or below the ball dies instead of updating mass, and isDead then stops
        // FixedUpdate and collision handling.
        if (currentScale <= 0.1f)
        {
            Die();
        }
        else
        {
            UpdatePhysics();
        }
    }

    private void UpdatePhysics()
    {
        // Mass grows 0.3 per scale unit: 1 at scale 1, 6.7 at scale 20 and 0.73 at 0.1.
        rb.mass = baseMass + (currentScale - 1f) * massPerScale;
        rb.linearDamping = 0.1f;
        rb.angularDamping = 0.1f;
    }

    private void Die()
    {
        isDead = true;
        rb.linearVelocity = Vector3.zero;
        OnDeath?.Invoke();
    }

    public void AddScale(float amount)
    {
        SetScale(currentScale + amount);
    }

    public void MultiplyScale(float multiplier)
    {
        float newScale = currentScale * multiplier;
        // Unlike SetScale, this floors at 0.1 with no upper clamp and no death check.
        currentScale = Mathf.Max(0.1f, newScale);
        transform.localScale = initialScale * currentScale;
        OnScaleChanged?.Invoke(currentScale);
        UpdatePhysics();
    }

    public void ApplySpeedBoost(float multiplier, float duration)
    {
        StartCoroutine(SpeedBoostCoroutine(multiplier, duration));
    }

    private System.Collections.IEnumerator SpeedBoostCoroutine(float multiplier, float duration)
    {
        // Takes back only its own multiplier, so a boost that overlaps another ends without undoing it.
        baseSpeed *= multiplier;
        // Example: baseSpeed 25 with multiplier 2 runs at 50 for the duration; WaitForSeconds
        // counts scaled time.
        yield return new WaitForSeconds(duration);
        baseSpeed /= multiplier;
    }

    public void ActivateShield()
    {
        // Stays on until an obstacle hit that passes the layer and component checks consumes it.
        hasShield = true;
    }

    public void ShiftPosition(Vector3 offset)
    {
        // Moves the transform directly, leaving velocity and scale unchanged.
        transform.position += offset;
    }
}
