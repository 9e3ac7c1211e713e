// The host's part: what the loader and the game do, in their order, printing what a player
// would see. BepInEx/config/modmaker.velbevio.cfg in the working folder decides the outcome.
using System;
using System.Linq;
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
