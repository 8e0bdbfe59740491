using UnityEngine;

/// <summary>
/// A weapon slot that WeaponManager fires. TryFire returns false when no shot left, so a refused
/// shot costs no cooldown.
/// </summary>
public interface IWeapon
{
    bool TryFire(Vector2 shipVelocity);
}
