// Stand-in for the game's network start, round and enemies (Assembly-CSharp): the members the
// plug-in calls, behaving as it expects of them.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    void Awake()
    {
        Instance = this;
        GameContent.Load();
    }

    // The game starts its network here; this process is the host.
    void Start() { gameObject.AddComponent<NetworkManager>(); }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public AllItemsList allItemsList;
    public SelectableLevel[] levels;
    public int randomMapSeed;

    // Opens a round: the game's items and moons, a new map seed, the round's manager and the
    // local player.
    void Awake()
    {
        Instance = this;
        allItemsList = GameContent.AllItems;
        levels = GameContent.Levels;
        randomMapSeed = new System.Random().Next(1, 100000000);
        new GameObject("RoundManager").AddComponent<RoundManager>();
        GameNetworkManager.Instance.localPlayerController = new GameObject("Player").AddComponent<PlayerControllerB>();
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;
    public Transform spawnedScrapContainer;

    void Awake()
    {
        Instance = this;
        spawnedScrapContainer = new GameObject("SpawnedScrap").transform;
    }

    /// <summary>Sets each spawned item's scrap value, on every client.</summary>
    public void SyncScrapValuesClientRpc(NetworkObjectReference[] spawnedScrap, int[] allScrapValue)
    {
        for (int i = 0; i < spawnedScrap.Length; i++)
            if (spawnedScrap[i].TryGet(out NetworkObject no)) no.GetComponent<GrabbableObject>().SetScrapValue(allScrapValue[i]);
    }

    /// <summary>
    /// A copy of the enemy's prefab, placed and spawned; its Start runs on the next frame. The
    /// game picks by enemyNumber from the level's list when no type is given; this stand-in
    /// has no such lists and spawns by type only.
    /// </summary>
    public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        GameObject go = Instantiate(enemyType.enemyPrefab, spawnPosition, Quaternion.Euler(0f, yRot, 0f));
        NetworkObject no = go.GetComponent<NetworkObject>();
        no.Spawn(true);
        return no;
    }
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
}

public class MaskedPlayerEnemy : NetworkBehaviour
{
    public SkinnedMeshRenderer rendererLOD0, rendererLOD1, rendererLOD2;

    // The game starts the Masked's AI here; this stand-in has none.
    void Start() { }
}
