// Stand-in for the game's own content (its assets): the vanilla scrap items that the plug-in
// builds its items from, the moons, one without scrap, and the Masked with his skeleton. Built
// once, when the game boots.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

internal static class GameContent
{
    internal static AllItemsList AllItems;
    internal static SelectableLevel[] Levels;
    static uint hashes = 1000;

    internal static void Load()
    {
        if (AllItems != null) return;
        Item cube = Scrap("Toy cube", 0.5f, 1.05f, false);
        Item gold = Scrap("Gold bar", 1f, 1.51f, false);
        // Two-handed, so the plug-in can't build from it.
        Item axle = Scrap("Large axle", 1f, 1.16f, true);
        AllItems = ScriptableObject.CreateInstance<AllItemsList>();
        AllItems.itemsList.AddRange(new[] { cube, gold, axle });
        Levels = new[]
        {
            Level("41 Experimentation", new SpawnableItemWithRarity(cube, 40), new SpawnableItemWithRarity(gold, 10), new SpawnableItemWithRarity(axle, 30)),
            Level("220 Assurance", new SpawnableItemWithRarity(cube, 25), new SpawnableItemWithRarity(axle, 20)),
            Level("71 Gordion"),
        };
        Masked();
    }

    // A prefab is an asset: out of the scene, so nothing on it wakes.
    static GameObject Asset(string name, Transform parent, int layer)
    {
        var go = new GameObject(name) { isAsset = parent == null, layer = layer };
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static Item Scrap(string name, float scale, float weight, bool twoHanded)
    {
        GameObject prefab = Asset(name, null, 6);
        prefab.transform.localScale = Vector3.one * scale;
        prefab.AddComponent<NetworkObject>().GlobalObjectIdHash = ++hashes;
        var prop = prefab.AddComponent<PhysicsProp>();
        prefab.AddComponent<BoxCollider>();
        prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
        prop.mainObjectRenderer = prefab.AddComponent<MeshRenderer>();
        GameObject scan = Asset("ScanNode", prefab.transform, 22);
        scan.AddComponent<ScanNodeProperties>().headerText = name;
        scan.AddComponent<BoxCollider>().isTrigger = true;

        Item item = ScriptableObject.CreateInstance<Item>();
        item.name = item.itemName = name;
        item.spawnPrefab = prefab;
        item.isScrap = true;
        item.twoHanded = twoHanded;
        item.weight = weight;
        item.minValue = 20;
        item.maxValue = 80;
        item.grabAnimationTime = 0.3f;
        prop.itemProperties = item;
        return item;
    }

    static SelectableLevel Level(string name, params SpawnableItemWithRarity[] scrap)
    {
        SelectableLevel level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = level.PlanetName = name;
        level.spawnableScrap.AddRange(scrap);
        return level;
    }

    // A person 1.75 m tall, facing +z with his left at -x, standing on y = 0. The bones are
    // turned as a modelling program exports them, each with its y along the limb.
    static void Masked()
    {
        GameObject prefab = Asset("MaskedPlayerEnemy", null, 19);
        prefab.AddComponent<NetworkObject>().GlobalObjectIdHash = ++hashes;
        var masked = prefab.AddComponent<MaskedPlayerEnemy>();
        var bones = new List<Transform>();
        Transform Bone(string name, Transform parent, float x, float y, float z)
        {
            Transform t = Asset(name, parent, 19).transform;
            t.position = new Vector3(x, y, z);
            t.rotation = Quaternion.Euler(-90f, 0f, 0f);
            bones.Add(t);
            return t;
        }
        Transform hips = Bone("spine", prefab.transform, 0f, 0.95f, 0f);
        Transform chest = Bone("spine.002", hips, 0f, 1.22f, 0f);
        Transform neck = Bone("neck", chest, 0f, 1.42f, 0.01f);
        Transform head = Bone("spine.004", neck, 0f, 1.55f, 0.02f);
        foreach (string side in new[] { "L", "R" })
        {
            float s = side == "L" ? -1f : 1f;
            Transform upper = Bone("arm." + side + "_upper", chest, s * 0.19f, 1.40f, 0f);
            Transform lower = Bone("arm." + side + "_lower", upper, s * 0.22f, 1.12f, 0f);
            Bone("hand." + side, lower, s * 0.24f, 0.86f, 0.03f);
            Transform thigh = Bone("thigh." + side, hips, s * 0.10f, 0.92f, 0f);
            Transform shin = Bone("shin." + side, thigh, s * 0.10f, 0.50f, 0.01f);
            Transform foot = Bone("foot." + side, shin, s * 0.10f, 0.09f, 0f);
            Bone("toe." + side, foot, s * 0.10f, 0.02f, 0.13f);
        }

        // One body mesh for the three levels of detail, bound to the skeleton where it stands.
        var mesh = new Mesh { name = "MaskedBody" };
        mesh.vertices = bones.ConvertAll(b => b.position).ToArray();
        mesh.bindposes = bones.ConvertAll(b => b.worldToLocalMatrix * prefab.transform.localToWorldMatrix).ToArray();
        SkinnedMeshRenderer Lod(int n)
        {
            var r = Asset("LOD" + n, prefab.transform, 19).AddComponent<SkinnedMeshRenderer>();
            r.sharedMesh = mesh;
            r.bones = bones.ToArray();
            return r;
        }
        masked.rendererLOD0 = Lod(0);
        masked.rendererLOD1 = Lod(1);
        masked.rendererLOD2 = Lod(2);
        Asset("Mask", head, 19).AddComponent<MeshRenderer>();

        EnemyType type = ScriptableObject.CreateInstance<EnemyType>();
        type.name = type.enemyName = "Masked";
        type.enemyPrefab = prefab;
    }
}
