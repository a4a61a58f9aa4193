/*
 * Builds an endless downhill track from pooled chunk objects around the player. Each frame, Update
 * works out which chunk index the player is near. When that index changes, UpdateChunks recycles
 * chunks outside a window behind and ahead of it and spawns the missing ones. The start position,
 * heading and curve of every index live in three dictionaries that are never cleared on recycling,
 * so a chunk spawned again lands where it was before. A new chunk's terrain generator reports
 * where the next chunk begins, and its obstacle spawner is filled on spawn and cleared on return
 * to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gère la génération et le recyclage des chunks de terrain.
/// Utilise un object pool pour optimiser les performances.
/// </summary>
public class ChunkManager : MonoBehaviour
{
    [Header("Chunk Settings")]
    [SerializeField] private GameObject chunkPrefab;
    [SerializeField] private float chunkLength = 50f;
    [SerializeField] private float slopeAngle = 15f;

    [Header("Curves")]
    [SerializeField] private float maxCurveAngle = 30f;
    [SerializeField, Range(0f, 1f)] private float curveChance = 0.3f;
    [SerializeField] private int straightChunksAtStart = 3;

    [Header("Spawn Settings")]
    [SerializeField] private Transform player;
    [SerializeField] private int chunksAhead = 3;
    [SerializeField] private int chunksBehind = 1;

    /// <summary>
    /// Chunks currently in the scene, keyed by track index; recycled ones wait in chunkPool as
    /// inactive objects.
    /// </summary>
    private Dictionary<int, GameObject> activeChunks = new Dictionary<int, GameObject>();
    private Queue<GameObject> chunkPool = new Queue<GameObject>();

    // Tracking position and rotation for each chunk
    private Dictionary<int, Vector3> chunkPositions = new Dictionary<int, Vector3>();
    private Dictionary<int, Quaternion> chunkRotations = new Dictionary<int, Quaternion>();
    /// <summary>
    /// A chunk's curve is the yaw turn applied to the heading of the next index, not to its own.
    /// </summary>
    private Dictionary<int, float> chunkCurves = new Dictionary<int, float>();

    private int currentChunkIndex;

    private void Start()
    {
        currentChunkIndex = 0;
        chunkPositions[0] = Vector3.zero;
        chunkRotations[0] = Quaternion.identity;
        chunkCurves[0] = 0f;
        // A new run's track gives bonuses from chunk 2 again, whatever chunk the last run reached.
        ObstacleSpawner.ResetCollectibleCounter();
        UpdateChunks();
    }

    private void Update()
    {
        int newChunkIndex = GetPlayerChunkIndex();

        if (newChunkIndex != currentChunkIndex)
        {
            currentChunkIndex = newChunkIndex;
            UpdateChunks();
        }
    }

    /// <summary>
    /// Scans from index 0 over consecutive stored start points and returns the lowest index within
    /// 1.5 chunk lengths of the player (75 units with the default 50). If none is in range, the
    /// current index is kept.
    /// </summary>
    private int GetPlayerChunkIndex()
    {
        // Find which chunk the player is approximately on
        for (int i = 0; i < chunkPositions.Count; i++)
        {
            if (!chunkPositions.ContainsKey(i)) break;

            Vector3 pos = chunkPositions[i];
            if ((player.position - pos).magnitude < chunkLength * 1.5f)
            {
                return i;
            }
        }
        return currentChunkIndex;
    }

    private void UpdateChunks()
    {
        // Example: current index 5 with one chunk behind and three ahead keeps indices 4 to 8.
        int minChunk = currentChunkIndex - chunksBehind;
        int maxChunk = currentChunkIndex + chunksAhead;

        // Recycle chunks that are too far behind
        List<int> chunksToRemove = new List<int>();
        // Keys are collected first and removed afterwards, because removing from a Dictionary
        // while enumerating it throws.
        foreach (var kvp in activeChunks)
        {
            if (kvp.Key < minChunk || kvp.Key > maxChunk)
            {
                ReturnToPool(kvp.Value);
                chunksToRemove.Add(kvp.Key);
            }
        }

        foreach (int index in chunksToRemove)
        {
            activeChunks.Remove(index);
        }

        // Spawn missing chunks
        for (int i = minChunk; i <= maxChunk; i++)
        {
            // Negative indices near the start of the track are skipped.
            if (i >= 0 && !activeChunks.ContainsKey(i))
            {
                SpawnChunk(i);
            }
        }
    }

    private void SpawnChunk(int index)
    {
        GameObject chunk = GetFromPool();

        // Ensure we have position/rotation data
        if (!chunkPositions.ContainsKey(index) || !chunkCurves.ContainsKey(index))
        {
            GenerateChunkData(index);
        }

        Vector3 position = chunkPositions[index];
        Quaternion rotation = chunkRotations[index];
        float curveAngle = chunkCurves[index];

        chunk.transform.position = position;
        chunk.transform.rotation = rotation;

        TerrainChunkGenerator generator = chunk.GetComponent<TerrainChunkGenerator>();
        if (generator != null)
        {
            generator.Generate(index, slopeAngle, curveAngle);

            // Store end position for next chunk
            if (!chunkPositions.ContainsKey(index + 1))
            {
                chunkPositions[index + 1] = generator.EndPosition;
                chunkRotations[index + 1] = generator.EndRotation;
                chunkCurves[index + 1] = GenerateCurveAngle(index + 1);
            }
        }

        ObstacleSpawner spawner = chunk.GetComponent<ObstacleSpawner>();
        if (spawner != null)
        {
            spawner.Generate(index, slopeAngle, curveAngle);
        }

        activeChunks[index] = chunk;
    }

    /// <summary>
    /// Recursively fills any missing earlier indices, then places this chunk one chunk length along
    /// the previous heading and lowers it by the slope. Example: a length of 50 and a slope of 15°
    /// give a drop of 50 × tan 15° ≈ 13.4 units.
    /// </summary>
    private void GenerateChunkData(int index)
    {
        if (index <= 0)
        {
            chunkPositions[0] = Vector3.zero;
            chunkRotations[0] = Quaternion.identity;
            chunkCurves[0] = 0f;
            return;
        }

        // Ensure previous chunk data exists
        if (!chunkPositions.ContainsKey(index - 1))
        {
            GenerateChunkData(index - 1);
        }

        if (!chunkCurves.ContainsKey(index))
        {
            chunkCurves[index] = GenerateCurveAngle(index);
        }

        Vector3 prevPosition = chunkPositions[index - 1];
        Quaternion prevRotation = chunkRotations[index - 1];
        float prevCurve = chunkCurves[index - 1];

        // Calculate new position based on previous chunk
        Vector3 direction = prevRotation * Vector3.forward;
        float heightDrop = -chunkLength * Mathf.Tan(slopeAngle * Mathf.Deg2Rad);

        chunkPositions[index] = prevPosition + direction * chunkLength + Vector3.up * heightDrop;
        // The previous chunk's curve turns this chunk's heading around the previous chunk's local
        // up axis.
        chunkRotations[index] = prevRotation * Quaternion.Euler(0f, prevCurve, 0f);
    }

    /// <summary>
    /// Example with the defaults: indices 0 to 2 are always straight. Later ones curve with a 30%
    /// chance, by 15 to 30 degrees, to the left or right with equal odds.
    /// </summary>
    private float GenerateCurveAngle(int index)
    {
        // Start with straight chunks
        if (index < straightChunksAtStart)
        {
            return 0f;
        }

        // Random chance for a curve
        if (Random.value < curveChance)
        {
            float angle = Random.Range(maxCurveAngle * 0.5f, maxCurveAngle);
            return Random.value < 0.5f ? angle : -angle; // Random left or right
        }

        return 0f;
    }

    private GameObject GetFromPool()
    {
        if (chunkPool.Count > 0)
        {
            GameObject chunk = chunkPool.Dequeue();
            chunk.SetActive(true);
            return chunk;
        }

        return Instantiate(chunkPrefab);
    }

    /// <summary>
    /// Obstacles are cleared before deactivation, so a reused chunk starts empty when spawned
    /// again.
    /// </summary>
    private void ReturnToPool(GameObject chunk)
    {
        // Clear obstacles before returning to pool
        ObstacleSpawner spawner = chunk.GetComponent<ObstacleSpawner>();
        if (spawner != null)
        {
            spawner.Clear();
        }

        chunk.SetActive(false);
        chunkPool.Enqueue(chunk);
    }
}
