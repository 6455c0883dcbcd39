/*
 * Reports player and world events to the stats service. Each nested class is a Harmony patch whose
 * Postfix runs after the named game method; parameters are matched by name to the original's
 * arguments, and __instance holds the patched object. A postfix builds a string array with the
 * event name first, usually followed by the day from Lib.getCurrentDay, and passes it to
 * StatsUploader.Send without awaiting it. State lives in static fields: hitsByPlayer links
 * Character.Damage to Character.OnDeath to credit kills, and several patches keep their own sets
 * or maxima so that an event is sent only once or only on an increase.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

using System;

namespace StatsMyGameValheim
{
    class Patches
    {
        /// <summary>
        /// Characters whose latest hit with a known attacker came from the local player. Damage
        /// clears and sets entries, and OnDeath reads and removes them. Only the key matters,
        /// because every entry is added with true.
        /// </summary>
        private static Dictionary<Character, bool> hitsByPlayer = new Dictionary<Character, bool>();

        [HarmonyPatch(typeof(Game), "Start")]
        class Game_Start_Patch
        {
            static void Postfix(Game __instance)
            {
                // The discard fires the upload and lets the game carry on at once; the task's
                // result is never looked at.
                _ = StatsUploader.Send(new[] { "gamestart" });
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        class Player_Update_Patch
        {
            /// <summary>
            /// Shared by all Player instances, so the one-minute limit is global rather than per
            /// player; because it starts at initialisation, the first report comes a minute or more
            /// later.
            /// </summary>
            static DateTime lastUpdate = DateTime.Now;

            static void Postfix()
            {
                // Player.Update runs for every Player object, so there is nothing to report until
                // a local player exists.
                if (Player.m_localPlayer == null)
                {
                    return;
                }

                // Throttles to one report per minute: calls 30 s and 59 s after lastUpdate do
                // nothing, while a call at 60 s sends and resets the clock.
                if ((DateTime.Now - lastUpdate).TotalMinutes >= 1)
                {
                    lastUpdate = DateTime.Now;
                    _ = StatsUploader.Send(new[] { "update", Lib.getCurrentDay(), Player.m_localPlayer.GetMaxHealth().ToString(), Player.m_localPlayer.GetMaxStamina().ToString() });
                }
            }
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        class Player_OnSpawned_Patch
        {
            static void Postfix(Player __instance)
            {
                // OnSpawned runs for every Player object, so any instance other than the local
                // player is ignored.
                if (__instance != Player.m_localPlayer)
                {
                    return;
                }

                string day = Lib.getCurrentDay();
                // When the day comes back as an empty string, no spawn event is sent.
                if (String.IsNullOrEmpty(day))
                {
                    return;
                }
                _ = StatsUploader.Send(new[] { "spawn", day });
            }
        }
        [HarmonyPatch(typeof(Player), "OnDeath")]
        class Player_OnDeath_Patch
        {
            static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                {
                    return;
                }
                _ = StatsUploader.Send(new[] { "death", Lib.getCurrentDay() });
            }
        }

        [HarmonyPatch(typeof(Character), "Damage")]
        public class Character_Damage_Patch
        {
            public static void Prefix(Character __instance, HitData hit)
            {
            }
            public static void Postfix(Character __instance, HitData hit)
            {
                // A hit without an attacker returns before touching hitsByPlayer, so an earlier
                // marker survives it.
                if (hit.GetAttacker() == null)
                {
                    return;
                }

                // clear the player hit marker
                Patches.hitsByPlayer.Remove(__instance);

                // A hit from any other attacker leaves the marker cleared, so a kill counts only
                // if the local player landed the last attributed hit. For example, if the player
                // hits a troll, a wolf then hits it, and the troll dies, no kill is sent. The Add
                // cannot hit a duplicate key because the Remove above runs first.
                if (hit.GetAttacker() == Player.m_localPlayer)
                {
                    // set the player hit marker
                    Patches.hitsByPlayer.Add(__instance, true);

                    // Sends the target's m_name, its hover name and the hit's total damage, as
                    // read after Damage has run.
                    _ = StatsUploader.Send(new[] { "hit", Lib.getCurrentDay(), __instance.m_name, __instance.GetHoverName(), hit.m_damage.GetTotalDamage().ToString() });
                }
            }
        }

        [HarmonyPatch(typeof(Character), "OnDeath")]
        public class Character_OnDeath_Patch
        {
            public static void Prefix(Character __instance)
            {
                Debug.Log("Character_OnDeath_Patch.Prefix");
            }

            public static void Postfix(Character __instance)
            {
                Debug.Log("Character_OnDeath_Patch.Postfix");

                // Player deaths are never reported as kills, and this return also leaves any
                // marker on the player in place.
                if (__instance.IsPlayer())
                {
                    return;
                }

                // Unlike the other events, the kill payload puts the day last, after faction,
                // group, object name and hover name.
                if (Patches.hitsByPlayer.ContainsKey(__instance))
                {
                    _ = StatsUploader.Send(new[] { "kill", __instance.GetFaction().ToString(), __instance.GetGroup().ToString(), __instance.name, __instance.GetHoverName(), Lib.getCurrentDay() });
                }

                // Removed whether or not a kill was sent, so dead characters do not stay in the
                // dictionary.
                Patches.hitsByPlayer.Remove(__instance);
            }
        }

        [HarmonyPatch(typeof(Smelter), "QueueProcessed")]
        class Smelter_QueueProcessed_Patch
        {
            static void Postfix(string ore)
            {
                // ore is filled from the original QueueProcessed argument of the same name.
                _ = StatsUploader.Send(new[] { "smelter", Lib.getCurrentDay(), ore });
            }
        }

        [HarmonyPatch(typeof(Player), "EatFood")]
        class Player_EatFood_Patch
        {
            static void Postfix(ItemDrop.ItemData item)
            {
                // Sends the item's m_name, its localized name, max health and stamina as read just
                // after eating, and the item's m_food and m_foodStamina values.
                _ = StatsUploader.Send(new[] { "eat", Lib.getCurrentDay(), item.m_shared.m_name, Localization.instance.Localize(item.m_shared.m_name), Player.m_localPlayer.GetMaxHealth().ToString(), Player.m_localPlayer.GetMaxStamina().ToString(), item.m_shared.m_food.ToString(), item.m_shared.m_foodStamina.ToString() });
            }
        }

        [HarmonyPatch(typeof(Player), "AddTrophy")]
        class Player_AddTrophy_Patch
        {
            /// <summary>
            /// Trophy names already reported. Nothing clears this set, so each name is sent at most
            /// once while the game process runs.
            /// </summary>
            static Dictionary<string, bool> trophies = new Dictionary<string, bool>();

            static void Postfix(ItemDrop.ItemData item)
            {
                if (!trophies.ContainsKey(item.m_shared.m_name))
                {
                    trophies.Add(item.m_shared.m_name, true);
                    _ = StatsUploader.Send(new[] { "trophy", Lib.getCurrentDay(), item.m_shared.m_name, Localization.instance.Localize(item.m_shared.m_name) });
                }
            }
        }

        [HarmonyPatch(typeof(Player), "SetMaxStamina")]
        class Player_SetMaxStamina_Patch
        {
            /// <summary>
            /// Highest stamina reported so far, starting at 0. If calls arrive with 50, 50, 60 and
            /// 55, only 50 and 60 are sent.
            /// </summary>
            static float maxStamina = 0;

            static void Postfix(float stamina, bool flashBar)
            {
                if (stamina > maxStamina)
                {
                    maxStamina = stamina;
                    _ = StatsUploader.Send(new[] { "maxStamina", Lib.getCurrentDay(), stamina.ToString() });
                }
            }
        }

        [HarmonyPatch(typeof(Player), "SetMaxHealth")]
        class Player_SetMaxHealth_Patch
        {
            /// <summary>
            /// Same rule as maxStamina: health values 100, 100, 125, 110 send only 100 and 125.
            /// </summary>
            static float maxHealth = 0;

            static void Postfix(float health, bool flashBar)
            {
                if (health > maxHealth)
                {
                    maxHealth = health;
                    _ = StatsUploader.Send(new[] { "maxHealth", Lib.getCurrentDay(), health.ToString() });
                }
            }
        }

        [HarmonyPatch(typeof(Player), "OnDamaged")]
        class Player_OnDamaged_Patch
        {
            static void Postfix(HitData hit)
            {
                // Both the hit and its attacker are checked before the attacker's names are read,
                // so a null at either step skips the event.
                if (hit == null)
                {
                    return;
                }

                if (hit.GetAttacker() == null)
                {
                    return;
                }

                _ = StatsUploader.Send(new[] { "damage", Lib.getCurrentDay(), hit.GetAttacker().m_name, hit.GetAttacker().GetHoverName(), hit.m_damage.GetTotalDamage().ToString() });
            }
        }

        [HarmonyPatch(typeof(Player), "AddKnownItem")]
        class Player_AddKnownItem_Patch
        {
            /// <summary>
            /// Weapon names already reported. Non-weapons return before this set is checked, so it
            /// only ever holds weapons, and nothing clears it.
            /// </summary>
            static Dictionary<string, bool> items = new Dictionary<string, bool>();

            static void Postfix(ItemDrop.ItemData item)
            {
                if (!item.IsWeapon())
                {
                    return;
                }

                if (items.ContainsKey(item.m_shared.m_name))
                {
                    return;
                }
                items.Add(item.m_shared.m_name, true);

                // Sends the name, the localized name, the damage value from GetDamage, armor, base
                // block power and deflection force, each as text.
                _ = StatsUploader.Send(new[] { "itemWeapon", Lib.getCurrentDay(), item.m_shared.m_name, Localization.instance.Localize(item.m_shared.m_name), item.GetDamage().m_damage.ToString(), item.GetArmor().ToString(), item.GetBaseBlockPower().ToString(), item.GetDeflectionForce().ToString() });
            }
        }

        [HarmonyPatch(typeof(Player), "AddKnownLocationName")]
        class Player_AddKnownLocationName_Patch
        {
            static void Postfix(string label)
            {
                // Sent for every call, with no de-duplication of labels on this side.
                _ = StatsUploader.Send(new[] { "knownLocation", Lib.getCurrentDay(), label });
            }
        }

        [HarmonyPatch(typeof(Player), "OnSkillLevelup")]
        class Player_OnSkillLevelup_Patch
        {
            static void Postfix(Skills.SkillType skill, float level)
            {
                // The event name here is spelled OnSkillLevelup, unlike the lowercase names of the
                // other events; the skill enum is sent by name.
                _ = StatsUploader.Send(new[] { "OnSkillLevelup", Lib.getCurrentDay(), skill.ToString(), level.ToString() });
            }
        }

        [HarmonyPatch(typeof(Player), "SetSleeping")]
        class Player_SetSleeping_Patch
        {
            static void Postfix(bool sleep)
            {
                // Calls with sleep set to false send nothing.
                if (sleep)
                {
                    _ = StatsUploader.Send(new[] { "sleep", Lib.getCurrentDay() });
                }
            }
        }

        [HarmonyPatch(typeof(Player), "AddKnownBiome")]
        class Player_AddKnownBiome_Patch
        {
            static void Postfix(Heightmap.Biome biome)
            {
                // The biome enum is sent by its name, with no check on whether it was reported
                // before.
                _ = StatsUploader.Send(new[] { "biome", Lib.getCurrentDay(), biome.ToString() });
            }
        }

        [HarmonyPatch(typeof(CookingStation), "SpawnItem")]
        class CookingStation_SpawnItem_Patch
        {
            static void Postfix(string name, int slot, Vector3 userPoint)
            {
                // slot and userPoint are accepted but not sent; only the item name goes out.
                _ = StatsUploader.Send(new[] { "cookItem", Lib.getCurrentDay(), name });
            }
        }

        [HarmonyPatch(typeof(Vegvisir), "Interact")]
        class Vegvisir_Interact_Patch
        {
            static void Postfix(Vegvisir __instance, Humanoid character, bool hold, bool alt)
            {
                // Any Player interacting qualifies, not only the local one, unlike the spawn and
                // death patches.
                if (character is Player)
                {
                    _ = StatsUploader.Send(new[] { "vegvisir", Lib.getCurrentDay(), __instance.name });
                }
            }
        }

        [HarmonyPatch(typeof(RandomEvent), "OnStart")]
        class RandomEvent_OnStart_Patch
        {
            static void Postfix(RandomEvent __instance)
            {
                // Only events flagged m_nearBaseOnly are reported, and they go out under the name
                // invasion.
                if (__instance.m_nearBaseOnly)
                {
                    _ = StatsUploader.Send(new[] { "invasion", Lib.getCurrentDay(), __instance.m_name });
                }
            }
        }
    }
}
