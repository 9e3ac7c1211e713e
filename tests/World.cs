using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using VelbeVio;
using Xunit;

namespace VelbeVio.Tests
{
    /// <summary>
    /// The one loaded plug-in and world that every test shares, joined as the game joins them:
    /// the loader adds Plugin (Awake), the game starts its network (GameNetworkManager's Start)
    /// and opens a round (StartOfRound's Awake), and the Harmony patches do the rest.
    /// </summary>
    public sealed class World
    {
        public static readonly StringWriter Log = new StringWriter();

        public World()
        {
            // The config's defaults, as on a first start.
            if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
            Console.SetOut(Log);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            Engine.Run(0.1f);
            new GameObject("StartOfRound").AddComponent<StartOfRound>();
        }

        public static Item Vanilla(string name) { return Resources.FindObjectsOfTypeAll<Item>().First(i => i.itemName == name); }

        /// <summary>A Masked spawned as the game spawns enemies; his Start runs on the next frame.</summary>
        public static MaskedPlayerEnemy SpawnMasked(Vector3 at)
        {
            EnemyType type = Resources.FindObjectsOfTypeAll<EnemyType>().Single(e => e.enemyName == "Masked");
            RoundManager.Instance.SpawnEnemyGameObject(at, 0f, -1, type).TryGet(out var no);
            return no.GetComponent<MaskedPlayerEnemy>();
        }
    }

    [CollectionDefinition("world", DisableParallelization = true)]
    public class WorldCollection : ICollectionFixture<World> { }
}
