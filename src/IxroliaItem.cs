using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;

namespace VelbeVio
{
    /// <summary>
    /// VelbeVio's behaviour: using it consumes Ixrolia. Its Item has syncUseFunction on, so the
    /// game runs ItemActivate on every client of the lobby, and every client makes the same roll.
    /// </summary>
    public class IxroliaItem : PhysicsProp
    {
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // Only a press counts, and only while someone holds the figurine.
            PlayerControllerB holder = playerHeldBy;
            if (!buttonDown || holder == null) return;
            Vector3 spot = holder.transform.position;
            bool pizza = Roll(StartOfRound.Instance.randomMapSeed, NetworkObjectId, out int masked);
            bool mine = holder == GameNetworkManager.Instance.localPlayerController;
            if (mine) holder.DespawnHeldObject();

            // The figurine is gone by now, so the runner carries what comes after.
            IxroliaRunner runner = IxroliaRunner.Instance;
            if (pizza)
            {
                Plugin.Log.LogInfo("Ixrolia gives a golden pizza.");
                if (IsServer) runner.StartCoroutine(PizzaSpawner.Spawn(spot, holder.isInsideFactory, holder));
                if (mine) runner.StartCoroutine(PizzaSpawner.Catch(holder, spot));
                return;
            }
            Plugin.Log.LogInfo("Ixrolia takes the consumer and brings " + masked + " Masked.");
            if (mine) holder.KillPlayer(Vector3.zero);
            // Started first, so that it knows which Masked were there before.
            runner.StartCoroutine(DressNewMasked(spot, masked));
            if (IsServer) SpawnMasked(spot, masked);
        }

        /// <summary>
        /// The roll, alike on every client: it depends only on the round's map seed and the
        /// figurine's network id. True gives the pizza (PizzaChance percent); masked is how many
        /// Masked come otherwise, from MinMasked to MaxMasked.
        /// </summary>
        public static bool Roll(int mapSeed, ulong networkId, out int masked)
        {
            var rng = new System.Random(unchecked(mapSeed * 397 + (int)networkId));
            bool pizza = rng.Next(100) < Plugin.PizzaChance.Value;
            int min = Math.Max(0, Plugin.MinMasked.Value);
            masked = rng.Next(min, Math.Max(min, Plugin.MaxMasked.Value) + 1);
            return pizza;
        }

        // The server spawns them as the game spawns enemies, each within SpawnRadius of the spot.
        static void SpawnMasked(Vector3 spot, int count)
        {
            EnemyType type = Resources.FindObjectsOfTypeAll<EnemyType>()
                .FirstOrDefault(e => e.enemyPrefab != null && e.enemyPrefab.GetComponent<MaskedPlayerEnemy>() != null);
            if (type == null || RoundManager.Instance == null) { Plugin.Log.LogError("Can't spawn the Masked."); return; }
            for (int i = 0; i < count; i++)
            {
                Quaternion towards = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                Vector3 at = spot + towards * Vector3.forward * UnityEngine.Random.Range(0f, Plugin.SpawnRadius.Value);
                RoundManager.Instance.SpawnEnemyGameObject(at, UnityEngine.Random.Range(0f, 360f), -1, type);
            }
        }

        // Every client dresses the Masked that appear around the spot after the roll, so each
        // wears Ixrolia on every client. Gives up after 6 s, like PizzaSpawner.Catch.
        static IEnumerator DressNewMasked(Vector3 spot, int count)
        {
            var seen = new HashSet<MaskedPlayerEnemy>(UnityEngine.Object.FindObjectsOfType<MaskedPlayerEnemy>());
            float endTime = Time.realtimeSinceStartup + 6f;
            while (count > 0 && Time.realtimeSinceStartup < endTime)
            {
                yield return new WaitForSeconds(.1f);
                foreach (var m in UnityEngine.Object.FindObjectsOfType<MaskedPlayerEnemy>())
                {
                    // A metre past the radius, for one that has taken a step on a client.
                    if (!seen.Add(m) || Vector3.Distance(m.transform.position, spot) > Plugin.SpawnRadius.Value + 1f) continue;
                    MaskedPatch.Dress(m, true);
                    count--;
                }
            }
        }
    }
}
