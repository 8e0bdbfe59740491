using System.Collections.Generic;
using UnityEngine;

// Owns the blip lifecycle.
//
// Subscribes to NetworkShipController.OnCountChanged to create and destroy
// MinimapBlip instances as player connections come and go. Detects the local
// owner via IsOwner and applies a distinct color to local vs
// remote blips.
//
// Toggles minimapObjects active state: visible when at least one player is
// connected, hidden when the count reaches zero.
public class MinimapBlipManager : MonoBehaviour
{
    [SerializeField] private GameObject blipPrefab;
    [SerializeField] private GameObject[] minimapObjects;

    /// <summary>
    /// Destroyed ships stay as keys until Reconcile prunes them.
    /// </summary>
    private readonly Dictionary<NetworkShipController, MinimapBlip> _blips = new Dictionary<NetworkShipController, MinimapBlip>();
    private Sprite _blipSprite;

    private void Awake()
    {
        _blipSprite = CreateSquareSprite();
    }

    private void OnEnable()
    {
        NetworkShipController.OnCountChanged += Reconcile;
        // Runs at once so ships that spawned before enabling also get blips.
        Reconcile();
    }

    private void OnDisable()
    {
        NetworkShipController.OnCountChanged -= Reconcile;
        // All blips are torn down here, and re-enabling rebuilds them through Reconcile.
        foreach (var blip in _blips.Values)
            if (blip != null) Destroy(blip.gameObject);
        _blips.Clear();
    }

    private void OnDestroy()
    {
        if (_blipSprite != null)
        {
            // Runtime-created texture and sprite are not freed with the scene, so both are
            // destroyed explicitly.
            Destroy(_blipSprite.texture);
            Destroy(_blipSprite);
        }
    }

    private void Reconcile()
    {
        // Remove blips for ships that are no longer registered. A despawning ship is still found
        // until it is destroyed at the end of the frame, so only spawned ships count.
        var activeShips = System.Array.FindAll(FindObjectsByType<NetworkShipController>(FindObjectsSortMode.None), ship => ship.IsSpawned);
        // Stale keys are gathered first because removing from _blips while enumerating Keys
        // throws.
        List<NetworkShipController> stale = new List<NetworkShipController>();
        foreach (var ship in _blips.Keys)
            if (System.Array.IndexOf(activeShips, ship) < 0)
                stale.Add(ship);
        foreach (var ship in stale)
        {
            if (_blips[ship] != null) Destroy(_blips[ship].gameObject);
            _blips.Remove(ship);
        }

        // Visibility is set before the prefab check, so it still applies when blips can't be made.
        bool hasPlayers = activeShips.Length > 0;
        foreach (var go in minimapObjects)
            if (go != null) go.SetActive(hasPlayers);

        if (blipPrefab == null)
        {
            Debug.LogError("[MinimapBlipManager] blipPrefab is not assigned.", this);
            return;
        }

        // Create blips for any new ships.
        foreach (var ship in activeShips)
        {
            if (_blips.ContainsKey(ship)) continue;

            var go = Instantiate(blipPrefab);
            var blip = go.GetComponent<MinimapBlip>();
            if (blip == null)
            {
                Debug.LogError("[MinimapBlipManager] blipPrefab is missing a MinimapBlip component.", go);
                Destroy(go);
                continue;
            }

            // isLocal is taken once, so the colour is not refreshed if ownership later changes.
            blip.Initialize(ship.transform, ship.IsOwner, _blipSprite);
            _blips[ship] = blip;
        }
    }

    private static Sprite CreateSquareSprite()
    {
        var tex = new Texture2D(4, 4) { filterMode = FilterMode.Point };
        var pixels = new Color[16];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        tex.SetPixels(pixels);
        tex.Apply();
        // 4 pixels at 4 pixels per unit gives a 1x1 world-unit white square, centred and tinted
        // per blip.
        return Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 4f);
    }
}
