// Stand-in for Unity Netcode for GameObjects (Unity.Netcode.Runtime), written from what the
// plug-in and the game stand-in call. One process plays host: server and local client at once,
// so an RPC is a plain call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        readonly Dictionary<uint, GameObject> prefabs = new Dictionary<uint, GameObject>();
        internal readonly Dictionary<ulong, NetworkObject> spawned = new Dictionary<ulong, NetworkObject>();
        internal ulong lastId;

        /// <summary>The prefabs that clients can spawn, by their NetworkObject's hash.</summary>
        public IReadOnlyDictionary<uint, GameObject> Prefabs { get { return prefabs; } }

        // The host is always the server.
        public bool IsServer { get { return true; } }

        void Awake() { Singleton = this; }

        public void AddNetworkPrefab(GameObject prefab)
        {
            var no = prefab.GetComponent<NetworkObject>();
            if (no == null) throw new ArgumentException("The prefab " + prefab.name + " has no NetworkObject.");
            if (prefabs.ContainsKey(no.GlobalObjectIdHash))
                throw new InvalidOperationException("A prefab is already registered under the hash " + no.GlobalObjectIdHash + ".");
            prefabs.Add(no.GlobalObjectIdHash, prefab);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        // Set when the prefab is authored; the plug-in writes it by reflection.
        internal uint GlobalObjectIdHash;
        [field: NonSerialized] public ulong NetworkObjectId { get; private set; }
        [field: NonSerialized] public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null) throw new InvalidOperationException("NetworkManager is not running.");
            if (IsSpawned) throw new InvalidOperationException("Object is already spawned.");
            NetworkObjectId = ++nm.lastId;
            IsSpawned = true;
            nm.spawned[NetworkObjectId] = this;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The NetworkObject on this object or the nearest parent.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var no = t.GetComponent<NetworkObject>();
                    if (no != null) return no;
                }
                return null;
            }
        }

        public bool IsSpawned { get { return NetworkObject != null && NetworkObject.IsSpawned; } }
        public ulong NetworkObjectId { get { return NetworkObject.NetworkObjectId; } }
        public bool IsServer { get { return NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer; } }
    }

    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId { get; }

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null) throw new ArgumentNullException(nameof(networkObject));
            if (!networkObject.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            NetworkObjectId = networkObject.NetworkObjectId;
        }

        /// <summary>The spawned object this refers to; false once it is gone.</summary>
        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkObject = null;
            NetworkManager nm = networkManager ?? NetworkManager.Singleton;
            return nm != null && nm.spawned.TryGetValue(NetworkObjectId, out networkObject) && networkObject != null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) { return new NetworkObjectReference(networkObject); }
    }
}
