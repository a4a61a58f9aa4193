using UnityEngine;

/// <summary>
/// Builds a chunk's snow surface: a slab whose top falls along local +z at the slope angle, in the same
/// frame that ObstacleSpawner places things in. ChunkManager reads EndPosition and EndRotation to place
/// the next chunk.
/// </summary>
public class TerrainChunkGenerator : MonoBehaviour
{
    [Header("Chunk Size")]
    [SerializeField] private float width = 20f;
    [SerializeField] private float length = 50f;
    [SerializeField] private float thickness = 2f;

    private Transform surface;

    /// <summary>
    /// World point where the next chunk starts.
    /// </summary>
    public Vector3 EndPosition { get; private set; }

    /// <summary>
    /// This chunk's rotation turned by its curve, which the next chunk takes.
    /// </summary>
    public Quaternion EndRotation { get; private set; }

    /// <summary>
    /// Shapes the surface for the slope. The slab is made once and reused when a pooled chunk comes back.
    /// </summary>
    public void Generate(int index, float slopeAngle, float curveAngle)
    {
        if (surface == null)
        {
            GameObject slab = GameObject.CreatePrimitive(PrimitiveType.Cube);
            slab.name = "Snow Surface";
            // The snowball finds the snow and the track direction by the slab's layer and forward.
            slab.layer = gameObject.layer;
            surface = slab.transform;
            surface.SetParent(transform, false);
        }

        float drop = length * Mathf.Tan(slopeAngle * Mathf.Deg2Rad);
        surface.localRotation = Quaternion.Euler(slopeAngle, 0f, 0f);
        surface.localScale = new Vector3(width, thickness, length / Mathf.Cos(slopeAngle * Mathf.Deg2Rad));
        // The top face's middle is at (0, -drop / 2, length / 2), so the slab's centre is half its thickness below.
        surface.localPosition = new Vector3(0f, -drop * 0.5f, length * 0.5f) + surface.localRotation * Vector3.down * (thickness * 0.5f);

        EndPosition = transform.TransformPoint(new Vector3(0f, -drop, length));
        EndRotation = transform.rotation * Quaternion.Euler(0f, curveAngle, 0f);
    }
}
