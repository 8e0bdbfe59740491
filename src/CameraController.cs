using UnityEngine;

// Attach to the main camera. Follows the target set by SetTarget every LateUpdate, after the
// target moved, keeping the camera's own z. FreezeAt stops following and holds the camera still.
public class CameraController : MonoBehaviour
{
    private Transform _target;

    public void SetTarget(Transform target) => _target = target;

    public void FreezeAt(Vector2 point)
    {
        _target = null;
        transform.position = new Vector3(point.x, point.y, transform.position.z);
    }

    private void LateUpdate()
    {
        if (_target != null)
            transform.position = new Vector3(_target.position.x, _target.position.y, transform.position.z);
    }
}
