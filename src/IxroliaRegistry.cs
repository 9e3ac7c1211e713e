/*
 * Creates one new scrap item and hands it to the game in two stages. CreateAndRegister runs Create
 * when there is no prefab yet. Create picks a vanilla source through PickSource and Usable, has
 * CloneTemplate rebuild its spawn prefab with new visuals, a box collider and a scan label, copies
 * and edits the source's Item descriptor, and stamps the fixed network hash. CreateAndRegister
 * then adds the prefab to the network prefab list. Later, AddToGame puts the stored Item into a
 * StartOfRound's item list and into each moon's scrap table, and MoonsWithIxrolia counts the
 * tables that hold it. The static Item, Prefab and NetworkRegistered fields carry the state
 * between these calls.
 */
using System;
using System.Reflection;
using VelbeVio.Model;
using Unity.Netcode;
using UnityEngine;

namespace VelbeVio
{
    /// <summary>Builds the VelbeVio scrap item: a prefab cloned from a vanilla physics-prop
    /// (correct net syncing), reskinned with the figurine mesh/atlas, registered with the game.</summary>
    public static class IxroliaRegistry
    {
        // Fixed network hash given to the cloned template so every client resolves the same prefab.
        public const uint NetworkHash = 2047994049u;

        /// <summary>
        /// Set by Create to a copy of the source descriptor. AddToGame and MoonsWithIxrolia compare
        /// scrap entries against this exact reference, and AddToGame does nothing while it is null.
        /// </summary>
        public static Item Item;                 // registered scrap descriptor
        public static GameObject Prefab;         // network-registered spawn template
        /// <summary>
        /// Stays false while NetworkManager.Singleton is null, so a later CreateAndRegister call
        /// can still register the prefab. Once it is true, AddNetworkPrefab is never called again.
        /// </summary>
        public static bool NetworkRegistered;

        // Preferred reskin bases, in order.
        private static readonly string[] PreferredSources =
            { "Toy cube", "Rubber Ducky", "Magnifying glass", "Perfume bottle", "Toothpaste", "Mug", "Hairdryer" };
        // Name of the vanilla item the prefab was cloned from.
        public static string SourceItemName = "";

        /// <summary>
        /// Both steps are guarded, so repeat calls do no harm. Create runs only while Prefab is
        /// null. When no source item is usable, Create logs an error and leaves Prefab null, so the
        /// next call tries again.
        /// </summary>
        public static void CreateAndRegister()
        {
            if (Prefab == null) Create();
            if (Prefab != null && !NetworkRegistered && NetworkManager.Singleton != null)
            {
                // The prefab already carries NetworkHash from Create, so Netcode registers it
                // under that fixed GlobalObjectIdHash.
                NetworkManager.Singleton.AddNetworkPrefab(Prefab);
                NetworkRegistered = true;
                Plugin.Log.LogInfo($"VelbeVio scrap registered (based on '{SourceItemName}').");
            }
        }

        /// <summary>
        /// Returns an inactive copy of source.spawnPrefab. If behaviour is given, the copy's grab
        /// component becomes that type. Its only renderer is a new child that shows mesh with mat,
        /// its colliders become one box, and its scan label is renamed. comp hands the grab
        /// component back so the caller can set its item properties.
        /// </summary>
        public static GameObject CloneTemplate(Item source, string name, Type behaviour, Mesh mesh, Material mat,
            Vector3 boxSize, Vector3 boxCenter, string scanText, float scanHeight, out GrabbableObject comp)
        {
            // Inactive, hidden holder keeps the cloned templates out of the scene.
            if (Holder == null)
            {
                Holder = new GameObject("VelbeVioPrefabs");
                Holder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(Holder);
                // Clones parented under this inactive object stay inactive and hidden.
                // HideAndDontSave and DontDestroyOnLoad keep the holder alive across scene loads.
                Holder.SetActive(false);
            }
            var root = UnityEngine.Object.Instantiate(source.spawnPrefab, Holder.transform);
            root.name = name;
            // Inverse of the clone's own scale, applied to the visual, collider and scan node.
            Vector3 ls = root.transform.localScale;
            // Example: a clone scaled (2, 2, 0.5) gives cinv (0.5, 0.5, 2). A box size of 0.20
            // along x is then stored as 0.10 locally and still measures 0.20 once the root's scale
            // applies.
            Vector3 cinv = new Vector3(1f / ls.x, 1f / ls.y, 1f / ls.z);

            var g = root.GetComponent<GrabbableObject>();
            comp = g;
            // A new component is added only when the clone's component is not exactly the
            // requested type. Every field declared on GrabbableObject itself, public or not, is
            // copied across; fields of its base classes and subclasses are not. behaviour must
            // derive from GrabbableObject or the cast throws.
            if (behaviour != null && g.GetType() != behaviour)
            {
                comp = (GrabbableObject)root.AddComponent(behaviour);
                foreach (var f in typeof(GrabbableObject).GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(comp, f.GetValue(g));
                // DestroyImmediate removes the old component at once, so the component lookups
                // below no longer see it.
                UnityEngine.Object.DestroyImmediate(g);
            }
            // Shed all visual baggage: LOD levels, skinned meshes, and original mesh.
            foreach (var lod in root.GetComponentsInChildren<LODGroup>(true)) UnityEngine.Object.DestroyImmediate(lod);
            // Mesh filters are removed together with their renderers, so no mesh from the vanilla
            // prefab stays under the clone.
            foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true)) UnityEngine.Object.DestroyImmediate(smr);
            foreach (var mr in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                var mf = mr.GetComponent<MeshFilter>();
                UnityEngine.Object.DestroyImmediate(mr);
                if (mf != null) UnityEngine.Object.DestroyImmediate(mf);
            }
            // Dedicated visual child carrying the new mesh and material.
            var visual = new GameObject(name + "Mesh");
            // The visual child takes the root's layer and the inverse scale, so the new mesh
            // renders at its own unit size whatever scale the vanilla prefab had.
            visual.layer = root.layer;
            visual.transform.SetParent(root.transform, false);
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = cinv;
            var mfw = visual.AddComponent<MeshFilter>();
            mfw.sharedMesh = mesh;
            var mrw = visual.AddComponent<MeshRenderer>();
            mrw.sharedMaterial = mat;
            // mainObjectRenderer is pointed at the new renderer because every original renderer
            // was destroyed above.
            comp.mainObjectRenderer = mrw;
            bool trig = false;
            // trig becomes true if any original root collider was a trigger, and the single
            // replacement box inherits that flag.
            foreach (var c in root.GetComponents<Collider>()) { trig |= c.isTrigger; UnityEngine.Object.DestroyImmediate(c); }
            var box = root.AddComponent<BoxCollider>();
            box.isTrigger = trig;
            box.size = Vector3.Scale(boxSize, cinv);
            box.center = Vector3.Scale(boxCenter, cinv);
            var scan = root.GetComponentInChildren<ScanNodeProperties>(true);
            // The scan node is moved to scanHeight above the root's origin, divided by the root's
            // y scale. A prefab without ScanNodeProperties gets no scan node.
            if (scan != null) { scan.headerText = scanText; scan.transform.localPosition = Vector3.Scale(new Vector3(0f, scanHeight, 0f), cinv); }
            return root;
        }

        /// <summary>
        /// Writes NetworkObject.GlobalObjectIdHash by reflection, matching a public or non-public
        /// instance field. tpl must carry a NetworkObject, which Usable demands of the source
        /// prefab.
        /// </summary>
        public static void SetNetworkHash(GameObject tpl, uint hashValue)
        {
            var no = tpl.GetComponent<NetworkObject>();
            var f = typeof(NetworkObject).GetField("GlobalObjectIdHash", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(no, hashValue);
        }

        // ---------------- build ----------------
        public static bool Usable(Item it)
        {
            // Accepts only one-handed scrap whose spawn prefab has a NetworkObject and whose grab
            // component is exactly PhysicsProp, not a subclass of it.
            if (it == null || it.spawnPrefab == null || !it.isScrap || it.twoHanded) return false;
            var g = it.spawnPrefab.GetComponent<GrabbableObject>();
            return g != null && g.GetType() == typeof(PhysicsProp) && it.spawnPrefab.GetComponent<NetworkObject>() != null;
        }

        /// <summary>
        /// Scans every loaded Item, including inactive ones and assets. It tries the
        /// PreferredSources names in list order, then falls back to the first usable item found,
        /// and returns null when nothing qualifies.
        /// </summary>
        private static Item PickSource()
        {
            var all = Resources.FindObjectsOfTypeAll<Item>();
            foreach (string n in PreferredSources)
                foreach (var it in all) if (it.itemName == n && Usable(it)) return it;
            foreach (var it in all) if (Usable(it)) return it;
            return null;
        }

        private static void Create()
        {
            Item src = PickSource();
            if (src == null) { Plugin.Log.LogError("No vanilla scrap item to build VelbeVio from."); return; }
            SourceItemName = src.itemName;

            // bounding box spanning the figurine: 20 wide x 18 deep x 30 tall
            float h = IxroliaAssets.FigurineHeight;
            // The box is centred at half the figurine height so that it rises from the base, and
            // the scan node sits at 60% of that height.
            GameObject prefab = CloneTemplate(src, "VelbeVioScrap", typeof(IxroliaItem), IxroliaAssets.Figurine, IxroliaAssets.Material,
                new Vector3(0.20f, h, 0.18f), new Vector3(0f, h * 0.5f, 0f), "VelbeVio", h * 0.6f, out GrabbableObject g);

            // Instantiating the source descriptor creates a separate copy, so the edits below
            // leave the vanilla item alone. Any field not set here keeps the source's value.
            var it = UnityEngine.Object.Instantiate(src);
            it.name = "VelbeVioItem";
            it.itemName = "VelbeVio";
            it.spawnPrefab = prefab;
            it.isScrap = true;
            // The configured values are clamped so that minValue is at least 1 and maxValue is at
            // least minValue. For example, a min of 0 and a max of -5 give 1 and 1.
            it.minValue = Math.Max(1, Plugin.MinValue.Value);
            it.maxValue = Math.Max(it.minValue, Plugin.MaxValue.Value);
            it.weight = 1.12f;
            it.twoHanded = false;
            it.twoHandedAnimation = false;
            it.syncUseFunction = true;
            it.holdButtonUse = false;
            it.requiresBattery = false;
            it.toolTips = new[] { "Consume Ixrolia : [LMB]" };
            it.restingRotation = Vector3.zero;
            it.verticalOffset = 0.02f;
            it.floorYOffset = 0;
            it.meshVariants = new Mesh[0];
            it.materialVariants = new Material[0];
            it.itemId = 8137;
            it.canBeInspected = false;
            it.isConductiveMetal = false;
            it.saveItemVariable = false;
            it.positionOffset = new Vector3(0f, 0.02f, 0.06f);
            it.rotationOffset = new Vector3(87.4f, 104.9f, 2.7f);
            // Links the component returned by CloneTemplate to the new descriptor rather than to
            // the vanilla one it was copied with.
            g.itemProperties = it;
            g.grabbable = true;

            // The hash is set before Prefab is published, so CreateAndRegister always registers
            // the prefab under NetworkHash.
            SetNetworkHash(prefab, NetworkHash);
            Item = it;
            Prefab = prefab;
        }

        // ---------------- game registration ----------------
        public static void AddToGame(StartOfRound sor)
        {
            // Returns early until Create has produced an Item. The Contains check stops repeated
            // Awake calls from adding the item twice.
            if (Item == null || sor == null) return;

            // make the item known to the game's item list
            if (!sor.allItemsList.itemsList.Contains(Item)) sor.allItemsList.itemsList.Add(Item);

            int moons = 0;
            foreach (var lvl in sor.levels)
            {
                // Levels with no scrap entries are skipped, so the item is never added to them.
                if (lvl == null || lvl.spawnableScrap == null || lvl.spawnableScrap.Count == 0) continue;
                SpawnableItemWithRarity existing = null;
                // If the item appears more than once, only the last matching entry is kept and
                // updated.
                foreach (var e in lvl.spawnableScrap) if (e.spawnableItem == Item) existing = e;
                // A rarity of 0 or below adds no new entry, yet an existing entry is still
                // overwritten with that value. So rarity 0 leaves earlier entries in place with
                // weight 0.
                if (existing == null && Plugin.Rarity.Value > 0) lvl.spawnableScrap.Add(new SpawnableItemWithRarity(Item, Plugin.Rarity.Value));
                else if (existing != null) existing.rarity = Plugin.Rarity.Value;
                // Counts every level that has a scrap table, whether or not an entry was added
                // there.
                moons++;
            }
            Plugin.Log.LogInfo($"VelbeVio added to {moons} moons (rarity {Plugin.Rarity.Value}).");
        }

        public static int MoonsWithIxrolia(StartOfRound sor)
        {
            int n = 0;
            foreach (var lvl in sor.levels)
            {
                if (lvl == null || lvl.spawnableScrap == null) continue;
                // break counts a level once even when it lists the item several times.
                foreach (var e in lvl.spawnableScrap) if (e.spawnableItem == Item) { n++; break; }
            }
            return n;
        }

        /// <summary>Inactive holder under which the prefab templates are cloned.</summary>
        public static GameObject Holder;
    }
}
