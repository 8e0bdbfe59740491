using UnityEngine;

// Attach to a GameObject in any scene that contains a MinimapBounds.
// Drives the minimap camera every LateUpdate:
//   orthographicSize = max(vertical half-height, horizontal half-width / aspect), capped at maxOrthoSize
//   position         = origin when uncapped; local ShipController world-space position when capped
public class MinimapController : MonoBehaviour
{
    [SerializeField] private MinimapBounds bounds;
    [SerializeField] private float maxOrthoSize = 30f;
    [SerializeField] private Camera minimapCamera;

    private void LateUpdate()
    {
        // Example: bounds 100x56.25 at aspect 16/9 need 28.125, which is under 30, so the camera
        // is centred. At aspect 1 it needs 50, so it caps at 30 and follows the ship.
        if (bounds == null || minimapCamera == null) return;

        var (orthoSize, isCapped) = ComputeFraming(bounds.Size, minimapCamera.aspect, maxOrthoSize);
        minimapCamera.orthographicSize = orthoSize;

        if (isCapped)
        {
            var ship = ShipController.LocalInstance;
            // When capped with no local ship, the camera keeps its last position.
            if (ship != null)
                minimapCamera.transform.position = new Vector3(
                    ship.transform.position.x,
                    ship.transform.position.y,
                    minimapCamera.transform.position.z);
        }
        else
        {
            minimapCamera.transform.position = new Vector3(
                bounds.transform.position.x,
                bounds.transform.position.y,
                minimapCamera.transform.position.z);
        }
    }

    public static (float orthoSize, bool isCapped) ComputeFraming(
        Vector2 boundsSize, float cameraAspect, float maxOrthoSize)
    {
        float verticalHalf   = boundsSize.y / 2f;
        // A zero or negative aspect falls back to the vertical half to avoid dividing by it.
        float horizontalHalf = cameraAspect > 0f ? boundsSize.x / 2f / cameraAspect : verticalHalf;
        float requested      = Mathf.Max(verticalHalf, horizontalHalf);
        bool  isCapped       = requested > maxOrthoSize;
        return (isCapped ? maxOrthoSize : requested, isCapped);
    }
}
