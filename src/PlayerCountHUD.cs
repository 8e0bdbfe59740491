/*
 * Keeps a text label showing NetworkShipController.ActiveCount, rewritten on each OnCountChanged
 * while this component is enabled.
 */
using UnityEngine;
using TMPro;

public class PlayerCountHUD : MonoBehaviour
{
    [SerializeField] private TMP_Text label;

    private void OnEnable()
    {
        NetworkShipController.OnCountChanged += Refresh;
        // Shows the current count at once instead of waiting for the next change.
        Refresh();
    }

    private void OnDisable() => NetworkShipController.OnCountChanged -= Refresh;

    private void Refresh() => label.text = NetworkShipController.ActiveCount.ToString();
}
