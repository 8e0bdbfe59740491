/*
 * Keeps a list of IWeapon slots and fires the active one with the ship's velocity, under one
 * shared cooldown. CycleWeapon steps through the slots and raises OnWeaponChanged. Weapons come
 * from the Inspector list and from later AddWeapon calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class WeaponManager : MonoBehaviour
{
    /// <summary>
    /// Inspector entries that do not implement IWeapon are skipped in Awake without notice.
    /// </summary>
    [SerializeField] private List<MonoBehaviour> weapons;
    private readonly List<IWeapon> _weapons = new List<IWeapon>();
    [SerializeField] private float shotDelay = 0.25f;

    private Rigidbody2D _rb;
    private float       _cooldownTimer;
    private int         _activeSlot;

    public event Action<int> OnWeaponChanged;
    public int ActiveWeaponIndex => _activeSlot;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Seed from the Inspector list (optional).
        if (weapons != null)
            foreach (var behaviour in weapons)
                if (behaviour is IWeapon w)
                    _weapons.Add(w);
    }

    private void Update()
    {
        // The timer may go slightly negative; any value at or below zero means ready to fire.
        if (_cooldownTimer > 0f)
            _cooldownTimer -= Time.deltaTime;
    }

    // ── Public API ────────────────────────────────────────────────────────────

    public void HandleAttack()       => TryFireActiveWeapon(_rb.linearVelocity);
    public void HandleCycleWeapon()  => CycleWeapon();

    // ── Core weapon logic ─────────────────────────────────────────────────────

    public void TryFireActiveWeapon(Vector2 shipVelocity)
    {
        if (_cooldownTimer > 0f || _weapons.Count == 0) return;
        // The cooldown starts only when TryFire reports a shot, so a refused shot can be retried
        // next frame.
        if (_weapons[_activeSlot].TryFire(shipVelocity))
            _cooldownTimer = shotDelay;
    }

    public void CycleWeapon()
    {
        if (_weapons.Count == 0) return;
        // Wraps around: with 2 weapons the slot goes 0, 1, 0. With one weapon the event still
        // fires with slot 0.
        _activeSlot = (_activeSlot + 1) % _weapons.Count;
        OnWeaponChanged?.Invoke(_activeSlot);
    }

    public void AddWeapon(IWeapon weapon)
    {
        // Adding a weapon neither changes the active slot nor raises OnWeaponChanged.
        _weapons.Add(weapon);
    }
}
