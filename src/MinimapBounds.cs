using UnityEngine;

// Place this on an empty GameObject at the centre of any scene that uses the
// minimap. Set the size to match the visible play space; MinimapController reads
// it every frame to frame the minimap camera correctly.
public class MinimapBounds : MonoBehaviour
{
    /// <summary>
    /// The default 100 by 56.25 is a 16:9 area. The gizmo shows it in the Scene view.
    /// </summary>
    [SerializeField] private Vector2 size = new Vector2(100f, 56.25f);

    public Vector2 Size => size;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(transform.position, new Vector3(size.x, size.y, 0f));
    }
}
