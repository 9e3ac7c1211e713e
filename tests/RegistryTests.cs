/*
 * Tests two scrap items that are registered into a shared game world: VelbeVio, cloned from a
 * vanilla item, and the golden pizza, cloned from the gold bar. They check the built prefab and
 * its values, its network prefab entry, the spawn entries on each moon, how the source item is
 * picked, and how configured values are clamped. Every test that changes config values, levels or
 * registry statics puts them back in a finally block, because later tests read the same world.
 * Rebuild and RebuildPizza clear the registry state so that CreateAndRegister runs as it would on
 * a first call.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace VelbeVio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so they can safely change the shared
    /// world and restore it.
    /// </summary>
    [Collection("world")]
    public class RegistryTests
    {
        [Fact]
        public void VelbeVio_IsClonedFromTheToyCube_AndRegisteredUnderItsHash()
        {
            Assert.Contains("VelbeVio scrap registered (based on 'Toy cube').", World.Log.ToString());
            GameObject prefab = IxroliaRegistry.Prefab;
            Assert.False(prefab.activeInHierarchy);
            var item = prefab.GetComponent<GrabbableObject>();
            Assert.IsType<IxroliaItem>(item);
            Assert.Same(IxroliaRegistry.Item, item.itemProperties);
            Assert.Same(IxroliaAssets.Figurine, prefab.GetComponentInChildren<MeshFilter>(true).sharedMesh);
            Assert.Same(item.mainObjectRenderer, prefab.GetComponentInChildren<MeshRenderer>(true));
            // The cube's scale of 0.5 is undone, so the box is 0.20 x 0.30 x 0.18 in the world.
            BoxCollider box = Assert.Single(prefab.GetComponents<Collider>()) as BoxCollider;
            // The world height is 0.30, and with the 0.5 scale undone that gives a local size of
            // 0.30 / 0.5 = 0.6, compared to 4 decimal places.
            Assert.Equal(0.6f, box.size.y, 4);
            Assert.Equal("VelbeVio", prefab.GetComponentInChildren<ScanNodeProperties>(true).headerText);
            Assert.Equal("VelbeVio", IxroliaRegistry.Item.itemName);
            // These are the configured defaults that Values_AreClamped restores.
            Assert.Equal((150, 300), (IxroliaRegistry.Item.minValue, IxroliaRegistry.Item.maxValue));
            Assert.Same(prefab, NetworkManager.Singleton.Prefabs[IxroliaRegistry.NetworkHash]);
            Assert.Equal("Toy cube", World.Vanilla("Toy cube").itemName);
        }

        [Fact]
        public void GoldenPizza_IsClonedFromTheGoldBar_WithItsWeight()
        {
            Assert.Contains("Golden pizza registered (based on 'Gold bar', weight 1.51).", World.Log.ToString());
            Item pizza = PizzaRegistry.Item;
            Assert.Equal("Golden Domino's Pizza", pizza.itemName);
            // The weight is copied from the source item and is not set separately.
            Assert.Equal(World.Vanilla("Gold bar").weight, pizza.weight);
            Assert.Equal((280, 340), (pizza.minValue, pizza.maxValue));
            Assert.Same(PizzaAssets.Mesh, PizzaRegistry.Prefab.GetComponentInChildren<MeshFilter>(true).sharedMesh);
            Assert.Same(PizzaRegistry.Prefab, NetworkManager.Singleton.Prefabs[PizzaRegistry.NetworkHash]);
        }

        [Fact]
        public void Round_PutsVelbeVioOnEveryMoonWithScrap_AtTheRarity()
        {
            StartOfRound sor = StartOfRound.Instance;
            // Only two moons have scrap, and the moon with an empty scrap list gets no entry.
            Assert.Equal(2, IxroliaRegistry.MoonsWithIxrolia(sor));
            Assert.Empty(sor.levels.Single(l => l.spawnableScrap.Count == 0).spawnableScrap);
            Assert.All(sor.levels.Where(l => l.spawnableScrap.Count > 0),
                l => Assert.Equal(30, l.spawnableScrap.Single(e => e.spawnableItem == IxroliaRegistry.Item).rarity));
            // Assert.Single proves the item was added to the global list only once.
            Assert.Single(sor.allItemsList.itemsList, IxroliaRegistry.Item);
            Assert.Single(sor.allItemsList.itemsList, PizzaRegistry.Item);
        }

        [Fact]
        public void AddToGame_RerunUpdatesTheEntries_AndARarityOfZeroAddsNone()
        {
            StartOfRound sor = StartOfRound.Instance;
            var fresh = ScriptableObject.CreateInstance<SelectableLevel>();
            // The fresh level has scrap, so it qualifies for an entry, but it starts without
            // VelbeVio.
            fresh.spawnableScrap.Add(new SpawnableItemWithRarity(World.Vanilla("Toy cube"), 10));
            SelectableLevel[] levels = sor.levels;
            sor.levels = levels.Append(fresh).ToArray();
            try
            {
                Plugin.Rarity.Value = 0;
                IxroliaRegistry.AddToGame(sor);
                PizzaRegistry.AddToGame(sor);
                // A rarity of 0 adds no entry to the fresh level, but the existing entries are
                // still updated to 0, so the count stays 2.
                Assert.Single(fresh.spawnableScrap);
                Assert.Equal(2, IxroliaRegistry.MoonsWithIxrolia(sor));
                Assert.All(levels.SelectMany(l => l.spawnableScrap).Where(e => e.spawnableItem == IxroliaRegistry.Item), e => Assert.Equal(0, e.rarity));
                Plugin.Rarity.Value = 55;
                IxroliaRegistry.AddToGame(sor);
                // At 55 the fresh level gets its entry, so three moons now have it.
                Assert.Equal(3, IxroliaRegistry.MoonsWithIxrolia(sor));
                Assert.Equal(3, sor.levels.SelectMany(l => l.spawnableScrap).Count(e => e.spawnableItem == IxroliaRegistry.Item && e.rarity == 55));
                // Running AddToGame again must not add the items to the global list a second time.
                Assert.Single(sor.allItemsList.itemsList, IxroliaRegistry.Item);
                Assert.Single(sor.allItemsList.itemsList, PizzaRegistry.Item);
            }
            finally
            {
                // Dropping the fresh level and running AddToGame again brings the remaining
                // entries back to the rarity of 30 that other tests expect.
                sor.levels = levels;
                Plugin.Rarity.Value = 30;
                IxroliaRegistry.AddToGame(sor);
            }
        }

        [Fact]
        public void PickSource_TakesThePreferredOrder_ThenAnyUsable_ElseRetriesOnTheNextCall()
        {
            Item cube = World.Vanilla("Toy cube");
            // Made after the gold bar, and the mug before the ducky, which the list prefers.
            Item mug = Object.Instantiate(cube), ducky = Object.Instantiate(cube);
            // The clones keep the cube's twoHanded value from before it was changed, so both are
            // usable.
            mug.itemName = "Mug";
            ducky.itemName = "Rubber Ducky";
            Item[] all = Resources.FindObjectsOfTypeAll<Item>();
            try
            {
                // Making the cube two-handed removes it from the choice, since two-handed items
                // are skipped.
                cube.twoHanded = true;
                Assert.Equal("Rubber Ducky", Rebuild(IxroliaRegistry.CreateAndRegister, () => IxroliaRegistry.SourceItemName));
                Object.DestroyImmediate(mug);
                Object.DestroyImmediate(ducky);
                // With the clones gone and the cube still two-handed, the gold bar is the pick.
                Assert.Equal("Gold bar", Rebuild(IxroliaRegistry.CreateAndRegister, () => IxroliaRegistry.SourceItemName));

                foreach (Item i in all) i.twoHanded = true;
                Assert.Equal("Toy cube", Rebuild(() =>
                {
                    IxroliaRegistry.CreateAndRegister();
                    // When no item is usable, no prefab is built, which lets the next call try
                    // again.
                    Assert.Null(IxroliaRegistry.Prefab);
                    // This brings back the baseline in which only the large axle is two-handed.
                    foreach (Item i in all) i.twoHanded = i.itemName == "Large axle";
                    IxroliaRegistry.CreateAndRegister();
                }, () => IxroliaRegistry.SourceItemName));
                Assert.Contains("[Error  :VelbeVioMod] No vanilla scrap item to build VelbeVio from.", World.Log.ToString());
            }
            finally { foreach (Item i in all) i.twoHanded = i.itemName == "Large axle"; }
        }

        [Fact]
        public void Values_AreClamped()
        {
            Func<Item> velbeVio = () => IxroliaRegistry.Item, pizza = () => PizzaRegistry.Item;
            try
            {
                Plugin.MinValue.Value = 0; Plugin.MaxValue.Value = -5;
                // A minimum of 0 is raised to 1, and a maximum below the minimum is raised to it:
                // (0, -5) becomes (1, 1).
                Assert.Equal((1, 1), MinMax(Rebuild(IxroliaRegistry.CreateAndRegister, velbeVio)));
                Plugin.MinValue.Value = 80; Plugin.MaxValue.Value = 60;
                // (80, 60) becomes (80, 80), because the maximum never falls below the minimum.
                Assert.Equal((80, 80), MinMax(Rebuild(IxroliaRegistry.CreateAndRegister, velbeVio)));
                Plugin.PizzaMinValue.Value = 0;
                // Only the minimum is clamped here, so 0 becomes 1 and 340 stays.
                Assert.Equal((1, 340), MinMax(RebuildPizza(pizza)));
                Plugin.PizzaMinValue.Value = 280; Plugin.PizzaMaxValue.Value = 200;
                Assert.Equal((280, 280), MinMax(RebuildPizza(pizza)));
            }
            finally
            {
                Plugin.MinValue.Value = 150; Plugin.MaxValue.Value = 300;
                Plugin.PizzaMinValue.Value = 280; Plugin.PizzaMaxValue.Value = 340;
            }
        }

        [Fact]
        public void EachPrefab_IsRegisteredOnce()
        {
            // The hand-over to the NetworkManager refuses a second prefab under a hash.
            IxroliaRegistry.CreateAndRegister();
            PizzaRegistry.CreateAndRegister();
            // There is still exactly one entry for each prefab.
            Assert.Equal(2, NetworkManager.Singleton.Prefabs.Values.Count(p => p == IxroliaRegistry.Prefab || p == PizzaRegistry.Prefab));
            Assert.DoesNotContain("Registering", World.Log.ToString());
        }

        static (int, int) MinMax(Item item) { return (item.minValue, item.maxValue); }

        // Builds the item anew, as a first call would, keeping the registered one for the world.
        static T Rebuild<T>(Action create, Func<T> result)
        {
            // The item is not cleared but is saved here, because create replaces it and the
            // finally block has to put the registered one back.
            Item item = IxroliaRegistry.Item;
            GameObject prefab = IxroliaRegistry.Prefab;
            string source = IxroliaRegistry.SourceItemName;
            IxroliaRegistry.Prefab = null;
            IxroliaRegistry.SourceItemName = "";
            // The result is read before the finally block puts the saved state back. This always
            // works on IxroliaRegistry, whatever create calls.
            try { create(); return result(); }
            finally { IxroliaRegistry.Item = item; IxroliaRegistry.Prefab = prefab; IxroliaRegistry.SourceItemName = source; }
        }

        static Item RebuildPizza(Func<Item> result)
        {
            Item item = PizzaRegistry.Item;
            GameObject prefab = PizzaRegistry.Prefab;
            // Clearing the prefab makes CreateAndRegister build the pizza again. There is no
            // source name to reset for the pizza.
            PizzaRegistry.Prefab = null;
            try { PizzaRegistry.CreateAndRegister(); return result(); }
            finally { PizzaRegistry.Item = item; PizzaRegistry.Prefab = prefab; }
        }
    }
}
