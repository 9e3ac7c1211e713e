// The host's part: what the loader and the game do, in their order, printing what a player
// would see. BepInEx/config/modmaker.velbevio.cfg in the working folder decides the outcome.
using System;
using UnityEngine;
using VelbeVio;

// The loader adds the plug-in to a GameObject: its Awake loads the mod.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// The game boots and starts its network: the mod registers its items after GameNetworkManager's Start.
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
Engine.Run(0.1f);
// A round opens: after StartOfRound's Awake the mod puts VelbeVio on the moons.
new GameObject("StartOfRound").AddComponent<StartOfRound>();
Console.WriteLine("Moons with VelbeVio: " + IxroliaRegistry.MoonsWithIxrolia(StartOfRound.Instance));
