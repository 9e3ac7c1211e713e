/*
 * Builds the pizza item and its network prefab once by cloning an existing game item, then
 * registers that prefab with Netcode. CreateAndRegister can be called repeatedly: Create runs only
 * while Prefab is null, and registration happens once, after NetworkManager.Singleton exists.
 * PickSource picks the item to clone, and Create copies and edits both the prefab and the Item
 * data. AddToGame puts the Item into a round's item list.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace VelbeVio
{
    public static class PizzaRegistry
    {
        // Fixed network hash for the prefab.
        public const uint NetworkHash = 0x7A11E8C2u;
        /// <summary>
        /// Set as the new item's itemName and passed to CloneTemplate.
        /// </summary>
        public const string ItemName = "Golden Domino's Pizza";

        public static Item Item;
        public static GameObject Prefab;
        /// <summary>
        /// Guards AddNetworkPrefab so the prefab is registered once.
        /// </summary>
        public static bool NetworkRegistered;

        // Where it sits in the hand.
        public static Vector3 HoldPosition = new Vector3(-0.117f, 0.155f, -0.04f);
        /// <summary>
        /// Euler angles in degrees; Create copies both vectors into the item, so changing them
        /// later does not affect an Item that already exists.
        /// </summary>
        public static Vector3 HoldRotation = new Vector3(305.5f, 123.4f, 152.4f);

        public static void CreateAndRegister()
        {
            if (Prefab == null) Create();
            // If no NetworkManager exists yet, registration is skipped and a later call completes
            // it.
            if (Prefab != null && !NetworkRegistered &&
                NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.AddNetworkPrefab(Prefab);
                NetworkRegistered = true;
                Plugin.Log.LogInfo("Golden pizza registered (based on '" + SourceItemName + "', weight " + Item.weight + ").");
            }
        }

        // Name of the item the pizza was built from.
        public static string SourceItemName = "";

        // Prefer a gold bar; otherwise any usable item.
        static Item PickSource()
        {
            // FindObjectsOfTypeAll also returns loaded assets that are not in a scene. Preference
            // goes in this order: a Gold bar that passes Usable, then a Gold bar whose spawn
            // prefab has a NetworkObject, then any usable item, otherwise null.
            Item[] all = Resources.FindObjectsOfTypeAll<Item>();
            foreach (var it in all)
                if (it.itemName == "Gold bar" && IxroliaRegistry.Usable(it)) return it;
            foreach (var it in all)
                if (it.itemName == "Gold bar" && it.spawnPrefab != null && it.spawnPrefab.GetComponent<NetworkObject>() != null) return it;
            foreach (var it in all)
                if (IxroliaRegistry.Usable(it)) return it;
            return null;
        }

        static void Create()
        {
            Item source = PickSource();
            // Returning here leaves Item and Prefab null, so the next CreateAndRegister call tries
            // again.
            if (source == null) { Plugin.Log.LogError("No vanilla item to build the golden pizza from."); return; }
            SourceItemName = source.itemName;

            GrabbableObject grabbable;
            GameObject box = IxroliaRegistry.CloneTemplate(source, "GoldenPizzaBox", typeof(PhysicsProp),
                PizzaAssets.Mesh, PizzaAssets.Material,
                new Vector3(PizzaAssets.Width, 0.07f, PizzaAssets.Depth), Vector3.zero,
                ItemName, 0.15f, out grabbable);

            // Instantiate copies the source Item, so the edits below leave the original untouched.
            Item item = UnityEngine.Object.Instantiate(source);
            item.name = "GoldenPizzaItem";
            item.itemName = ItemName;
            item.spawnPrefab = box;
            item.isScrap = true;
            // Enforces min ≥ 1 and max ≥ min: a config of 280/200 gives 280/280, and a minimum of
            // 0 becomes 1.
            item.minValue = System.Math.Max(1, Plugin.PizzaMinValue.Value);
            item.maxValue = System.Math.Max(item.minValue, Plugin.PizzaMaxValue.Value);
            // A gold bar keeps its own weight; any other source gets a fixed one.
            if (source.itemName != "Gold bar") item.weight = 1.77f;
            item.twoHanded = false;
            item.twoHandedAnimation = false;
            item.syncUseFunction = false;
            // Emptied arrays keep the source's tooltips and mesh or material variants from
            // carrying over.
            item.toolTips = new string[0];
            item.restingRotation = Vector3.zero;
            item.verticalOffset = 0.03f;
            item.meshVariants = new Mesh[0];
            item.materialVariants = new Material[0];
            item.itemId = 8138;
            item.canBeInspected = false;
            item.saveItemVariable = false;
            item.positionOffset = HoldPosition;
            item.rotationOffset = HoldRotation;
            // The prefab's grabbable now points at the new Item, not at the source's.
            grabbable.itemProperties = item;
            grabbable.grabbable = true;

            // Item and Prefab are assigned only at the end, so an exception earlier leaves Prefab
            // null and allows a retry.
            IxroliaRegistry.SetNetworkHash(box, NetworkHash);
            Item = item;
            Prefab = box;
        }

        public static void AddToGame(StartOfRound sor)
        {
            if (Item == null || sor == null) return;
            // The Contains check stops the item being added twice on repeated calls.
            if (!sor.allItemsList.itemsList.Contains(Item)) sor.allItemsList.itemsList.Add(Item);
        }
    }
}
