using System;
using System.Reflection;
using System.Threading;
using StatsMyGameValheim;
using UnityEngine;
using ItemType = ItemDrop.ItemData.SharedData.ItemType;

/// <summary>
/// The start: does the mod loader's part and the game's part, and nothing more. Arguments: the
/// address that the events are posted to, and the key.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        // The loader creates the plug-in and the engine calls its Awake.
        var mod = new Mod();
        typeof(Mod).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mod, null);
        Mod.Url.Value = args[0];
        Mod.Key.Value = args[1];

        EnvMan.instance = new EnvMan { m_day = 1 };
        Localization.instance = new Localization();
        typeof(Game).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Game(), null);

        var player = new Player { m_name = "Viking", name = "Player(Clone)" };
        Player.m_localPlayer = player;
        player.OnSpawned();
        player.SetMaxHealth(25, false);
        player.SetMaxStamina(50, false);

        // The player kills a boar.
        var boar = new Character { m_name = "$enemy_boar", name = "Boar(Clone)", m_faction = Character.Faction.AnimalsVeg };
        boar.Damage(new HitData { m_attacker = player, m_damage = { m_slash = 12 } });
        boar.OnDeath();

        // The player hits a neck, but a greyling deals the last hit: no kill for the player.
        var neck = new Character { m_name = "$enemy_neck", name = "Neck(Clone)", m_faction = Character.Faction.AnimalsVeg };
        var greyling = new Character { m_name = "$enemy_greyling", name = "Greyling(Clone)", m_faction = Character.Faction.ForestMonsters };
        neck.Damage(new HitData { m_attacker = player, m_damage = { m_pierce = 5 } });
        neck.Damage(new HitData { m_attacker = greyling, m_damage = { m_blunt = 20 } });
        neck.OnDeath();

        EnvMan.instance.m_day = 2;
        player.EatFood(new ItemDrop.ItemData { m_shared = { m_name = "$item_cookedmeat", m_itemType = ItemType.Consumable, m_food = 30, m_foodStamina = 10 } });
        var trophy = new ItemDrop.ItemData { m_shared = { m_name = "$item_trophy_boar", m_itemType = ItemType.Trophy } };
        player.AddTrophy(trophy);
        player.AddTrophy(trophy);
        player.AddKnownItem(new ItemDrop.ItemData { m_shared = { m_name = "$item_axe_flint", m_itemType = ItemType.OneHandedWeapon, m_damages = { m_slash = 20 }, m_blockPower = 4, m_deflectionForce = 20 } });
        player.AddKnownItem(new ItemDrop.ItemData { m_shared = { m_name = "$item_wood", m_itemType = ItemType.Material } });
        player.AddKnownLocationName("$location_eikthyr");
        player.OnSkillLevelup(Skills.SkillType.Axes, 2);
        player.SetSleeping(true);
        player.SetSleeping(false);

        EnvMan.instance.m_day = 3;
        player.AddKnownBiome(Heightmap.Biome.BlackForest);
        new CookingStation().SpawnItem("CookedMeat", 0, new Vector3(1, 0, 2));
        new Smelter().QueueProcessed("CopperOre");
        new Vegvisir { name = "Vegvisir_Eikthyr" }.Interact(player, false, false);
        new RandomEvent { m_name = "army_eikthyr", m_nearBaseOnly = true }.OnStart();
        new RandomEvent { m_name = "foresttrolls", m_nearBaseOnly = false }.OnStart();
        player.OnDamaged(new HitData { m_attacker = greyling, m_damage = { m_blunt = 8 } });
        player.OnDeath();

        // The game calls Update every frame; just over a minute of it sends one update.
        var end = DateTime.Now.AddSeconds(62);
        while (DateTime.Now < end)
        {
            player.Update();
            Thread.Sleep(50);
        }

        // The posts are not awaited: give the last ones a moment.
        Thread.Sleep(2000);
    }
}
