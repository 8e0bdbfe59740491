using UnityEngine;

/// <summary>
/// One weapon slot on the ship; its settings make it the blaster or the bomb. A shot leaves from the
/// ship along its nose at launchSpeed plus the ship's velocity (a bomb's launchSpeed of 0 just
/// drops it) and is removed after its lifetime.
/// </summary>
public class Weapon : MonoBehaviour, IWeapon
{
    [SerializeField] private GameObject shotPrefab;
    [SerializeField] private float launchSpeed = 15f;
    [SerializeField] private float lifetime = 2f;

    public bool TryFire(Vector2 shipVelocity)
    {
        if (shotPrefab == null) return false;

        GameObject shot = Instantiate(shotPrefab, transform.position, transform.rotation);
        shot.GetComponent<Rigidbody2D>().linearVelocity = (Vector2)transform.up * launchSpeed + shipVelocity;
        Destroy(shot, lifetime);
        return true;
    }
}
