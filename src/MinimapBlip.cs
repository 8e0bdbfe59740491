using UnityEngine;

// Attach to the blip prefab (RequireComponent guards against misconfigured prefabs).
// Initialize() is called by MinimapBlipManager immediately after instantiation.
[RequireComponent(typeof(SpriteRenderer))]
public class MinimapBlip : MonoBehaviour
{
    private static readonly Color LocalColor  = new Color(0.35f, 0.6f, 1f);
    private static readonly Color RemoteColor = new Color(1f,    0.3f, 0.3f);

    private Transform _target;

    /// <summary>
    /// The project must define a layer named MinimapBlip.
    /// </summary>
    public void Initialize(Transform target, bool isLocal, Sprite sprite)
    {
        _target           = target;
        gameObject.layer  = LayerMask.NameToLayer("MinimapBlip");

        var sr   = GetComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.color  = isLocal ? LocalColor : RemoteColor;
    }

    /// <summary>
    /// LateUpdate runs after the target moved this frame. If the target is gone, the blip stays put
    /// until the manager removes it.
    /// </summary>
    private void LateUpdate()
    {
        if (_target != null)
            transform.position = _target.position;
    }
}
