/*
 * Fills one track chunk with objects in the chunk's local space, with x across a width centred on
 * zero and z running from 0 to length, all parented to this transform. Generate resets the
 * per-chunk tracking, then places barriers along both edges, obstacles in the middle and sometimes
 * one collectible, in that order. Obstacles and the collectible share occupiedPositions, so a
 * collectible cannot overlap an obstacle, while barriers are spaced only against each other.
 * Heights follow the chunk slope through GetHeightAtZ, and the static nextCollectibleChunk spaces
 * collectibles across all chunks until ResetCollectibleCounter is called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates obstacles on TrackChunk based on parameters.
/// Controls obstacle types, density, scale per chunk using weighted random.
/// </summary>
public class ObstacleSpawner : MonoBehaviour
{
    #region Fields

    [Header("Chunk Size")]
    [SerializeField] private float width = 20f;
    [SerializeField] private float length = 50f;

    [Header("Barriers (Ограничители)")]
    [SerializeField] private ObstacleData[] barrierTypes;
    /// <summary>
    /// Higher values raise the number of barrier placement attempts per chunk; see
    /// GenerateBarriers.
    /// </summary>
    [SerializeField] private float barrierDensity = 0.8f;
    /// <summary>
    /// Depth of the band inside each edge where barriers are placed.
    /// </summary>
    [SerializeField] private float barrierZoneWidth = 5f;
    [SerializeField] private float minBarrierSpacing = 2f;
    /// <summary>
    /// A per-barrier multiplier on the prefab's own scale, picked uniformly between x and y.
    /// </summary>
    [SerializeField] private Vector2 barrierScaleRange = new Vector2(0.7f, 1.4f);

    [Header("Obstacles (Препятствия)")]
    [SerializeField] private ObstacleData[] obstacleTypes;
    [SerializeField] private int minObstacleCount = 2;
    [SerializeField] private int maxObstacleCount = 8;
    /// <summary>
    /// Extra obstacles per chunk index: with 0.05, one more obstacle every 20 chunks.
    /// </summary>
    [SerializeField] private float difficultyScale = 0.05f;
    [SerializeField] private float minObstacleSpacing = 4f;

    [Header("Collectibles (Бонусы)")]
    [SerializeField] private GameObject[] collectiblePrefabs;

    [Header("Spawn Zones")]
    [SerializeField] private float edgeZoneWidth = 2f;
    /// <summary>
    /// Both ends are inclusive, because the upper bound gets +1 for the exclusive integer
    /// Random.Range.
    /// </summary>
    [SerializeField] private int minChunksBetweenCollectibles = 3;
    [SerializeField] private int maxChunksBetweenCollectibles = 7;

    // Tracking
    private List<GameObject> spawnedObjects = new List<GameObject>();
    /// <summary>
    /// Spots taken by obstacles and collectibles, each with a radius, so the clearance needed is
    /// the sum of two radii.
    /// </summary>
    private List<(Vector2 pos, float radius)> occupiedPositions = new List<(Vector2, float)>();
    /// <summary>
    /// Barrier points only, checked against the fixed minBarrierSpacing.
    /// </summary>
    private List<Vector2> barrierPositions = new List<Vector2>();

    // Current chunk settings
    private float slopeAngle;
    private float curveAngle;
    /// <summary>
    /// Static, so every spawner shares it and it carries over from chunk to chunk.
    /// </summary>
    private static int nextCollectibleChunk = 2;

    #endregion

    #region Public Methods

    /// <summary>
    /// Generate obstacles with given parameters.
    /// </summary>
    public void Generate(int chunkIndex, float slope = 0f, float curve = 0f)
    {
        slopeAngle = slope;
        curveAngle = curve;
        // The lists are cleared without destroying anything, so Clear must run first if this
        // spawner still holds objects from an earlier Generate.
        spawnedObjects.Clear();
        occupiedPositions.Clear();
        barrierPositions.Clear();

        // Skip first chunks (player needs to see the scene)
        if (chunkIndex <= 0)
        {
            // Chunk 0 and negative indices stay empty, but their slope values are still stored.
            return;
        }

        // Barriers go first and do not block obstacles; obstacles then fill occupiedPositions
        // before the collectible checks it.
        GenerateBarriers();
        GenerateObstacles(chunkIndex);
        GenerateCollectibles(chunkIndex);
    }

    /// <summary>
    /// Get track height at given Z position based on slope.
    /// </summary>
    private float GetHeightAtZ(float z)
    {
        // For a positive slope the track drops along +z: at 10 degrees tan is about 0.176, so z =
        // 50 lies about 8.8 units below z = 0.
        return -z * Mathf.Tan(slopeAngle * Mathf.Deg2Rad);
    }

    #endregion

    #region Barrier Spawning

    /// <summary>
    /// Generate barriers on both sides of track.
    /// </summary>
    private void GenerateBarriers()
    {
        if (barrierTypes == null || barrierTypes.Length == 0)
        {
            return;
        }

        float halfWidth = width / 2f;
        float barrierArea = barrierZoneWidth * length * 2f;
        // The target is barrier band area times density over one spacing cell: with the defaults,
        // 5 × 50 × 2 = 500, times 0.8 = 400, divided by 4 gives 100. Each is a single random
        // attempt, and attempts too close to an earlier barrier are dropped, so fewer barriers may
        // spawn.
        int targetCount = Mathf.RoundToInt(barrierArea * barrierDensity / (minBarrierSpacing * minBarrierSpacing));

        // Spawn barriers on a random side
        for (int i = 0; i < targetCount; i++)
        {
            // Each attempt picks a side by coin flip; with width 20 and zone 5, x lands in [-10,
            // -5] or [5, 10].
            bool leftSide = Random.value < 0.5f;
            float x;
            if (leftSide)
            {
                x = Random.Range(-halfWidth, -halfWidth + barrierZoneWidth);
            }
            else
            {
                x = Random.Range(halfWidth - barrierZoneWidth, halfWidth);
            }
            
            float z = Random.Range(0f, length);

            Vector2 pos = new Vector2(x, z);

            if (IsBarrierPositionFree(pos))
            {
                SpawnBarrier(pos);
                barrierPositions.Add(pos);
            }
        }
    }

    private bool IsBarrierPositionFree(Vector2 pos)
    {
        foreach (var occupied in barrierPositions)
        {
            // Only a distance strictly below minBarrierSpacing rejects a spot; exactly that
            // distance is allowed.
            if (Vector2.Distance(pos, occupied) < minBarrierSpacing)
            {
                return false;
            }
        }
        return true;
    }

    private void SpawnBarrier(Vector2 pos)
    {
        GameObject prefab = GetWeightedRandomPrefab(barrierTypes);
        if (prefab == null) return;

        GameObject obj = Instantiate(prefab, transform);

        float randomScale = Random.Range(barrierScaleRange.x, barrierScaleRange.y);
        // Multiplies the prefab's scale, so a prefab at (2, 2, 2) with a factor of 1.2 ends at
        // (2.4, 2.4, 2.4).
        obj.transform.localScale = prefab.transform.localScale * randomScale;

        // Position relative to chunk with slope-adjusted height
        float randomY = Random.Range(-0.1f, 0.1f);
        // A random jitter of up to 0.1 either way is added on top of the slope height.
        float slopeY = GetHeightAtZ(pos.y) + randomY; // pos.y = z coordinate
        obj.transform.localPosition = new Vector3(pos.x, slopeY, pos.y);

        // Random Y rotation (0-360) + small tilt on X and Z
        float randomYRot = Random.Range(0f, 360f);
        float tiltX = Random.Range(-5f, 5f);
        float tiltZ = Random.Range(-5f, 5f);
        // Each barrier gets a random heading plus up to 5 degrees of tilt on X and Z.
        obj.transform.localRotation = Quaternion.Euler(tiltX, randomYRot, tiltZ);

        spawnedObjects.Add(obj);
    }

    #endregion

    #region Obstacle Spawning

    /// <summary>
    /// Generate obstacles in chunk center.
    /// </summary>
    private void GenerateObstacles(int chunkIndex)
    {
        if (obstacleTypes == null || obstacleTypes.Length == 0)
        {
            return;
        }

        // Calculate obstacle count based on difficulty
        int difficulty = Mathf.FloorToInt(chunkIndex * difficultyScale);
        // The count starts at minObstacleCount and grows with difficulty: chunk 40 with scale 0.05
        // gives 2, so 4 obstacles, and the max of 8 is reached at chunk 120.
        int obstacleCount = Mathf.Clamp(minObstacleCount + difficulty, minObstacleCount, maxObstacleCount);

        for (int i = 0; i < obstacleCount; i++)
        {
            TrySpawnObstacle();
        }
    }

    private void TrySpawnObstacle()
    {
        // The type is chosen once per call, so all 10 attempts try to fit the same radius.
        ObstacleData selected = GetWeightedRandomObstacle(obstacleTypes);
        if (selected == null || selected.prefab == null) return;

        // After 10 rejected positions the obstacle is skipped, so a crowded chunk can hold fewer
        // than obstacleCount.
        for (int attempt = 0; attempt < 10; attempt++)
        {
            Vector2 pos = GetRandomObstaclePosition();

            if (IsObstaclePositionFree(pos, selected.radius))
            {
                SpawnObstacle(pos, selected);
                occupiedPositions.Add((pos, selected.radius));
                return;
            }
        }
    }

    private Vector2 GetRandomObstaclePosition()
    {
        float halfWidth = width / 2f;

        // Use full width available (excluding edge zones for spawning)
        float maxX = halfWidth - edgeZoneWidth;

        // Obstacles can spawn anywhere within the bounds (full width)
        float x = Random.Range(-maxX, maxX);
        // With width 20 and edge zone 2, x ranges over [-8, 8] and z over [2, length - 2], keeping
        // 2 units clear at each chunk end.
        float z = Random.Range(2f, length - 2f);

        return new Vector2(x, z);
    }

    private bool IsObstaclePositionFree(Vector2 pos, float radius)
    {
        foreach (var occupied in occupiedPositions)
        {
            // Two radius-2 obstacles need their centres at least 4 units apart.
            float requiredDist = radius + occupied.radius;
            if (Vector2.Distance(pos, occupied.pos) < requiredDist)
            {
                return false;
            }
        }
        return true;
    }

    private void SpawnObstacle(Vector2 pos, ObstacleData data)
    {
        GameObject obj = Instantiate(data.prefab, transform);
        obj.transform.localScale = data.prefab.transform.localScale;

        float slopeY = GetHeightAtZ(pos.y); // pos.y = z coordinate
        
        obj.transform.localPosition = new Vector3(pos.x, slopeY, pos.y);

        // Direction is taken against the chunk's own axes, so SameAsTrack gives 0, OppositeToTrack
        // 180, Perpendicular 90 and Random any angle.
        float rotationY = data.GetRotationY(0f);
        // The X rotation equals the slope angle, so the obstacle leans with the surface.
        obj.transform.localRotation = Quaternion.Euler(slopeAngle, rotationY, 0f);

        spawnedObjects.Add(obj);
    }

    #endregion

    #region Weighted Random Selection

    /// <summary>
    /// Select random obstacle type based on weights.
    /// </summary>
    private ObstacleData GetWeightedRandomObstacle(ObstacleData[] types)
    {
        // Weights come from each entry's SpawnFrequency, and entries that are null or lack a
        // prefab are skipped in both the sum and the pick. With weights 1, 3 and 6 the total is
        // 10: a draw of 0 picks the first, 1 to 3 the second, and 4 to 9 the third.
        if (types == null || types.Length == 0) return null;

        int totalWeight = 0;
        foreach (var t in types)
        {
            if (t != null && t.prefab != null)
                totalWeight += t.Weight;
        }

        if (totalWeight == 0) return null;

        int random = Random.Range(0, totalWeight);
        int cumulative = 0;

        foreach (var t in types)
        {
            if (t == null || t.prefab == null) continue;
            cumulative += t.Weight;
            if (random < cumulative)
                return t;
        }

        return types[0];
    }

    #endregion

    #region Collectible Spawning

    /// <summary>
    /// nextCollectibleChunk starts at 2, so the first collectible can appear at chunk 2.
    /// </summary>
    private void GenerateCollectibles(int chunkIndex)
    {
        if (collectiblePrefabs == null || collectiblePrefabs.Length == 0)
        {
            return;
        }

        // Check if it's time for a collectible
        if (chunkIndex < nextCollectibleChunk)
        {
            return;
        }

        // Place collectible in a free spot (use obstacle spawn area)
        float halfWidth = width / 2f;
        float maxX = halfWidth - edgeZoneWidth;
        float x = Random.Range(-maxX, maxX);
        // z stays in the middle 60 percent of the chunk, which is 10 to 40 for length 50.
        Vector2 pos = new Vector2(x, Random.Range(length * 0.2f, length * 0.8f));

        float collectibleRadius = 1f;

        // Only one position is tried; if it is blocked nothing spawns and the schedule is
        // unchanged, so the next chunk tries again.
        if (!IsObstaclePositionFree(pos, collectibleRadius))
        {
            return;
        }

            // Find ground level at this position and spawn
            GameObject prefab = collectiblePrefabs[Random.Range(0, collectiblePrefabs.Length)];
            GameObject obj = Instantiate(prefab, transform);
            obj.transform.localScale = prefab.transform.localScale;

            // Spawn collectible floating charmingly above track
            float slopeY = GetHeightAtZ(pos.y) + 1f; // pos.y = z coordinate
            // Placed 1 unit above the slope height.
            obj.transform.localPosition = new Vector3(pos.x, slopeY, pos.y);

        // Tracked for Clear; the next collectible is then scheduled 3 to 7 chunks later with the
        // default settings.
        spawnedObjects.Add(obj);
        // Registered with a fixed radius of 1 so later placements in this chunk keep clear of it.
        occupiedPositions.Add((pos, collectibleRadius));

        // Schedule next collectible
        nextCollectibleChunk = chunkIndex + Random.Range(minChunksBetweenCollectibles, maxChunksBetweenCollectibles + 1);
    }

    #endregion

    #region Randomization

    /// <summary>
    /// Select random prefab based on weights.
    /// </summary>
    private GameObject GetWeightedRandomPrefab(ObstacleData[] types)
    {
        // Same weighted draw as GetWeightedRandomObstacle, but it returns the prefab; barriers use
        // it.
        if (types == null || types.Length == 0) return null;

        int totalWeight = 0;
        foreach (var t in types)
        {
            if (t != null && t.prefab != null)
                totalWeight += t.Weight;
        }

        if (totalWeight == 0) return null;

        int random = Random.Range(0, totalWeight);
        int cumulative = 0;

        foreach (var t in types)
        {
            if (t == null || t.prefab == null) continue;
            cumulative += t.Weight;
            if (random < cumulative)
                return t.prefab;
        }

        return types[0]?.prefab;
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Destroy all spawned objects.
    /// </summary>
    public void Clear()
    {
        foreach (var obj in spawnedObjects)
        {
            // The null check skips objects already destroyed elsewhere, which Unity reports as
            // null.
            if (obj != null)
            {
                Destroy(obj);
            }
        }

        spawnedObjects.Clear();
        occupiedPositions.Clear();
        barrierPositions.Clear();
    }

    /// <summary>
    /// Reset collectible counter (call when starting new game).
    /// </summary>
    public static void ResetCollectibleCounter()
    {
        // Call this at the start of a new game; otherwise the static value carries on from the
        // last game.
        nextCollectibleChunk = 2; // Start giving collectibles from chunk 2
    }

    #endregion
}
