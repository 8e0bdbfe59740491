/*
 * Shows the active weapon's name, using the index passed by
 * NetworkWeaponManager.OnActiveWeaponChanged: 0 and 1 map to the two names.
 */
using UnityEngine;
using TMPro;

public class WeaponHUD : MonoBehaviour
{
    private static readonly string[] WeaponNames = { "BLASTER", "BOMB" };

    [SerializeField] private TMP_Text label;

    private void OnEnable()
    {
        NetworkWeaponManager.OnActiveWeaponChanged += Refresh;
    }

    private void OnDisable()
    {
        NetworkWeaponManager.OnActiveWeaponChanged -= Refresh;
    }

    private void Refresh(int index)
    {
        // A missing label or an index outside the name table leaves the text unchanged.
        if (label == null || index < 0 || index >= WeaponNames.Length) return;
        label.text = WeaponNames[index];
    }
}
