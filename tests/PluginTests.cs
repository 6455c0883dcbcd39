/*
 * Drives the game classes as the game would, so that the plug-in's patches fire, then reads back
 * the forms that the fixture's listener collected and checks their fields: p1, p2 and on in order,
 * plus the key k and the time d. All tests share one fixture and the plug-in's static state: the
 * local player, the URL and key settings, and the last update time, which is reached by
 * reflection. Each test first marks the post list, so only its own posts are matched. The posts
 * are not awaited, so every check polls through Sent.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.SharedData.ItemType;

namespace StatsMyGameValheim.Tests
{
    /// <summary>
    /// Drives the game's stand-ins as the game would and checks what the plug-in posts.
    /// </summary>
    public class PluginTests : IClassFixture<PluginFixture>
    {
        private readonly PluginFixture server;

        public PluginTests(PluginFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so this runs once per test and hides
            // every post sent before it started.
            server.Begin();
        }

        /// <summary>
        /// Read anew on each use, because the update test sets the static to null and back.
        /// </summary>
        private static Player Local => Player.m_localPlayer;

        private static void SetLastUpdate(DateTime time)
        {
            // The plus sign names Player_Update_Patch as a type nested in Patches. Setting
            // lastUpdate to DateTime.MinValue makes the next Update look more than a minute late,
            // so it posts.
            typeof(Mod).Assembly.GetType("StatsMyGameValheim.Patches+Player_Update_Patch").GetField("lastUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, time);
        }

        private static HitData Hit(Character attacker, float slash)
        {
            // Only slash is set, so the total damage equals it: Hit(Local, 12) is expected to show
            // up as "12".
            return new HitData { m_attacker = attacker, m_damage = { m_slash = slash } };
        }

        /// <summary>
        /// Checks that exactly one post has exactly these fields, with the key and a UTC time.
        /// </summary>
        private async Task Expect(params string[] fields)
        {
            // Sent matches posts whose first fields equal these, so Single fails on none and on
            // two.
            var post = Assert.Single(await server.Sent(1, fields));
            // The 2 extra are k and d, so any field past the expected ones fails the count.
            Assert.Equal(fields.Length + 2, post.Count);
            Assert.Equal("test-key", post["k"]);
            var time = DateTime.ParseExact(post["d"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Accepts a time up to a minute old and not later than now, both taken in UTC.
            Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void AwakeBindsTheKeyAndPatchesEveryGameMethod()
        {
            // DefaultKey was read before the fixture set "test-key", so this checks the bound
            // default, the empty string.
            Assert.Equal("", server.DefaultKey);
            // Counts the patched methods whose owners include this Harmony id; there must be 20 of
            // them.
            Assert.Equal(20, Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains("example.tracker.valheim")));
        }

        /// <summary>
        /// Each entry pairs an action with the fields its post should start with. The "7" is the
        /// day that the fixture gives EnvMan. The update entry resets lastUpdate so that its Update
        /// posts, and 40 and 60 are the maxima it reads back.
        /// </summary>
        public static TheoryData<Action, string[]> Jobs => new TheoryData<Action, string[]>
        {
            { () => typeof(Game).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Game(), null), new[] { "gamestart" } },
            { () => { Local.SetMaxHealth(40, false); Local.SetMaxStamina(60, false); SetLastUpdate(DateTime.MinValue); Local.Update(); }, new[] { "update", "7", "40", "60" } },
            { () => Local.OnSpawned(), new[] { "spawn", "7" } },
            { () => Local.OnDeath(), new[] { "death", "7" } },
            { () => new Character { m_name = "$enemy_boar" }.Damage(Hit(Local, 12)), new[] { "hit", "7", "$enemy_boar", "$enemy_boar", "12" } },
            { () => { var troll = new Character { m_name = "$enemy_troll", name = "Troll(Clone)", m_faction = Character.Faction.ForestMonsters, m_group = "trolls" }; troll.Damage(Hit(Local, 30)); troll.OnDeath(); }, new[] { "kill", "ForestMonsters", "trolls", "Troll(Clone)", "$enemy_troll", "7" } },
            { () => new Smelter().QueueProcessed("CopperOre"), new[] { "smelter", "7", "CopperOre" } },
            { () => { Local.SetMaxHealth(40, false); Local.SetMaxStamina(60, false); Local.EatFood(new ItemDrop.ItemData { m_shared = { m_name = "$item_honey", m_food = 30, m_foodStamina = 10 } }); }, new[] { "eat", "7", "$item_honey", "$item_honey", "40", "60", "30", "10" } },
            { () => Local.AddTrophy(new ItemDrop.ItemData { m_shared = { m_name = "$item_trophy_deer" } }), new[] { "trophy", "7", "$item_trophy_deer", "$item_trophy_deer" } },
            { () => Local.OnDamaged(Hit(new Character { m_name = "$enemy_greyling" }, 8)), new[] { "damage", "7", "$enemy_greyling", "$enemy_greyling", "8" } },
            { () => Local.AddKnownItem(new ItemDrop.ItemData { m_shared = { m_name = "$item_bow", m_itemType = ItemType.Bow, m_damages = { m_damage = 25 }, m_armor = 3, m_blockPower = 4, m_deflectionForce = 20 } }), new[] { "itemWeapon", "7", "$item_bow", "$item_bow", "25", "3", "4", "20" } },
            { () => Local.AddKnownLocationName("$location_eikthyr"), new[] { "knownLocation", "7", "$location_eikthyr" } },
            { () => Local.OnSkillLevelup(Skills.SkillType.Bows, 3), new[] { "OnSkillLevelup", "7", "Bows", "3" } },
            { () => Local.SetSleeping(true), new[] { "sleep", "7" } },
            { () => Local.AddKnownBiome(Heightmap.Biome.Swamp), new[] { "biome", "7", "Swamp" } },
            { () => new CookingStation().SpawnItem("CookedMeat", 0, new Vector3(1, 0, 2)), new[] { "cookItem", "7", "CookedMeat" } },
            { () => new Vegvisir { name = "Vegvisir_GDKing" }.Interact(Local, false, false), new[] { "vegvisir", "7", "Vegvisir_GDKing" } },
            { () => new RandomEvent { m_name = "army_theelder", m_nearBaseOnly = true }.OnStart(), new[] { "invasion", "7", "army_theelder" } },
        };

        [Theory]
        [MemberData(nameof(Jobs))]
        public async Task EachJobPostsItsFields(Action play, string[] fields)
        {
            play();
            await Expect(fields);
        }

        [Fact]
        public async Task MaxHealthAndStaminaSendOnlyNewHighs()
        {
            var player = new Player();
            // 100 and then 110 are new highs, and 105 is not. So each of stamina and health should
            // post twice.
            foreach (var value in new[] { 100, 110, 105 })
            {
                player.SetMaxStamina(value, false);
                player.SetMaxHealth(value, false);
            }
            await Expect("maxStamina", "7", "100");
            await Expect("maxStamina", "7", "110");
            await Expect("maxHealth", "7", "100");
            await Expect("maxHealth", "7", "110");
            // With no fields given, Sent counts every post since Begin, so a post for 105 would
            // make five.
            Assert.Equal(4, (await server.Sent(4)).Count);
        }

        [Fact]
        public async Task KillCountsOnlyWhenThePlayersHitIsTheLastAttributedOne()
        {
            var taken = new Character { name = "Neck(Clone)" };
            taken.Damage(Hit(Local, 5));
            // The last hit comes from another character, so the neck gives the player no kill.
            taken.Damage(Hit(new Character(), 20));
            taken.OnDeath();

            var killed = new Character { name = "Skeleton(Clone)" };
            killed.Damage(Hit(Local, 5));
            // A hit with no attacker is expected not to take the player's place as the last
            // attacker, so the skeleton counts as the player's kill.
            killed.Damage(Hit(null, 20));
            killed.OnDeath();
            // The second death must not post a second kill.
            killed.OnDeath();

            var other = new Player { name = "Other(Clone)" };
            other.Damage(Hit(Local, 5));
            // A player killed by the local player gives no kill post.
            other.OnDeath();

            // In a kill post, p4 is the object's name, as in the troll entry of Jobs.
            Assert.Equal("Skeleton(Clone)", Assert.Single(await server.Sent(1, "kill"))["p4"]);
        }

        [Fact]
        public async Task TrophiesAndWeaponsAreSentOnceASession()
        {
            var trophy = new ItemDrop.ItemData { m_shared = { m_name = "$item_trophy_boar" } };
            var sword = new ItemDrop.ItemData { m_shared = { m_name = "$item_sword_bronze", m_itemType = ItemType.OneHandedWeapon } };
            Local.AddTrophy(trophy);
            Local.AddTrophy(trophy);
            Local.AddKnownItem(sword);
            Local.AddKnownItem(sword);
            // Wood is a Material, which IsWeapon rejects, so it should send no itemWeapon post.
            Local.AddKnownItem(new ItemDrop.ItemData { m_shared = { m_name = "$item_wood", m_itemType = ItemType.Material } });

            Assert.Single(await server.Sent(1, "trophy"));
            Assert.Equal("$item_sword_bronze", Assert.Single(await server.Sent(1, "itemWeapon"))["p3"]);
        }

        [Fact]
        public async Task EventsWhoseConditionFailsSendNothing()
        {
            // Each call lacks what its event needs. Waking instead of sleeping, a Humanoid that
            // isn't the local player, an event away from bases, hits with no attacker or a null
            // hit, and a player who isn't the local one.
            Local.SetSleeping(false);
            new Vegvisir().Interact(new Humanoid(), false, false);
            new RandomEvent { m_name = "foresttrolls" }.OnStart();
            new Character().Damage(new HitData());
            Local.OnDamaged(new HitData());
            Local.OnDamaged(null);
            var other = new Player();
            other.OnSpawned();
            other.OnDeath();

            Assert.Empty(await server.Sent(0));
        }

        [Fact]
        public async Task UpdateIsSentAtMostOnceAMinuteAndOnlyWithALocalPlayer()
        {
            var player = Local;
            SetLastUpdate(DateTime.MinValue);
            Player.m_localPlayer = null;
            // With m_localPlayer null this Update must not post, though lastUpdate lets it.
            player.Update();
            Player.m_localPlayer = player;
            player.Update();
            // This comes within a minute of the one before, so only one update post is expected.
            player.Update();

            Assert.Single(await server.Sent(1, "update"));
        }

        [Fact]
        public async Task FailedSendsAreQueuedAndSentFirstInOrder()
        {
            // FreePort has just closed this port, so nothing listens there and both sends fail.
            Mod.Url.Value = "http://127.0.0.1:" + PluginFixture.FreePort() + "/api.php";
            await StatsUploader.Send("queued", "first");
            await StatsUploader.Send("queued", "second");
            Mod.Url.Value = server.Url;
            // Nothing may reach the fixture while the URL was dead.
            Assert.Empty(await server.Sent(0));

            // Overlapping sends each post the queue once, in order.
            await Task.WhenAll(StatsUploader.Send("queued", "third"), StatsUploader.Send("queued", "fourth"));
            // The queued two must come before the new ones, each exactly once, though the two
            // sends overlap. p2 holds the second argument of Send.
            Assert.Equal(new[] { "first", "second", "third", "fourth" }, (await server.Sent(4)).Select(post => post["p2"]));
        }
    }
}
