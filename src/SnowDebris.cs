/*
 * Throws short-lived debris chunks from a contact point when the snowball hits something or lands
 * hard. SpawnDebris turns an impact strength into a chunk count and spawns each chunk, which gets
 * a random size scaled by the snowball's current scale, a mostly upward launch velocity plus part
 * of the snowball's own velocity, and a random spin, and is destroyed after a random lifetime. The
 * snowball reference comes from the same GameObject in Start, and each chunk reads it for size and
 * velocity.
 */
using UnityEngine;

public class SnowDebris : MonoBehaviour
{
    [Header("Debris Settings")]
    [SerializeField] private GameObject debrisPrefab;
    [SerializeField] private int minDebrisCount = 3;
    [SerializeField] private int maxDebrisCount = 8;
    
    [Header("Force")]
    [SerializeField] private float minForce = 15f;
    [SerializeField] private float maxForce = 35f;
    [SerializeField] private float upwardForce = 8f;
    [SerializeField] private float inheritVelocityMultiplier = 0.7f;
    
    [Header("Scale")]
    [SerializeField] private float minScale = 0.1f;
    [SerializeField] private float maxScale = 0.3f;
    [SerializeField] private float scaleMultiplier = 0.2f; // Bigger snowball = bigger chunks
    
    [Header("Lifetime")]
    [SerializeField] private float minLifetime = 1f;
    [SerializeField] private float maxLifetime = 2f;

    private SnowballController snowball;

    private void Start()
    {
        snowball = GetComponent<SnowballController>();
    }

    public void SpawnDebris(Vector3 contactPoint, Vector3 collisionNormal, float impactForce)
    {
        // Mathf.Lerp clamps its fraction, so impact 10 gives 5.5, rounded to 6 chunks, and any
        // impact of 20 or more gives maxDebrisCount.
        int debrisCount = Mathf.RoundToInt(Mathf.Lerp(minDebrisCount, maxDebrisCount, impactForce / 20f));
        
        for (int i = 0; i < debrisCount; i++)
        {
            SpawnSingleDebris(contactPoint, collisionNormal);
        }
    }

    private void SpawnSingleDebris(Vector3 contactPoint, Vector3 collisionNormal)
    {
        if (debrisPrefab == null) return;

        // Spawn at contact point
        GameObject debris = Instantiate(debrisPrefab, contactPoint, Random.rotation);
        
        // Scale based on snowball size
        float scale = Random.Range(minScale, maxScale) * (1f + snowball.CurrentScale * scaleMultiplier);
        debris.transform.localScale = Vector3.one * scale;

        // Calculate launch direction: away from collision + upward + some randomness
        Vector3 launchDir = collisionNormal + Vector3.up * upwardForce;
        launchDir += Random.insideUnitSphere * 0.5f; // Add some randomness
        launchDir.Normalize();

        float force = Random.Range(minForce, maxForce);

        // Apply forces
        Rigidbody debrisRb = debris.GetComponent<Rigidbody>();
        if (debrisRb != null)
        {
            Rigidbody snowballRb = snowball.GetComponent<Rigidbody>();
            // A snowball without a Rigidbody passes on no velocity.
            Vector3 inheritedVelocity = snowballRb != null ? snowballRb.linearVelocity * inheritVelocityMultiplier : Vector3.zero;
            debrisRb.linearVelocity = inheritedVelocity + launchDir * force;
            
            // Add spin
            debrisRb.angularVelocity = Random.insideUnitSphere * 15f;
        }

        // Destroy after random lifetime
        float lifetime = Random.Range(minLifetime, maxLifetime);
        Destroy(debris, lifetime);
    }
}
