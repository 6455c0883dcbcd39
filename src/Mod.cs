/*
 * Registers the BepInEx plugin, binds the Key and Url settings under General, then applies every
 * Harmony patch in this assembly. The binding comes before PatchAll so that StatsUploader.Send,
 * which reads both settings on every call, finds them set once patched methods start firing.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace StatsMyGameValheim
{
    [BepInPlugin("example.tracker.valheim", "tracker.example/valheim", "1.0.0")]
    public class Mod : BaseUnityPlugin
    {
        private readonly Harmony harmony = new Harmony("example.tracker.valheim");
        public static ConfigEntry<string> Key { get; private set; }
        public static ConfigEntry<string> Url { get; private set; }
        private void Awake()
        {
            Key = Config.Bind("General", "Key", "", "Enter the key you received.");
            Url = Config.Bind("General", "Url", "https://tracker.example/api.php", "Address that the events are posted to.");
            this.harmony.PatchAll();
        }
    }
}
