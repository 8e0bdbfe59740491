/*
 * Decides on the server when a ship dies, then drives death and respawn on every client through
 * RPCs. A wall collision kills the ship when the impact speed reaches a set fraction of its max
 * speed, and Kill can also be called directly. The server broadcasts OnDeathClientRpc and waits
 * respawnDelay. It then moves the ship to the Respawn-tagged object nearest to where it died and
 * broadcasts OnRespawnClientRpc. The _isDead flag blocks further kills from the moment of death
 * until the respawn has been sent.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(ShipController))]
public class NetworkShipHealth : NetworkBehaviour
{
    [Tooltip("Wall impact speed required to die, as a fraction of the ship's max speed. 0.25 = die when hitting a wall at 25% or more of max speed.")]
    [SerializeField][Range(0f, 1f)] private float deathSpeedFraction = 0.25f;
    [SerializeField] private float respawnDelay = 3f;
    [SerializeField] private float fadeInDuration = 1f;
    [SerializeField] private GameObject deathParticlePrefab;
    public float DeathSpeedFraction => deathSpeedFraction;

    private SpriteRenderer _renderer;
    private Collider2D _collider;
    private Rigidbody2D _rb;
    private bool _isDead;
    /// <summary>
    /// Read once in Awake from ShipController, so later changes to MaxSpeed do not move the death
    /// threshold.
    /// </summary>
    private float _maxSpeed;
    private Vector2 _deathPosition;

    private void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _collider = GetComponent<Collider2D>();
        _rb = GetComponent<Rigidbody2D>();
        _maxSpeed = GetComponent<ShipController>().MaxSpeed;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!IsServer || _isDead) return;
        if (!collision.gameObject.CompareTag("Wall")) return;
        // Example: with max speed 10 and fraction 0.25, an impact at relative speed 2.5 or more
        // kills the ship, while 2.4 does not.
        if (collision.relativeVelocity.magnitude >= deathSpeedFraction * _maxSpeed)
            Kill();
    }

    public void Kill()
    {
        if (!IsServer || _isDead) return;
        _isDead = true;
        // Saved so the respawn search can pick the spawn point nearest the death site.
        _deathPosition = transform.position;

        if (deathParticlePrefab != null)
        {
            GameObject particle = Instantiate(deathParticlePrefab, transform.position, Quaternion.identity);
            // Network-spawned only if the prefab carries a NetworkObject; otherwise the effect
            // exists on the server alone.
            particle.GetComponent<NetworkObject>()?.Spawn();
        }

        OnDeathClientRpc(transform.position);
        StartCoroutine(RespawnCoroutine());
    }

    [ClientRpc]
    private void OnDeathClientRpc(Vector2 position)
    {
        // Skips all work if networking has already stopped by the time the RPC runs.
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        _renderer.enabled = false;
        _collider.enabled = false;

        if (_rb != null)
        {
            _rb.linearVelocity = Vector2.zero;
            _rb.angularVelocity = 0f;
            // Turning off simulation keeps the hidden body from moving or colliding.
            _rb.simulated = false;
        }

        if (IsOwner)
        {
            GetComponent<PlayerInputRouter>().SetControlEnabled(false);
            Camera.main?.GetComponent<CameraController>()?.FreezeAt(position);
        }
    }

    private IEnumerator RespawnCoroutine()
    {
        yield return new WaitForSeconds(respawnDelay);

        GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
        // Starts from the first spawn point and switches only to one that is strictly closer, so
        // on a tie the earlier one found wins.
        GameObject spawnPoint = spawnPoints[0];
        float nearestDist = Vector2.Distance(_deathPosition, spawnPoint.transform.position);
        foreach (GameObject sp in spawnPoints)
        {
            float dist = Vector2.Distance(_deathPosition, sp.transform.position);
            if (dist < nearestDist) { nearestDist = dist; spawnPoint = sp; }
        }

        Vector2 spawnPos = spawnPoint.transform.position;
        float eulerZ = spawnPoint.transform.eulerAngles.z;

        transform.position = spawnPos;
        transform.rotation = Quaternion.Euler(0f, 0f, eulerZ);

        if (_rb != null)
        {
            _rb.linearVelocity = Vector2.zero;
            _rb.angularVelocity = 0f;
        }

        OnRespawnClientRpc(spawnPos, eulerZ);
        // Cleared only after the respawn RPC has been sent, so collisions during the wait cannot
        // cause a second death.
        _isDead = false;
    }

    [ClientRpc]
    private void OnRespawnClientRpc(Vector2 position, float rotation)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        transform.position = position;
        transform.rotation = Quaternion.Euler(0f, 0f, rotation);

        if (_rb != null)
        {
            _rb.simulated = true;
            _rb.linearVelocity = Vector2.zero;
            _rb.angularVelocity = 0f;
        }

        _renderer.enabled = true;
        _renderer.color = new Color(_renderer.color.r, _renderer.color.g, _renderer.color.b, 0f);
        // The collider stays off until the ship is shown again: after the fade on the owner, at
        // once on other clients.
        _collider.enabled = false;

        if (IsOwner)
        {
            GetComponent<PlayerInputRouter>().SetControlEnabled(true);
            Camera.main?.GetComponent<CameraController>()?.SetTarget(transform);
            StartCoroutine(FadeIn());
        }
        else
        {
            _renderer.color = new Color(_renderer.color.r, _renderer.color.g, _renderer.color.b, 1f);
            _collider.enabled = true;
        }
    }

    /// <summary>
    /// Raises alpha from 0 to 1 over fadeInDuration seconds (for example 0.5 halfway through), then
    /// forces full alpha and re-enables the collider.
    /// </summary>
    private IEnumerator FadeIn()
    {
        float elapsed = 0f;
        Color c = _renderer.color;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            c.a = Mathf.Clamp01(elapsed / fadeInDuration);
            _renderer.color = c;
            yield return null;
        }
        c.a = 1f;
        _renderer.color = c;
        _collider.enabled = true;
    }
}
