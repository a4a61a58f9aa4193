/*
 * Follows a target from behind and above along the snowball's track direction, pulling back as the
 * ball grows and speeds up. Each physics step eases a shared smoothed forward vector toward the
 * snowball's TrackForward, then positions, aims and shakes the camera in that order, all reading
 * that vector. Shake is requested from outside through Shake and fades over later steps, while
 * ShiftPosition moves the camera by an offset without touching its smoothing state.
 */
using UnityEngine;

public class SlopeCamera : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Transform target;
    [SerializeField] private SnowballController snowball;

    [Header("Position")]
    [SerializeField] private float distance = 15f;
    [SerializeField] private float height = 10f;
    [SerializeField] private float lookAheadDistance = 5f;

    [Header("Smoothing")]
    [SerializeField] private float positionSmooth = 5f;
    [SerializeField] private float rotationSmooth = 3f;

    [Header("Dynamic Zoom")]
    [SerializeField] private float zoomOutPerScale = 0.5f;
    [SerializeField] private float zoomOutPerSpeed = 0.05f;
    [SerializeField] private float maxZoomOut = 10f;

    [Header("Shake")]
    [SerializeField] private float shakeDecay = 5f;

    private Vector3 currentVelocity;
    private float shakeIntensity;
    private Vector3 shakeOffset;
    private Vector3 smoothForward = Vector3.forward;

    private void Start()
    {
        if (target != null)
        {
            smoothForward = Vector3.forward;
            // Snaps straight to the follow pose so the first frames do not sweep in from wherever
            // the camera was placed in the scene.
            transform.position = GetTargetPosition();
            transform.LookAt(target.position);
        }
    }

    private void FixedUpdate()
    {
        if (target == null || snowball == null) return;

        // Use FIXED snowball direction - never changes with rotation
        Vector3 targetForward = snowball.TrackForward;
        
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so with rotationSmooth 3 and
        // a 0.02 s step each call covers 6% of the remaining angle.
        smoothForward = Vector3.Slerp(smoothForward, targetForward, Time.deltaTime * rotationSmooth);

        UpdatePosition();
        UpdateRotation();
        UpdateShake();
    }

    private Vector3 GetTargetPosition()
    {
        float zoomAmount = 0f;
        
        if (snowball != null)
        {
            // Example with defaults: scale 3 at speed 40 gives 1 + 2 = 3, so the camera sits 18
            // back and 11.5 up; scales below 1 subtract, and the clamp keeps the total within 0 to
            // maxZoomOut.
            zoomAmount += (snowball.CurrentScale - 1f) * zoomOutPerScale;
            zoomAmount += snowball.Speed * zoomOutPerSpeed;
        }
        
        zoomAmount = Mathf.Clamp(zoomAmount, 0f, maxZoomOut);

        Vector3 offset = -smoothForward * (distance + zoomAmount) + Vector3.up * (height + zoomAmount * 0.5f);
        return target.position + offset;
    }

    private void UpdatePosition()
    {
        Vector3 targetPos = GetTargetPosition();
        // Smooth time is 1/positionSmooth, 0.2 s by default; currentVelocity carries the damping
        // state between steps.
        transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref currentVelocity, 1f / positionSmooth);
    }

    private void UpdateRotation()
    {
        // Aims at a point lookAheadDistance ahead of the target along the track rather than at the
        // target itself.
        Quaternion targetRotation = Quaternion.LookRotation(target.position + smoothForward * lookAheadDistance - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSmooth);
    }

    public void ShiftPosition(Vector3 offset)
    {
        transform.position += offset;
    }

    public void Shake(float intensity)
    {
        // Max keeps a stronger shake from being cut short by a weaker request arriving while it
        // runs.
        shakeIntensity = Mathf.Max(shakeIntensity, intensity);
    }

    private void UpdateShake()
    {
        if (shakeIntensity > 0.01f)
        {
            shakeOffset = Random.insideUnitSphere * shakeIntensity;
            // Added after SmoothDamp, so the next step's damping starts from the jittered
            // position.
            transform.position += shakeOffset;
            shakeIntensity = Mathf.Lerp(shakeIntensity, 0f, Time.deltaTime * shakeDecay);
        }
        else
        {
            // Snaps to zero once the exponential fade drops under 0.01, since Lerp alone would
            // only approach it.
            shakeIntensity = 0f;
        }
    }
}
