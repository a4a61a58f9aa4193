/*
 * Scales a URP motion blur effect with the snowball's speed. Start fetches the MotionBlur override
 * from the volume profile and enables it, Update maps speed between minSpeed and maxSpeed to an
 * intensity, eases toward it and writes it, and OnDisable sets intensity back to zero.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SpeedMotionBlur : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private SnowballController snowball;
    [SerializeField] private Volume postProcessVolume;

    [Header("Motion Blur Settings")]
    [SerializeField] private float minSpeed = 10f;
    [SerializeField] private float maxSpeed = 50f;
    [SerializeField] private float maxIntensity = 0.5f;
    [SerializeField] private float smoothSpeed = 3f;

    private MotionBlur motionBlur;
    private float currentIntensity;

    private void Start()
    {
        if (postProcessVolume != null && postProcessVolume.profile.TryGet(out motionBlur))
        {
            motionBlur.active = true;
            // Without overrideState the volume would ignore the value written in Update.
            motionBlur.intensity.overrideState = true;
        }
    }

    private void Update()
    {
        if (snowball == null || motionBlur == null) return;

        float speed = snowball.Speed;
        float targetIntensity = 0f;

        if (speed > minSpeed)
        {
            // Example: speed 30 with defaults gives t 0.5 and a target of 0.25; speeds of 50 or
            // more give maxIntensity.
            float t = Mathf.InverseLerp(minSpeed, maxSpeed, speed);
            targetIntensity = Mathf.Lerp(0f, maxIntensity, t);
        }

        // Exponential easing at smoothSpeed keeps the blur from jumping with sudden speed changes.
        currentIntensity = Mathf.Lerp(currentIntensity, targetIntensity, Time.deltaTime * smoothSpeed);
        motionBlur.intensity.value = currentIntensity;
    }

    private void OnDisable()
    {
        if (motionBlur != null)
        {
            motionBlur.intensity.value = 0f;
        }
    }
}
