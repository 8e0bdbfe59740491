/*
 * Bounces two player ships off each other across the network. The owning client detects the hit,
 * using the velocity it saved in the previous FixedUpdate. It applies its half of an equal-mass
 * impulse to its own body and asks the server to deliver the other half. The server rejects
 * non-finite values, caps the size and forwards the delta only to the other ship's owner, which
 * adds it to its rigidbody.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(Rigidbody2D))]
public class ShipBounce : NetworkBehaviour
{
    [SerializeField, Range(0f, 1f)]
    private float bounceRestitution = 0.7f;

    [SerializeField]
    private float minImpactSpeed = 1f;

    private Rigidbody2D _rb;
    private Vector2 _lastVelocity;

    private void Awake() => _rb = GetComponent<Rigidbody2D>();

    private void FixedUpdate()
    {
        // Saved each physics step so the collision callback can use the velocity from before the
        // contact step changed it.
        _lastVelocity = _rb.linearVelocity;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!IsOwner)                             return;
        if (!collision.gameObject.CompareTag("Player")) return;

        Vector2 normal             = collision.GetContact(0).normal;
        float   impactAlongNormal  = Vector2.Dot(_lastVelocity, normal);

        // A non-negative component along the normal means the ship was not moving into the
        // contact, so there is nothing to bounce.
        if (impactAlongNormal >= 0f)     return;
        // Grazing contacts slower than minImpactSpeed along the normal are ignored.
        if (Mathf.Abs(impactAlongNormal) < minImpactSpeed) return;

        var (ourDeltaV, theirDeltaV) = CalculateImpulse(_lastVelocity, normal, bounceRestitution);
        _rb.linearVelocity = _lastVelocity + ourDeltaV;

        var otherNO = collision.gameObject.GetComponent<NetworkObject>();
        if (otherNO != null)
            ApplyBounceServerRpc(otherNO.NetworkObjectId, theirDeltaV);
    }

    /// <summary>
    /// Worked example: velocity (0,-4), normal (0,1), restitution 0.7 gives vAlongNormal -4 and
    /// impulse 1.7*4/2 = 3.4. That is (0,3.4) for us and (0,-3.4) for them.
    /// </summary>
    public static (Vector2 ourDeltaV, Vector2 theirDeltaV) CalculateImpulse(
        Vector2 relativeVelocity, Vector2 normal, float restitution)
    {
        float vAlongNormal = Vector2.Dot(relativeVelocity, normal);
        // Single-direction impulse: equal mass on both sides, so split evenly.
        float impulseMagnitude = -(1f + restitution) * vAlongNormal / 2f;
        Vector2 ourDeltaV = impulseMagnitude * normal;
        return (ourDeltaV, -ourDeltaV);
    }

    [ServerRpc(RequireOwnership = true)]
    private void ApplyBounceServerRpc(ulong targetNetworkObjectId, Vector2 deltaV)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (!NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(targetNetworkObjectId, out NetworkObject targetNO))
            return;

        var target = targetNO.GetComponent<ShipBounce>();
        if (target == null) return;

        // Non-finite deltas are dropped before clamping, since a length limit cannot bound NaN or
        // infinity.
        if (float.IsNaN(deltaV.x) || float.IsNaN(deltaV.y) ||
            float.IsInfinity(deltaV.x) || float.IsInfinity(deltaV.y))
            return;

        // A bounce can hand over at most half of (1 + restitution) times the sender's top speed.
        var senderShip = GetComponent<ShipController>();
        // With restitution 0.7 and MaxSpeed 20, the delta is capped at 0.85*20 = 17. If the sender
        // has no ShipController, no cap is applied.
        if (senderShip != null)
            deltaV = Vector2.ClampMagnitude(deltaV, (1f + bounceRestitution) / 2f * senderShip.MaxSpeed);

        // Only the target's owner client receives the call, so the delta is added once, on that
        // client.
        target.ApplyBounceClientRpc(deltaV, new ClientRpcParams
        {
            Send = new ClientRpcSendParams { TargetClientIds = new[] { targetNO.OwnerClientId } }
        });
    }

    [ClientRpc]
    public void ApplyBounceClientRpc(Vector2 deltaV, ClientRpcParams clientRpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        _rb.linearVelocity += deltaV;
    }
}
