// The host's part: what the loader and the game do, in their order, printing what a player
// would see. BepInEx/config/modmaker.velbevio.cfg in the working folder decides the outcome.
using System;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using VelbeVio;
using Object = UnityEngine.Object;

// The loader adds the plug-in to a GameObject: its Awake loads the mod.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// The game boots and starts its network: the mod registers its items after GameNetworkManager's Start.
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
Engine.Run(0.1f);
// A round opens: after StartOfRound's Awake the mod puts VelbeVio on the moons.
new GameObject("StartOfRound").AddComponent<StartOfRound>();
Console.WriteLine("Moons with VelbeVio: " + IxroliaRegistry.MoonsWithIxrolia(StartOfRound.Instance));

// A Masked turns up in the round, 20 m away, spawned as the game spawns enemies.
EnemyType maskedType = Resources.FindObjectsOfTypeAll<EnemyType>().First(e => e.enemyName == "Masked");
RoundManager.Instance.SpawnEnemyGameObject(new Vector3(20f, 0f, 0f), 180f, -1, maskedType);
Engine.Run(0.1f);
MaskedPlayerEnemy masked = Object.FindObjectsOfType<MaskedPlayerEnemy>().Single();
IxroliaSkin skin = masked.GetComponent<IxroliaSkin>();
Console.WriteLine(skin == null ? "The Masked looks as he always does."
    : "The Masked wears Ixrolia: " + skin.PartCount + " parts, " + (skin.Retargeted ? "fitted to his skeleton" : "rigid")
    + ", his own " + masked.GetComponentsInChildren<Renderer>(true).Count(r => r.forceRenderingOff) + " renderers hidden. " + skin.Report);

// A VelbeVio lies at the local player's feet, spawned as the game spawns scrap; he picks it up and uses it.
PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
var figurine = Object.Instantiate(IxroliaRegistry.Prefab, player.transform.position, Quaternion.identity,
    RoundManager.Instance.spawnedScrapContainer).GetComponent<GrabbableObject>();
figurine.NetworkObject.Spawn();
PizzaSpawner.ForceGrab(player, figurine);
Engine.Run(1f);
Console.WriteLine("You hold " + player.currentlyHeldObjectServer.itemProperties.itemName + ": "
    + player.currentlyHeldObjectServer.itemProperties.toolTips[0]);
figurine.UseItemOnClient(true);
Engine.Run(3f);

GrabbableObject held = player.currentlyHeldObjectServer;
Console.WriteLine(player.isPlayerDead ? "You are dead."
    : "You are alive, holding " + (held == null ? "nothing" : held.itemProperties.itemName + " worth " + held.scrapValue) + ".");
foreach (MaskedPlayerEnemy m in Object.FindObjectsOfType<MaskedPlayerEnemy>().Where(m => m.GetComponent<IxroliaSkin>()?.FromIxrolia == true))
    Console.WriteLine("A Masked wearing Ixrolia stands " + Vector3.Distance(m.transform.position, player.transform.position).ToString("F1") + " m away.");
