/*
 * Runs the figurine's consume outcomes end to end in the shared test world. Each test gives the
 * player a figurine, uses it, and moves the engine clock on with Engine.Run. It then checks what
 * the player holds, whether he died and which masked enemies came. IxroliaItem.Roll picks the
 * outcome from PizzaChance and the masked count from MinMasked and MaxMasked. To force one branch,
 * the tests set those values (100 or 0) and in finally put back 50, 1, 7 and false, the defaults
 * that the Roll test asserts before it runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace VelbeVio.Tests
{
    /// <summary>
    /// Shares the "world" collection with MaskedTests, so xUnit runs these tests one at a time
    /// rather than in parallel over the same static world and plugin settings.
    /// </summary>
    [Collection("world")]
    public class ConsumeTests
    {
        [Fact]
        public void Consume_Pizza_UsesUpTheFigurine_AndPutsAGoldenPizzaBoxInHand()
        {
            // At 100 the pizza comes on every roll, so the result doesn't hang on the seed the use
            // gets.
            Plugin.PizzaChance.Value = 100;
            try
            {
                IxroliaItem figurine = World.GiveFigurine();
                figurine.UseItemOnClient(true);
                Engine.Run(2f);
                Assert.True(figurine == null);
                Assert.False(World.Player.isPlayerDead);
                GrabbableObject held = World.Player.currentlyHeldObjectServer;
                Assert.Equal("Golden Domino's Pizza", held.itemProperties.itemName);
                // The golden pizza box must end up in his hand, not on the floor, with a scrap
                // value in this range.
                Assert.InRange(held.scrapValue, 280, 340);
            }
            finally { Plugin.PizzaChance.Value = 50; }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Consume_Death_KillsTheConsumer_AndBringsMaskedWearingIxrolia(bool allMaskedAreIxrolia)
        {
            Plugin.PizzaChance.Value = 0;
            Plugin.MinMasked.Value = 2;
            Plugin.MaxMasked.Value = 3;
            Plugin.AllMaskedAreIxrolia.Value = allMaskedAreIxrolia;
            try
            {
                IxroliaItem figurine = World.GiveFigurine();
                Vector3 spot = World.Player.transform.position;
                // Taken before the use, so masked already in the world are left out of the count
                // below.
                var before = Object.FindObjectsOfType<MaskedPlayerEnemy>();
                figurine.UseItemOnClient(true);
                Engine.Run(1f);
                Assert.True(figurine == null);
                Assert.True(World.Player.isPlayerDead);
                var come = Object.FindObjectsOfType<MaskedPlayerEnemy>().Except(before).ToArray();
                Assert.InRange(come.Length, 2, 3);
                Assert.All(come, m => Assert.InRange(Vector3.Distance(m.transform.position, spot), 0f, 2.5f));
                // Both settings of AllMaskedAreIxrolia must give exactly one skin marked
                // FromIxrolia, so with the setting on these masked must not be dressed a second
                // time.
                Assert.All(come, m => Assert.True(Assert.Single(m.gameObject.GetComponents<IxroliaSkin>()).FromIxrolia));
                // Removed so they don't stay in the shared world for the tests that come after.
                foreach (MaskedPlayerEnemy m in come) Object.DestroyImmediate(m.gameObject);
            }
            finally
            {
                Plugin.PizzaChance.Value = 50;
                Plugin.MinMasked.Value = 1;
                Plugin.MaxMasked.Value = 7;
                Plugin.AllMaskedAreIxrolia.Value = false;
            }
        }

        [Fact]
        public void Roll_IsTheSameForTheSameSeedAndId_WithTheCountInRange()
        {
            // Fails if an earlier test left a changed setting behind, which would also make the 1
            // to 7 range below meaningless.
            Assert.Equal((50, 1, 7), (Plugin.PizzaChance.Value, Plugin.MinMasked.Value, Plugin.MaxMasked.Value));
            for (int seed = 1; seed < 200; seed++)
            {
                bool pizza = IxroliaItem.Roll(seed, 42, out int count);
                Assert.Equal(pizza, IxroliaItem.Roll(seed, 42, out int again));
                Assert.Equal(count, again);
                Assert.InRange(count, 1, 7);
            }
            // The Select yields one bool per seed from 1 to 200, so a distinct count of 2 means
            // both outcomes occur; with id 42, Roll must not give the same answer for every seed.
            Assert.Equal(2, Enumerable.Range(1, 200).Select(s => IxroliaItem.Roll(s, 42, out _)).Distinct().Count());
        }

        [Fact]
        public void ReleaseOrAnItemNobodyHolds_DoesNothing()
        {
            Plugin.PizzaChance.Value = 0;
            try
            {
                IxroliaItem held = World.GiveFigurine();
                // false is the release of the use; neither it nor activating a figurine lying on
                // the floor may kill, swap the held item or destroy the loose one.
                held.UseItemOnClient(false);
                var loose = (IxroliaItem)World.SpawnScrap(IxroliaRegistry.Prefab, new Vector3(5f, 0f, 0f));
                loose.ItemActivate(true, true);
                Engine.Run(0.5f);
                Assert.False(World.Player.isPlayerDead);
                Assert.Same(held, World.Player.currentlyHeldObjectServer);
                Assert.True(loose != null);
                Object.DestroyImmediate(loose.gameObject);
            }
            finally { Plugin.PizzaChance.Value = 50; }
        }

        [Fact]
        public void Pizza_StaysOnTheFloor_WhenTheConsumerHasNoFreeSlot()
        {
            World.GiveFigurine();
            var player = World.Player;
            // Every slot from 1 on gets a toy cube and slot 0 keeps what GiveFigurine put there,
            // so the player has no free slot.
            for (int i = 1; i < player.ItemSlots.Length; i++)
                player.ItemSlots[i] = World.SpawnScrap(World.Vanilla("Toy cube").spawnPrefab, new Vector3(9f, 0f, i));
            Vector3 spot = player.transform.position;
            // Starts the spawner's two coroutines directly, skipping the roll, so the pizza branch
            // runs without setting PizzaChance.
            IxroliaRunner.Instance.StartCoroutine(PizzaSpawner.Spawn(spot, false, player));
            IxroliaRunner.Instance.StartCoroutine(PizzaSpawner.Catch(player, spot));
            Engine.Run(2f);
            Assert.Contains("Couldn't put the pizza in your hands; it's on the floor in front of you.", World.Log.ToString());
            GrabbableObject pizza = PizzaSpawner.LastSpawned;
            Assert.False(pizza.isHeld);
            Assert.DoesNotContain(pizza, player.ItemSlots);
        }
    }
}
