/*
 * Pickup that spins and bobs in place. When a snowball enters its trigger, it applies an effect
 * chosen by its type, plays a sound and destroys itself. value is the amount passed to AddScale,
 * ApplySpeedBoost or AddTime, depending on the type; duration is used only by the speed boost.
 */
using UnityEngine;

/// <summary>
/// Représente un collectible (boule de neige ou bonus).
/// </summary>
public class Collectible : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private CollectibleType type;
    [SerializeField] private float value = 1f;
    [SerializeField] private float duration = 5f;

    [Header("Audio")]
    [SerializeField] private AudioClip customPickupSound;

    [Header("Visual")]
    [SerializeField] private float rotationSpeed = 90f;
    [SerializeField] private float bobAmplitude = 0.3f;
    [SerializeField] private float bobFrequency = 2f;

    private Vector3 startPosition;

    private void Start()
    {
        // The resting point is captured once. The bob is offset from it every frame, so moving the
        // object after Start is undone by the next Update.
        startPosition = transform.position;
    }

    private void Update()
    {
        // Rotation
        transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);

        // Bobbing motion
        float newY = Mathf.Sin(Time.time * bobFrequency) * bobAmplitude;
        transform.position = startPosition + Vector3.up * newY;
    }

    private void OnTriggerEnter(Collider other)
    {
        SnowballController snowball = other.GetComponent<SnowballController>();
        // Colliders without a SnowballController are ignored and leave the pickup in place.
        if (snowball == null) return;

        ApplyEffect(snowball);
        PlayPickupSound();
        Destroy(gameObject);
    }

    private void ApplyEffect(SnowballController snowball)
    {
        switch (type)
        {
            case CollectibleType.SnowBoost:
                snowball.AddScale(value);
                break;

            case CollectibleType.SpeedBoost:
                snowball.ApplySpeedBoost(value, duration);
                break;

            case CollectibleType.Shield:
                snowball.ActivateShield();
                break;

            // Without the game controller singleton, the pickup is still consumed but no time is
            // added.
            case CollectibleType.TimeBonus:
                if (GameController.Instance != null)
                {
                    GameController.Instance.AddTime(value);
                }
                break;
        }
    }

    /// <summary>
    /// A custom clip, when set, replaces the default bonus sound; with no audio controller, nothing
    /// plays.
    /// </summary>
    private void PlayPickupSound()
    {
        if (AudioController.Instance != null)
        {
            if (customPickupSound != null)
            {
                AudioController.Instance.PlaySFX(customPickupSound);
            }
            else
            {
                AudioController.Instance.PlayBonusPickup();
            }
        }
    }
}
