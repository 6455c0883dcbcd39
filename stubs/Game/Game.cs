// Stand-in for the game's own classes, which can't be had here: only what the plug-in reads and
// the methods that its patches watch. The game would run those methods; here their bodies are
// empty, but for the values that the plug-in reads back.
using UnityEngine;

public class Game
{
    private void Start()
    {
    }
}

public class EnvMan
{
    public static EnvMan instance;

    // Set by the host as the days go by.
    public int m_day;

    private int GetCurrentDay()
    {
        return m_day;
    }
}

public class Localization
{
    public static Localization instance;

    // There are no translations here, so the text is returned as it is.
    public string Localize(string text)
    {
        return text;
    }
}

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Boss
    }

    public string m_name;
    public Faction m_faction;
    public string m_group = "";

    public Faction GetFaction()
    {
        return m_faction;
    }

    public string GetGroup()
    {
        return m_group;
    }

    public string GetHoverName()
    {
        return Localization.instance.Localize(m_name);
    }

    public bool IsPlayer()
    {
        return this is Player;
    }

    /// <summary>
    /// In the game a hit lowers the target's health and can kill it; this stub's Damage changes
    /// nothing, so a death happens only when the host calls OnDeath itself.
    /// </summary>
    public void Damage(HitData hit)
    {
    }

    public virtual void OnDeath()
    {
    }
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private float m_maxHealth;
    private float m_maxStamina;

    public void Update()
    {
    }

    public void OnSpawned()
    {
    }

    public override void OnDeath()
    {
        base.OnDeath();
    }

    public float GetMaxHealth()
    {
        return m_maxHealth;
    }

    public float GetMaxStamina()
    {
        return m_maxStamina;
    }

    public void SetMaxHealth(float health, bool flashBar)
    {
        m_maxHealth = health;
    }

    public void SetMaxStamina(float stamina, bool flashBar)
    {
        m_maxStamina = stamina;
    }

    public void EatFood(ItemDrop.ItemData item)
    {
    }

    public void AddTrophy(ItemDrop.ItemData item)
    {
    }

    public void OnDamaged(HitData hit)
    {
    }

    public void AddKnownItem(ItemDrop.ItemData item)
    {
    }

    public void AddKnownLocationName(string label)
    {
    }

    public void OnSkillLevelup(Skills.SkillType skill, float level)
    {
    }

    public void SetSleeping(bool sleep)
    {
    }

    public void AddKnownBiome(Heightmap.Biome biome)
    {
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_fire;

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_fire;
        }
    }

    public DamageTypes m_damage;

    // Set by the host: the character that dealt the hit, or null.
    public Character m_attacker;

    public Character GetAttacker()
    {
        return m_attacker;
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public enum ItemType
            {
                Material,
                Consumable,
                OneHandedWeapon,
                TwoHandedWeapon,
                Bow,
                Shield,
                Trophy
            }

            public string m_name;
            public float m_food;
            public float m_foodStamina;
            public ItemType m_itemType;
            public HitData.DamageTypes m_damages;
            public float m_armor;
            public float m_blockPower;
            public float m_deflectionForce;
        }

        public SharedData m_shared = new SharedData();

        public bool IsWeapon()
        {
            return m_shared.m_itemType == SharedData.ItemType.OneHandedWeapon
                || m_shared.m_itemType == SharedData.ItemType.TwoHandedWeapon
                || m_shared.m_itemType == SharedData.ItemType.Bow;
        }

        public HitData.DamageTypes GetDamage()
        {
            return m_shared.m_damages;
        }

        public float GetArmor()
        {
            return m_shared.m_armor;
        }

        public float GetBaseBlockPower()
        {
            return m_shared.m_blockPower;
        }

        public float GetDeflectionForce()
        {
            return m_shared.m_deflectionForce;
        }
    }
}

public class Skills
{
    public enum SkillType
    {
        Swords,
        Axes,
        Bows,
        Run,
        Jump
    }
}

public class Heightmap
{
    public enum Biome
    {
        Meadows,
        BlackForest,
        Swamp,
        Mountain,
        Plains
    }
}

public class Smelter : MonoBehaviour
{
    public void QueueProcessed(string ore)
    {
    }
}

public class CookingStation : MonoBehaviour
{
    public void SpawnItem(string name, int slot, Vector3 userPoint)
    {
    }
}

public class Vegvisir : MonoBehaviour
{
    public void Interact(Humanoid character, bool hold, bool alt)
    {
    }
}

public class RandomEvent
{
    public string m_name;
    public bool m_nearBaseOnly;

    public void OnStart()
    {
    }
}
