/*
 * Keeps weapon handling active only on the owning client and publishes the owner's weapon changes.
 * When the owner's WeaponManager reports a new index, that index is written to an owner-writable
 * network variable and announced through a static event. The event also fires once at spawn with
 * the starting index.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(WeaponManager))]
public class NetworkWeaponManager : NetworkBehaviour
{
    private WeaponManager _weaponManager;
    private readonly NetworkVariable<int> _activeWeaponIndex = new(
        writePerm: NetworkVariableWritePermission.Owner);
    
    public static event System.Action<int> OnActiveWeaponChanged;

    private void Awake()
    {
        _weaponManager = GetComponent<WeaponManager>();
    }

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            _weaponManager.enabled = false;
        }
        else
        {
            _weaponManager.enabled = true; // explicitly enable on owner
            _weaponManager.OnWeaponChanged += HandleWeaponChanged;
            OnActiveWeaponChanged?.Invoke(_weaponManager.ActiveWeaponIndex);
        }
    }

    public override void OnNetworkDespawn()
    {
        if (IsOwner)
            _weaponManager.OnWeaponChanged -= HandleWeaponChanged;
    }

    private void HandleWeaponChanged(int index)
    {
        _activeWeaponIndex.Value = index;
        OnActiveWeaponChanged?.Invoke(index);
    }
}
