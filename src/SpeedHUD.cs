/*
 * Shows the local ship's speed as a percentage of its MaxSpeed. The text is green below the death
 * speed fraction from NetworkShipHealth. Above it, the colour blends from dangerStartColor toward
 * dangerEndColor, reaching the end colour at dangerPeakRatio. With no local ship the label is
 * blank.
 */
using UnityEngine;
using TMPro;

public class SpeedHUD : MonoBehaviour
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private float dangerPeakRatio = 0.8f;
    [SerializeField] private Color safeColor        = Color.green;
    [SerializeField] private Color dangerStartColor = Color.yellow;
    [SerializeField] private Color dangerEndColor   = Color.red;

    /// <summary>
    /// -1 forces a rewrite on the first frame and when a ship appears again.
    /// </summary>
    private int _lastPct = -1;

    private void Update()
    {
        if (label == null) return;

        var ship = ShipController.LocalInstance;
        if (ship == null)
        {
            label.text = "";
            _lastPct   = -1;
            return;
        }

        float speedRatio  = ship.Rb.linearVelocity.magnitude / ship.MaxSpeed;
        // Without a NetworkShipHealth the death ratio is 0, so every speed falls in the danger
        // range.
        float deathRatio  = ship.GetComponent<NetworkShipHealth>()?.DeathSpeedFraction ?? 0f;

        int pct = Mathf.RoundToInt(speedRatio * 100f);
        // The text is rebuilt only when the rounded percent changes; the colour is set every
        // frame.
        if (pct != _lastPct) { _lastPct = pct; label.text = FormatSpeed(speedRatio); }
        label.color = ComputeColor(speedRatio, deathRatio, dangerPeakRatio,
                                   safeColor, dangerStartColor, dangerEndColor);
    }

    public static string FormatSpeed(float speedRatio) =>
        Mathf.RoundToInt(speedRatio * 100f) + "%";

    public static Color ComputeColor(
        float speedRatio, float deathRatio, float peakRatio,
        Color safeColor, Color dangerStartColor, Color dangerEndColor)
    {
        if (speedRatio < deathRatio) return safeColor;
        // Example: death 0.5, peak 0.8, speed 0.65 gives t = 0.15/0.3 = 0.5, halfway between the
        // two danger colours. Speeds past the peak clamp to dangerEndColor.
        float t = Mathf.Clamp01((speedRatio - deathRatio) / (peakRatio - deathRatio));
        return Color.Lerp(dangerStartColor, dangerEndColor, t);
    }
}
