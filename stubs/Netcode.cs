// Stand-in for Netcode for GameObjects (Unity.Netcode) and its Unity Transport: every peer's
// objects live in this one process and scene, an RPC runs where it is called (as on a host), and
// no socket is opened.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        // The prefab spawned for each client that connects (NetworkConfig.PlayerPrefab in Netcode).
        public GameObject PlayerPrefab;
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        private ulong _nextClientId = 1;

        private void Awake() => Singleton = this;

        public bool StartHost()
        {
            // StartHost always returns true here, even when already listening. In that case it
            // spawns another player, whereas Netcode refuses a second start and returns false.
            IsServer = true;
            return Connect(0);
        }

        // This peer becomes a client with a new client id; its player spawns as the server would do.
        public bool StartClient() => Connect(_nextClientId++);

        // Stand-in call: a remote client connects to this host and its player spawns.
        public NetworkObject ConnectRemoteClient() => IsServer ? SpawnPlayer(_nextClientId++) : null;

        public void Shutdown()
        {
            foreach (var spawned in new List<NetworkObject>(SpawnManager.SpawnedObjects.Values)) spawned.Despawn();
            IsListening = IsServer = IsClient = false;
        }

        private bool Connect(ulong clientId)
        {
            IsClient = IsListening = true;
            LocalClientId = clientId;
            SpawnPlayer(clientId);
            return true;
        }

        private NetworkObject SpawnPlayer(ulong clientId)
        {
            var player = Instantiate(PlayerPrefab).GetComponent<NetworkObject>();
            player.SpawnAsPlayerObject(clientId);
            return player;
        }
    }

    public class NetworkSpawnManager
    {
        internal ulong nextObjectId = 1;
        public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new Dictionary<ulong, NetworkObject>();
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }

        public void Spawn() => SpawnAsPlayerObject(0);

        /// <summary>
        /// Any peer may spawn here, whereas Netcode allows spawning only on the server.
        /// </summary>
        public void SpawnAsPlayerObject(ulong clientId)
        {
            var spawns = NetworkManager.Singleton.SpawnManager;
            NetworkObjectId = spawns.nextObjectId++;
            OwnerClientId = clientId;
            IsSpawned = true;
            spawns.SpawnedObjects[NetworkObjectId] = this;
            foreach (var b in GetComponents<NetworkBehaviour>()) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            NetworkManager.Singleton.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            foreach (var b in GetComponents<NetworkBehaviour>()) b.OnNetworkDespawn();
            if (destroy) Destroy(gameObject);
        }

        private void OnDestroy() => Despawn(false);
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsOwner => NetworkManager != null && NetworkObject.OwnerClientId == NetworkManager.LocalClientId;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsSpawned => NetworkObject.IsSpawned;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    public enum NetworkVariableWritePermission { Everyone, Server, Owner }

    public class NetworkVariable<T>
    {
        private T _value;
        public Action<T, T> OnValueChanged;
        public NetworkVariableWritePermission WritePerm { get; }

        public NetworkVariable(T value = default, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            _value = value;
            WritePerm = writePerm;
        }

        public T Value
        {
            get => _value;
            set
            {
                // WritePerm is never checked, so any peer may set the value. Netcode refuses
                // writes from peers that the permission does not allow.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                T previous = _value;
                _value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    public struct ClientRpcParams { public ClientRpcSendParams Send; }
    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }
}

namespace Unity.Netcode.Transports.UTP
{
    // Records what it is given; no socket is opened.
    public class UnityTransport : MonoBehaviour
    {
        public (string Address, ushort Port) ConnectionData { get; private set; }
        public Unity.Services.Relay.RelayServerData RelayServerData { get; private set; }

        public void SetConnectionData(string ipv4Address, ushort port) => ConnectionData = (ipv4Address, port);
        public void SetRelayServerData(Unity.Services.Relay.RelayServerData data) => RelayServerData = data;
    }
}
