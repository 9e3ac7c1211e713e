using System;
using HarmonyLib;
using VelbeVio.Model;
using Unity.Netcode;
using UnityEngine.Rendering;

namespace VelbeVio
{
    [HarmonyPatch(typeof(GameNetworkManager), "Start")]
    internal static class RegisterPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            // Each registry has its own try, so one failing does not stop the other.
            try { IxroliaRegistry.CreateAndRegister(); }
            catch (Exception ex) { Plugin.Log.LogError("Registering VelbeVio failed: " + ex); }
            try { PizzaRegistry.CreateAndRegister(); }
            catch (Exception ex) { Plugin.Log.LogError("Registering the golden pizza failed: " + ex); }
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "Awake")]
    internal static class LevelsPatch
    {
        [HarmonyPostfix]
        private static void Postfix(StartOfRound __instance)
        {
            // Runs on every StartOfRound.Awake; AddToGame updates existing entries, so repeated
            // calls don't stack them.
            try { IxroliaRegistry.AddToGame(__instance); }
            catch (Exception ex) { Plugin.Log.LogError("Adding VelbeVio to moons failed: " + ex); }
            try { PizzaRegistry.AddToGame(__instance); }
            catch (Exception ex) { Plugin.Log.LogError("Adding the golden pizza failed: " + ex); }
        }
    }
}
