/*
 * Acts as the BepInEx entry point, and the order of steps in Awake matters. It sets up the logger
 * and plugin folder, binds every config entry, then loads both atlases from the plugin folder. It
 * then creates the persistent runner object and applies all Harmony patches in this assembly. Log
 * is assigned first because the asset loaders report errors through Plugin.Log. IxroliaRunner
 * provides a MonoBehaviour that survives scene loads through its static Instance.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace VelbeVio
{
    /// <summary>
    /// BepInEx reads the plugin's id, name and version from these constants.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "modmaker.velbevio";
        public const string Name = "VelbeVioMod";
        public const string Version = "1.1.0";

        public static ManualLogSource Log;
        public static string PluginDir;

        public static BepInEx.Configuration.ConfigEntry<int> Rarity;
        public static BepInEx.Configuration.ConfigEntry<int> MinValue, MaxValue;
        public static BepInEx.Configuration.ConfigEntry<int> MinMasked, MaxMasked;
        public static BepInEx.Configuration.ConfigEntry<int> PizzaChance;
        public static BepInEx.Configuration.ConfigEntry<int> PizzaMinValue, PizzaMaxValue;
        public static BepInEx.Configuration.ConfigEntry<float> SpawnRadius;
        public static BepInEx.Configuration.ConfigEntry<bool> AllMaskedAreIxrolia;

        void Awake()
        {
            Log = Logger;
            // The folder holding this plugin's DLL, where both atlas PNGs are expected.
            PluginDir = Path.GetDirectoryName(Info.Location);

            // Bind takes section, key, default and description, and the current setting is read
            // later through .Value.
            Rarity = Config.Bind("Scrap", "Rarity", 30,
                "How often VelbeVio spawns as scrap on moons (vanilla scrap is roughly 5-100). 0 = never spawns on its own.");
            MinValue = Config.Bind("Scrap", "MinValue", 150, "Lowest value, before the game's usual 0.4x scrap multiplier.");
            MaxValue = Config.Bind("Scrap", "MaxValue", 300, "Highest value, before the game's usual 0.4x scrap multiplier.");
            // A percentage, so 50 means about one roll in two.
            PizzaChance = Config.Bind("Consume", "PizzaChance", 50,
                "Percent chance that consuming Ixrolia gives you a golden pizza box instead of killing you. Everyone in the lobby must use the same value.");
            MinMasked = Config.Bind("Consume", "MinMasked", 1,
                "Fewest Masked that appear on the Ixrolia roll. Everyone in the lobby must use the same value.");
            MaxMasked = Config.Bind("Consume", "MaxMasked", 7,
                "Most Masked that appear on the Ixrolia roll. Everyone in the lobby must use the same value.");
            // Uses the same key as the Scrap section's MinValue, but under the Pizza section, so
            // the two are stored separately.
            PizzaMinValue = Config.Bind("Pizza", "MinValue", 280, "Lowest value of the golden pizza box (set directly, no multiplier).");
            PizzaMaxValue = Config.Bind("Pizza", "MaxValue", 340, "Highest value of the golden pizza box.");
            SpawnRadius = Config.Bind("Consume", "SpawnRadius", 2.5f, "How spread out they appear around the spot, in metres.");
            AllMaskedAreIxrolia = Config.Bind("Masked", "AllMaskedAreIxrolia", false,
                "Give every Masked Ixrolia's body, not only the ones Ixrolia spawns. Everyone in the lobby should use the same setting.");

            // Must run before the log line below, which reads IxroliaAssets.Parts.Count.
            IxroliaAssets.Load(Path.Combine(PluginDir, "ixrolia-atlas.png"));
            PizzaAssets.Load(Path.Combine(PluginDir, "pizza-atlas.png"));
            IxroliaRunner.Create();

            // Applies every Harmony patch class found in this assembly.
            new Harmony(Guid).PatchAll(System.Reflection.Assembly.GetExecutingAssembly());
            Log.LogInfo(Name + " " + Version + " loaded. Atlas: " + (IxroliaAssets.Atlas != null ? "OK" : "MISSING") + ", model parts: " + IxroliaAssets.Parts.Count);
        }
    }

    // A hidden object that survives scene loads.
    public class IxroliaRunner : MonoBehaviour
    {
        /// <summary>
        /// Set by Create and otherwise null.
        /// </summary>
        public static IxroliaRunner Instance;

        public static void Create()
        {
            var go = new GameObject("VelbeVioRunner");
            // Keeps the runner alive when scenes change.
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Hides the object from the hierarchy and keeps it out of saved scenes.
            go.hideFlags = HideFlags.HideAndDontSave;
            Instance = go.AddComponent<IxroliaRunner>();
        }
    }
}
