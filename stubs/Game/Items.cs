// Stand-in for the game's item types (Assembly-CSharp): the members the plug-in calls, behaving
// as it expects of them.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public bool isScrap, twoHanded, twoHandedAnimation;
    public int minValue, maxValue, itemId;
    public float weight = 1f, grabAnimationTime, verticalOffset;
    public int floorYOffset;
    public bool syncUseFunction, holdButtonUse, requiresBattery;
    public bool canBeInspected, isConductiveMetal, saveItemVariable;
    public string[] toolTips;
    public Vector3 restingRotation, positionOffset, rotationOffset;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
}

public class AllItemsList : ScriptableObject
{
    public System.Collections.Generic.List<Item> itemsList = new System.Collections.Generic.List<Item>();
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public System.Collections.Generic.List<SpawnableItemWithRarity> spawnableScrap = new System.Collections.Generic.List<SpawnableItemWithRarity>();
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
    public SpawnableItemWithRarity(Item item, int rarity) { spawnableItem = item; this.rarity = rarity; }
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable = true;
    public bool isHeld, isPocketed, isBeingUsed, isInFactory;
    public float fallTime;
    public int scrapValue;
    public MeshRenderer mainObjectRenderer;
    public PlayerControllerB playerHeldBy;

    public void SetScrapValue(int setValueTo) { scrapValue = setValueTo; }

    // The game plays the pick-up sound here; the grab itself is the player's.
    public virtual void InteractItem() { }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }

    /// <summary>
    /// The holder's use of the item. With the Item's syncUseFunction the game runs ItemActivate
    /// on every client of the lobby; this process is all of them.
    /// </summary>
    public void UseItemOnClient(bool buttonDown = true)
    {
        isBeingUsed = buttonDown;
        ItemActivate(isBeingUsed, buttonDown);
    }
}

public class PhysicsProp : GrabbableObject { }
