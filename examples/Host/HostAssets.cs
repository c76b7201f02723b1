// The host's part (not the game's code): the asset files that the Unity editor would hold for the game:
// the three Commander assets with their Units, era chain, upgrades, spells and passives, and blank
// placeholder sprites and audio clips. Plain invented numbers that make a playable game.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static holder for the asset graph. Build fills Commanders, SpellKinds and spellKindOf, and
/// HostPrefabs.Build then reads all three through Commanders, SpellKinds and KindOf. Build must
/// therefore run first, and each later run replaces everything a previous run made.
/// </summary>
public static class HostAssets
{
    /// <summary>
    /// CommanderNames, UnitTags and Rotations are all indexed by the same commander index c (0, 1,
    /// 2), so their orders must stay in step.
    /// </summary>
    public static readonly string[] CommanderNames = { "Nature", "Frost", "Fire" };
    public static readonly string[] UnitTags = { "GreenUnit", "BlueUnit", "RedUnit" };
    // Green's start section 0 at z=0, Red's 8 at z=120, Blue's 16 at z=240
    public static readonly int[] Rotations = { 0, 240, 120 };
    // Radius of the marching rows (UnitManager.RenderOrder sorts units between y 35 and 37)
    public const int CommanderPosition = 36;

    /// <summary>
    /// Indexed as unitNames[c][n - 1], so each inner array needs seven entries in unit-number order
    /// to match the seven rows of unitStats.
    /// </summary>
    static readonly string[][] unitNames =
    {
        new[] { "Leaf Knight", "Grove Keeper", "Thorn Archer", "Thorns Guardian", "Toxic Shaman", "Vine Stalker", "Swarm Beast" },
        new[] { "Ice Charger", "Frost Shield", "Snow Archer", "Revive Clergywoman", "Diamond Wizard", "Ice Assassin", "Yeti Pack" },
        new[] { "Spark Warrior", "Ember Dodger", "Flame Archer", "Smolder Ninja", "Storm Bard", "Ash Assassin", "Lava Horde" },
    };

    // unit number 1-7: cost, attack, health, art radius, radar, time between attacks, attack range,
    // lateral charge speed, rotation charge speed, attack upgrade, health upgrade, unlocking era
    static readonly double[][] unitStats =
    {
        new double[] { 20, 10, 100, 0.5, 6, 1.0, 0.5, 1.5, 1.5, 3, 15, 0 },
        new double[] { 25, 7, 160, 0.6, 6, 1.2, 0.5, 1.2, 1.2, 2, 25, 0 },
        new double[] { 30, 9, 70, 0.5, 8, 1.5, 4.0, 1.0, 1.0, 3, 10, 1 },
        new double[] { 35, 4, 80, 0.5, 8, 2.0, 3.0, 1.0, 1.0, 2, 10, 1 },
        new double[] { 40, 5, 80, 0.5, 8, 2.0, 4.0, 1.0, 1.0, 2, 10, 2 },
        new double[] { 45, 16, 90, 0.5, 10, 1.0, 0.5, 2.0, 2.0, 4, 15, 2 },
        new double[] { 60, 18, 220, 0.8, 6, 1.3, 0.6, 1.2, 1.2, 4, 30, 3 },
    };
    /// <summary>
    /// HostPrefabs compares this with unitNumber, so only the third row of each commander gets a
    /// projectile (Thorn Archer, Snow Archer, Flame Archer). That row is also the one with the 4.0
    /// attack range.
    /// </summary>
    public const int RangedUnit = 3; // the archers shoot projectiles

    /// <summary>
    /// Null until Build runs; Build then fills one entry per commander index.
    /// </summary>
    public static Commander[] Commanders;
    // Spell kind name -> the Spell asset its prefab's component holds (shared by the commanders that have it)
    public static Dictionary<string, Spell> SpellKinds = new Dictionary<string, Spell>();

    /// <summary>
    /// Each call makes a new Sprite, so no two assets share one, even when their names match.
    /// </summary>
    public static Sprite NewSprite(string name) { Sprite s = new Sprite(); s.name = name; return s; }
    public static AudioClip NewClip(string name) { AudioClip c = new AudioClip(); c.name = name; return c; }
    /// <summary>
    /// Names are the base name plus an index, so count 3 gives "name 0", "name 1", "name 2"; count
    /// 0 gives an empty array.
    /// </summary>
    public static Sprite[] Sprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = NewSprite(name + " " + i);
        return sprites;
    }

    /// <summary>
    /// Creates the ScriptableObject in memory and names it; the names given here are what Chain
    /// copies into upgradeName.
    /// </summary>
    static T Asset<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    // Builds the assets (not the prefabs: HostPrefabs fills the prefab references in afterwards)
    public static void Build()
    {
        // Both maps are cleared first because Kind keeps the first asset it sees for each kind.
        // Without the clear, a second Build would leave SpellKinds pointing at the previous run's
        // Spell assets.
        SpellKinds.Clear();
        spellKindOf.Clear();
        Commanders = new Commander[3];
        // Builds the three commanders with identical commander stats; they differ only in
        // rotation, names, spells and passives.
        for (int c = 0; c < 3; c++)
        {
            Commander commander = Asset<Commander>(CommanderNames[c] + " Commander");
            commander.commanderRotation = Rotations[c];
            commander.commanderPosition = CommanderPosition;
            commander.attackDamage = 20;
            commander.startingHealth = 1500;
            commander.artRadius = 1.0f;
            commander.radarRange = 7f;
            commander.timeBetweenAttacks = 1.0f;
            commander.attackRange = 5f;

            commander.commanderUnits = new Unit[7];
            for (int n = 1; n <= 7; n++)
            {
                // Row n - 1 holds unit n's stats in the column order the comment above describes.
                // The casts truncate, so integer fields take the whole part, e.g. row 1 gives
                // unitCost 20 and attackDamage 10.
                double[] s = unitStats[n - 1];
                Unit unit = Asset<Unit>(unitNames[c][n - 1]);
                unit.unitNumber = n;
                unit.artwork = NewSprite(unit.name);
                unit.unitCost = (int)s[0];
                unit.attackDamage = (int)s[1];
                unit.startingHealth = (int)s[2];
                unit.artRadius = (float)s[3];
                unit.radarRange = (float)s[4];
                unit.timeBetweenAttacks = (float)s[5];
                unit.attackRange = (float)s[6];
                unit.lateralChargeSpeed = (float)s[7];
                unit.rotationChargeSpeed = (float)s[8];
                unit.attackUpgradeAmount = (int)s[9];
                unit.healthUpgradeAmount = (int)s[10];
                unit.unlockEra = (int)s[11];
                commander.commanderUnits[n - 1] = unit;
            }

            // The sentry takes unitNumber 0, apart from the seven units numbered 1 to 7. It gets
            // no cost or unlock era, so those keep their defaults.
            Unit sentry = Asset<Unit>(CommanderNames[c] + " Sentry");
            sentry.unitNumber = 0;
            sentry.artwork = NewSprite(sentry.name);
            sentry.attackDamage = 12;
            sentry.startingHealth = 500;
            sentry.artRadius = 0.8f;
            sentry.radarRange = 6f;
            sentry.timeBetweenAttacks = 1.2f;
            sentry.attackRange = 4f;
            sentry.attackUpgradeAmount = 3;
            sentry.healthUpgradeAmount = 50;
            commander.commanderSentry = sentry;

            // commander.era holds the head of the chain, Era 1; later eras are reached through
            // chainUpgrade.
            commander.era = EraChain(CommanderNames[c]);
            // Ids 100 to 500 keep general upgrades apart from unit upgrades (1 to 7) and eras (0).
            // With the default step of 1, Attack's three levels unlock at eras 0, 1 and 2, and
            // Sentry's two levels at eras 1 and 2.
            commander.generalUpgrades = new[]
            {
                Chain("Attack", 100, new[] { 100, 200, 300 }, new[] { 10f, 15f, 20f }, 0, "Units deal more damage."),
                Chain("Defense", 200, new[] { 100, 200, 300 }, new[] { 10f, 15f, 20f }, 0, "Claimed terrain is defended longer."),
                Chain("Health", 300, new[] { 100, 200, 300 }, new[] { 10f, 15f, 20f }, 0, "Units have more health."),
                Chain("Income", 400, new[] { 150, 250, 400 }, new[] { 15f, 20f, 25f }, 0, "More resources every second."),
                Chain("Sentry", 500, new[] { 150, 300 }, new[] { 15f, 20f }, 1, "Stronger sentries."),
            };
            commander.unitUpgrades = new Upgrade[7];
            for (int n = 1; n <= 7; n++)
            {
                Unit unit = commander.commanderUnits[n - 1];
                int era = unit.unlockEra;
                // Cost and unlock follow the unit. Unit 3 (unlock era 1) costs 140 then 280 and
                // unlocks at eras 1 and 2. Unit 7 (era 3) gets step 0, so both its levels unlock
                // at era 3.
                commander.unitUpgrades[n - 1] = Chain(unit.name, n, new[] { 80 + 20 * n, 160 + 40 * n }, new[] { 15f, 20f }, era,
                    "Improves the " + unit.name + "'s special ability.", era < 3 ? 1 : 0);
            }

            // Spells and passives are built per commander, so no commander shares a Spell asset
            // with another, except through a shared prefab of the same kind.
            commander.commanderSpells = Spells(c);
            commander.commanderPassives = Passives(c);
            Commanders[c] = commander;
        }
    }

    /// <summary>
    /// Builds the four eras from last to first, so each one can point at the next one already made.
    /// Era 4 ends the chain: it costs nothing, takes no time and has no chainUpgrade. Every era has
    /// upgradeId 0 and unlockLevel equal to its zero-based level.
    /// </summary>
    static Upgrade EraChain(string commander)
    {
        int[] cost = { 150, 300, 450 };
        float[] time = { 15f, 20f, 25f };
        Upgrade next = null;
        for (int level = 3; level >= 0; level--)
        {
            Upgrade era = Asset<Upgrade>(commander + " Era " + (level + 1));
            era.upgradeName = "Era " + (level + 1);
            era.description = level < 3 ? "Advance to the next era: new units, spells and upgrades." : "The last era.";
            era.artwork = NewSprite(era.name);
            era.upgradeId = 0;
            era.unlockLevel = level;
            era.upgradeCost = level < 3 ? cost[level] : 0;
            era.upgradeTime = level < 3 ? time[level] : 0;
            era.chainUpgrade = next;
            next = era;
        }
        return next;
    }

    // An upgrade and its chained levels; level i unlocks at era firstEra + i * eraStep
    static Upgrade Chain(string name, int id, int[] cost, float[] time, int firstEra, string description, int eraStep = 1)
    {
        // Walks from the last level back to the first, linking each to the next, and returns level
        // I, the head of the chain.
        Upgrade next = null;
        for (int level = cost.Length - 1; level >= 0; level--)
        {
            // The suffix repeats 'I' level + 1 times, so a three-level Attack chain is "Attack I",
            // "Attack II", "Attack III".
            Upgrade upgrade = Asset<Upgrade>(name + " " + new string('I', level + 1));
            upgrade.upgradeName = upgrade.name;
            upgrade.description = description;
            upgrade.artwork = NewSprite(upgrade.name);
            upgrade.upgradeId = id;
            // The minimum caps unlock eras at 3, the last era index. For example, Sentry's second
            // level is 1 + 1 * 1 = 2, below the cap.
            upgrade.unlockLevel = System.Math.Min(3, firstEra + level * eraStep);
            upgrade.upgradeCost = cost[level];
            upgrade.upgradeTime = time[level];
            upgrade.chainUpgrade = next;
            next = upgrade;
        }
        return next;
    }

    /// <summary>
    /// The optional flags all default to false, so each caller sets only the sections its spell may
    /// target.
    /// </summary>
    static Spell NewSpell(string name, string description, int era, float cooldown, float duration,
        bool all = false, bool claimed = false, bool adjacent = false, bool yellow = false, bool green = false, bool blue = false, bool red = false)
    {
        Spell spell = Asset<Spell>(name);
        spell.spellName = name;
        spell.description = description;
        spell.artwork = NewSprite(name);
        spell.unlockEra = era;
        spell.spellCooldown = cooldown;
        spell.spellDurationOrRate = duration;
        spell.castOnAll = all;
        spell.castOnClaimed = claimed;
        spell.castOnAdjacent = adjacent;
        spell.castOnYellow = yellow;
        spell.castOnGreen = green;
        spell.castOnBlue = blue;
        spell.castOnRed = red;
        return spell;
    }

    // A spell with a prefab: the first asset of a kind is the one its prefab's component reads
    static Spell Kind(Spell spell, string kind)
    {
        // Only the first asset of each kind is kept. Tornado is registered by Nature (c = 0)
        // before Frost, so the shared Tornado prefab's component reads Nature's asset. For the
        // same reason, Sandstorm goes to Frost and Quicksand to Nature.
        if (!SpellKinds.ContainsKey(kind)) SpellKinds.Add(kind, spell);
        // Unlike SpellKinds, this maps every asset of the kind, so HostPrefabs can point each
        // commander's own asset at the shared prefab.
        spellKindOf[spell] = kind;
        return spell;
    }

    /// <summary>
    /// Reset by Build with SpellKinds; read only through KindOf.
    /// </summary>
    static Dictionary<Spell, string> spellKindOf = new Dictionary<Spell, string>();

    // The spell kind (prefab and component name) of a Spell asset; null for the terrain claim, which has no prefab
    public static string KindOf(Spell spell)
    {
        // The claim spell never goes through Kind, so it is the one spell that returns null here.
        return spellKindOf.TryGetValue(spell, out string kind) ? kind : null;
    }

    // Five mandatory spells (the adjacent-cast terrain claim first), then the optional ones
    static Spell[] Spells(int c)
    {
        // Created fresh for each commander, so each one holds its own claim asset at index 0.
        Spell claim = NewSpell("Claim Terrain", "Claim a section next to your terrain.", 0, 4f, 0f, adjacent: true);
        // Any index other than 0 or 1 takes the default branch and gets Fire's spells.
        switch (c)
        {
            case 0:
                return new[]
                {
                    claim,
                    Kind(NewSpell("Flourish", "Your terrain flourishes: defended, units heal.", 0, 25f, 15f, claimed: true), "Flourish"),
                    Kind(NewSpell("Entangle", "Roots stun the enemies on a section.", 1, 30f, 5f, all: true), "Entangle"),
                    Kind(NewSpell("Sprout", "Hurts Frost, heals Nature, then the section turns green.", 2, 35f, 3f, yellow: true, blue: true), "Sprout"),
                    Kind(NewSpell("Bloom", "Your terrain blooms.", 3, 30f, 15f, claimed: true), "Bloom"),
                    Kind(NewSpell("Tornado", "An enemy section turns to desert.", 2, 45f, 6f, blue: true, red: true), "Tornado"),
                    Kind(NewSpell("Quicksand", "The desert swallows a unit every second.", 3, 45f, 8f, yellow: true), "Quicksand"),
                };
            case 1:
                return new[]
                {
                    claim,
                    Kind(NewSpell("Chill", "Your terrain chills the enemies on it.", 0, 25f, 15f, claimed: true), "Chill"),
                    Kind(NewSpell("Freezing Rain", "Freezing rain falls on a section.", 1, 35f, 12f, all: true), "FreezingRain"),
                    Kind(NewSpell("Avalanche", "Hits every non-Frost unit on a section.", 2, 35f, 2f, all: true), "Avalanche"),
                    Kind(NewSpell("Blizzard", "A blizzard over a section.", 3, 40f, 12f, all: true), "Blizzard"),
                    Kind(NewSpell("Sandstorm", "A sandstorm on the desert.", 2, 45f, 10f, yellow: true), "Sandstorm"),
                    Kind(NewSpell("Tornado", "An enemy section turns to desert.", 2, 45f, 6f, green: true, red: true), "Tornado"),
                };
            // Fire's branch, which also serves as the fallback for any other index.
            default:
                return new[]
                {
                    claim,
                    Kind(NewSpell("Blaze", "Your terrain blazes.", 0, 25f, 15f, claimed: true), "Blaze"),
                    Kind(NewSpell("Fireball", "Hits every non-Fire unit on a section.", 1, 30f, 2f, all: true), "Fireball"),
                    Kind(NewSpell("Smoke Screen", "Fire units on your terrain dodge.", 2, 30f, 12f, claimed: true), "SmokeScreen"),
                    Kind(NewSpell("Wildfire", "A section burns and turns red.", 3, 40f, 4f, yellow: true, green: true), "Wildfire"),
                    Kind(NewSpell("Sandstorm", "A sandstorm on the desert.", 2, 45f, 10f, yellow: true), "Sandstorm"),
                    Kind(NewSpell("Quicksand", "The desert swallows a unit every second.", 3, 45f, 8f, yellow: true), "Quicksand"),
                };
        }
    }

    static Passive NewPassive(string code)
    {
        string name = "", description = "";
        // Each of the six known codes sets its own display name and description.
        switch (code)
        {
            case "spellCooldown": name = "Quick Casting"; description = "Spells cool down 25% faster."; break;
            case "capturePointBoost": name = "Land Baron"; description = "Capture points give 50% more income."; break;
            case "upgradeCost": name = "Thrifty Research"; description = "Upgrades cost 10% less."; break;
            case "unitCost": name = "Bulk Recruiting"; description = "Units cost 10% less."; break;
            case "upgradeSpeed": name = "Fast Research"; description = "Upgrades research five times faster."; break;
            case "unitRefund": name = "Full Refund"; description = "Sold units refund their full cost."; break;
        }
        // The asset is named after the display name, while code keeps the key string.
        Passive passive = Asset<Passive>(name);
        passive.passiveName = name;
        passive.description = description;
        passive.artwork = NewSprite(name);
        passive.code = code;
        return passive;
    }

    // Three mandatory passives, then the optional ones
    static Passive[] Passives(int c)
    {
        // Each row lists all six codes in a different order, so the first three, the mandatory
        // ones, differ per commander. Nature's, for example, are unitCost, capturePointBoost and
        // upgradeSpeed.
        string[][] codes =
        {
            new[] { "unitCost", "capturePointBoost", "upgradeSpeed", "spellCooldown", "unitRefund", "upgradeCost" },
            new[] { "spellCooldown", "upgradeCost", "unitRefund", "unitCost", "capturePointBoost", "upgradeSpeed" },
            new[] { "upgradeSpeed", "unitRefund", "spellCooldown", "upgradeCost", "unitCost", "capturePointBoost" },
        };
        // Each call makes new Passive assets, so commanders never share one.
        Passive[] passives = new Passive[codes[c].Length];
        for (int i = 0; i < passives.Length; i++) passives[i] = NewPassive(codes[c][i]);
        return passives;
    }
}
