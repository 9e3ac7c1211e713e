using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using VelbeVio;
using Xunit;
using Object = UnityEngine.Object;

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

        public static PlayerControllerB Player { get { return GameNetworkManager.Instance.localPlayerController; } }

        public static Item Vanilla(string name) { return Resources.FindObjectsOfTypeAll<Item>().First(i => i.itemName == name); }

        /// <summary>A copy of the item's prefab, spawned as the game spawns scrap.</summary>
        public static GrabbableObject SpawnScrap(GameObject prefab, Vector3 at)
        {
            var g = Object.Instantiate(prefab, at, Quaternion.identity, RoundManager.Instance.spawnedScrapContainer).GetComponent<GrabbableObject>();
            g.NetworkObject.Spawn();
            return g;
        }

        /// <summary>A living local player with empty hands, and a VelbeVio put into them.</summary>
        public static IxroliaItem GiveFigurine()
        {
            PlayerControllerB p = Player;
            p.isPlayerDead = false;
            p.currentlyHeldObjectServer = null;
            Array.Clear(p.ItemSlots, 0, p.ItemSlots.Length);
            var figurine = (IxroliaItem)SpawnScrap(IxroliaRegistry.Prefab, p.transform.position);
            Assert.True(PizzaSpawner.ForceGrab(p, figurine));
            Engine.Run(0.5f);
            Assert.Same(figurine, p.currentlyHeldObjectServer);
            return figurine;
        }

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
