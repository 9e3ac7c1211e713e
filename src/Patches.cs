/*
 * Hooks game startup through Harmony postfixes. After GameNetworkManager.Start, both custom scrap
 * items are built and registered. After each StartOfRound.Awake, they are added to the item list
 * and the moons. After each MaskedPlayerEnemy.Start, a Masked gets the Ixrolia skin when the
 * config option is on. Each step runs in its own try, so a failure is logged without stopping the
 * others.
 */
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
            try { IxroliaRegistry.AddToGame(__instance); }
            catch (Exception ex) { Plugin.Log.LogError("Adding VelbeVio to moons failed: " + ex); }
            try { PizzaRegistry.AddToGame(__instance); }
            catch (Exception ex) { Plugin.Log.LogError("Adding the golden pizza failed: " + ex); }
        }
    }

    [HarmonyPatch(typeof(MaskedPlayerEnemy), "Start")]
    internal static class MaskedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(MaskedPlayerEnemy __instance)
        {
            if (!Plugin.AllMaskedAreIxrolia.Value) return;
            try { Dress(__instance, false); }
            catch (Exception ex) { Plugin.Log.LogError("Dressing a Masked as Ixrolia failed: " + ex); }
        }

        /// <summary>
        /// Gives the Masked Ixrolia's body, once: one already dressed keeps his skin, and is only
        /// marked when Ixrolia brought him.
        /// </summary>
        internal static void Dress(MaskedPlayerEnemy masked, bool fromIxrolia)
        {
            IxroliaSkin skin = masked.GetComponent<IxroliaSkin>();
            // A second call only ORs fromIxrolia into the existing skin's flag, so the flag can be
            // set later but is never cleared.
            if (skin != null) { skin.FromIxrolia |= fromIxrolia; return; }
            masked.gameObject.AddComponent<IxroliaSkin>().Init(masked, fromIxrolia);
        }
    }
}
