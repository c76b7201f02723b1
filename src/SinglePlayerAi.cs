using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays every commander that is not the human's: it claims terrain, buys units into the wave
/// arrays and researches upgrades, all per commander index c (0 Green, 1 Blue, 2 Red).
/// </summary>
public class SinglePlayerAi : MonoBehaviour
{
    // Difficulty tables: 0 easy, 1 normal, 2 hard.
    private readonly int[] thinkSteps = { 150, 75, 30 };
    /// <summary>
    /// The wave arrays have 15 slots, so no value here may exceed 15.
    /// </summary>
    private readonly int[] maxUnitsPerSide = { 5, 10, 15 };
    private readonly int[] armyBeforeResearch = { 8, 6, 4 };
    /// <summary>
    /// Multiplies the claim cooldown, so easy waits twice as long as hard.
    /// </summary>
    private readonly FInt[] claimDelay = { FInt._2, FInt._1p5, FInt._1 };

    private readonly Enums.Tag[] tags = { Enums.Tag.Green, Enums.Tag.Blue, Enums.Tag.Red };
    /// <summary>
    /// Each commander's first claim. These match HostAssets.Rotations, with section 8 at z=120 and
    /// section 16 at z=240.
    /// </summary>
    private readonly int[] startSections = { 0, 16, 8 };

    private PhotonPlayerManager photonPlayerManager;
    private PhotonPlayerSpells photonPlayerSpells;
    private GameManager gameManager;
    private ResourceTracker resourceTracker;
    private UpgradeTracker upgradeTracker;
    private TerrainManager terrainManager;

    private bool initialized = false;
    private int difficulty;

    /// <summary>
    /// Handed to photonPlayerManager by reference in Initialize, so a purchase written here is the
    /// manager's wave.
    /// </summary>
    private Unit[][] rightWaves = new Unit[3][];
    private Unit[][] leftWaves = new Unit[3][];
    private int[] purchases = new int[3];

    private int[] era = new int[3];
    private Upgrade[] eraUpgrade = new Upgrade[3];
    private List<Upgrade>[] offeredUpgrades = new List<Upgrade>[3];
    private int[] upgradesSinceEra = new int[3];
    private Upgrade[] research = new Upgrade[3];
    private FInt[] researchTime = new FInt[3];

    private Spell[] terrainSpell = new Spell[3];
    private FInt[] claimTime = new FInt[3];

    private void Awake()
    {
        photonPlayerManager = GetComponent<PhotonPlayerManager>();
        photonPlayerSpells = GetComponent<PhotonPlayerSpells>();
        gameManager = GameObject.Find("/GameManager").GetComponent<GameManager>();
        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
    }

    // Called once per game step in single player.
    public void SinglePlayerStuff(long loopCount)
    {
        // Deferred to the first step because it reads photonPlayerManager.commander, which must be
        // filled by then.
        if (!initialized)
        {
            Initialize();
        }

        for (int c = 0; c < 3; c++)
        {
            if (!IsAi(c) || IsDead(c))
            {
                continue;
            }

            UpdateResearch(c);

            // A claim is tried only once the cooldown has run out, and never during the tutorial.
            if (claimTime[c] > FInt._0)
            {
                claimTime[c] -= FInt.TIME_STEP;
            }
            else if (!CrossSceneStaticInfo.tutorialInProgress)
            {
                ClaimTerrain(c);
            }

            // The offset staggers the commanders. On normal (75), Green spends at loop 0, 75, ...,
            // Blue at 65, 140, ... and Red at 55, 130, ...
            if ((loopCount + c * 10) % thinkSteps[difficulty] == 0)
            {
                Spend(c);
            }
        }
    }

    private void Initialize()
    {
        initialized = true;
        // Clamped so an out-of-range setting still indexes the tables.
        difficulty = System.Math.Clamp(CrossSceneStaticInfo.singlePlayerDifficulty, 0, 2);

        for (int c = 0; c < 3; c++)
        {
            // The human's arrays stay null; the step loop skips that commander unless it is AI.
            if (!IsAi(c))
            {
                continue;
            }

            Commander commander = photonPlayerManager.commander[c];

            rightWaves[c] = new Unit[15];
            leftWaves[c] = new Unit[15];
            eraUpgrade[c] = commander.era;
            offeredUpgrades[c] = new List<Upgrade>(commander.generalUpgrades);
            offeredUpgrades[c].AddRange(commander.unitUpgrades);
            claimTime[c] = FInt._0;

            for (int i = 0; i < commander.commanderSpells.Length; i++)
            {
                // If no spell casts on adjacent sections, terrainSpell stays null and the
                // commander never claims.
                if (commander.commanderSpells[i].castOnAdjacent)
                {
                    terrainSpell[c] = commander.commanderSpells[i];
                    break;
                }
            }

            switch (c)
            {
                case 0:
                    photonPlayerManager.GreenRight = rightWaves[c];
                    photonPlayerManager.GreenLeft = leftWaves[c];
                    break;
                case 1:
                    photonPlayerManager.BlueRight = rightWaves[c];
                    photonPlayerManager.BlueLeft = leftWaves[c];
                    break;
                case 2:
                    photonPlayerManager.RedRight = rightWaves[c];
                    photonPlayerManager.RedLeft = leftWaves[c];
                    break;
            }
        }
    }

    private bool IsAi(int c)
    {
        // In a full AI battle all three are AI, the human's pick included.
        return c != CrossSceneStaticInfo.CommanderSelection || CrossSceneStaticInfo.fullAiBattle;
    }

    private bool IsDead(int c)
    {
        switch (c)
        {
            case 0:
                return gameManager.greenDeath;
            case 1:
                return gameManager.blueDeath;
            default:
                return gameManager.redDeath;
        }
    }

    // Build the army up to a size that grows with the era, then research (saving up for it), else more or better units.
    private void Spend(int c)
    {
        // E.g. normal at era 2 gives min(6 + 4, 20) = 10 units. The cap is both sides full.
        int desiredArmy = System.Math.Min(armyBeforeResearch[difficulty] + 2 * era[c], 2 * maxUnitsPerSide[difficulty]);

        if (CountUnits(c) < desiredArmy)
        {
            BuyUnit(c);
            return;
        }

        if (research[c] == null)
        {
            Upgrade next = NextResearch(c);

            if (next != null)
            {
                // Returns even when StartResearch could not pay, so income is saved for the
                // research instead of going to units.
                StartResearch(c, next);
                return;
            }
        }

        BuyUnit(c);
    }

    private void BuyUnit(int c)
    {
        Unit[] units = photonPlayerManager.commander[c].commanderUnits;
        List<Unit> unlocked = new List<Unit>();
        Unit best = null;

        for (int i = 0; i < units.Length; i++)
        {
            if (units[i].unlockEra <= era[c])
            {
                unlocked.Add(units[i]);

                if (best == null || units[i].unitCost > best.unitCost)
                {
                    best = units[i];
                }
            }
        }

        if (unlocked.Count == 0)
        {
            return;
        }

        // Purchases alternate right and left and cycle through the unlocked units. purchases only
        // grows on a successful buy, so a refused buy is retried on the same side with the same
        // unit.
        Unit[] wave = purchases[c] % 2 == 0 ? rightWaves[c] : leftWaves[c];
        Unit unit = unlocked[purchases[c] % unlocked.Count];
        int slot = System.Array.IndexOf(wave, null);

        // A free slot past the difficulty's limit counts as full. In that case every slot below
        // the limit is filled, so wave[i] is never null in the loop.
        if (slot < 0 || slot >= maxUnitsPerSide[difficulty])
        {
            // Full: replace the cheapest unit with the best unlocked one.
            slot = 0;
            for (int i = 1; i < maxUnitsPerSide[difficulty]; i++)
            {
                if (wave[i].unitCost < wave[slot].unitCost)
                {
                    slot = i;
                }
            }

            unit = best;

            // Nothing is bought when the cheapest unit already costs as much as the best unlocked
            // one. The replaced unit is not refunded.
            if (wave[slot].unitCost >= unit.unitCost)
            {
                return;
            }
        }

        FInt unitCost = FInt.Create(unit.unitCost);

        if (upgradeTracker.GetUnitCostPassive(c))
        {
            unitCost = unitCost * CrossSceneStaticInfo.unitCostPassive;
        }

        if (resourceTracker.GetResourceAmount(c) < unitCost)
        {
            return;
        }

        resourceTracker.RemoveResourceAmount(c, unitCost);
        wave[slot] = unit;
        purchases[c]++;
    }

    private int CountUnits(int c)
    {
        int count = 0;

        for (int i = 0; i < 15; i++)
        {
            if (rightWaves[c][i] != null)
            {
                count++;
            }
            if (leftWaves[c][i] != null)
            {
                count++;
            }
        }

        return count;
    }

    private bool IsDeployed(int c, int unitNumber)
    {
        for (int i = 0; i < 15; i++)
        {
            if ((rightWaves[c][i] != null && rightWaves[c][i].unitNumber == unitNumber) || (leftWaves[c][i] != null && leftWaves[c][i].unitNumber == unitNumber))
            {
                return true;
            }
        }

        return false;
    }

    // The era after every two upgrades (or when no upgrade is available), upgrades of undeployed units skipped.
    private Upgrade NextResearch(int c)
    {
        Upgrade upgrade = null;

        for (int i = 0; i < offeredUpgrades[c].Count; i++)
        {
            Upgrade offered = offeredUpgrades[c][i];

            // List order decides: the first unlocked entry wins. General upgrades (id 100 or more)
            // always qualify; unit upgrades qualify only while that unit is in a wave.
            if (offered.unlockLevel <= era[c] && (offered.upgradeId >= 100 || IsDeployed(c, offered.upgradeId)))
            {
                upgrade = offered;
                break;
            }
        }

        // An era comes after two other upgrades, or when none qualify. Once Era 4 is reached its
        // chain is empty, so no era is offered again.
        if (eraUpgrade[c].chainUpgrade != null && (upgrade == null || upgradesSinceEra[c] >= 2))
        {
            return eraUpgrade[c];
        }

        return upgrade;
    }

    private void StartResearch(int c, Upgrade upgrade)
    {
        // Paid in full when research starts, after any passive discount.
        FInt upgradeCost = FInt.Create(upgrade.upgradeCost);

        if (upgradeTracker.GetUpgradeCostPassive(c))
        {
            upgradeCost = upgradeCost * CrossSceneStaticInfo.upgradeCostPassive;
        }

        if (resourceTracker.GetResourceAmount(c) < upgradeCost)
        {
            return;
        }

        resourceTracker.RemoveResourceAmount(c, upgradeCost);

        researchTime[c] = FInt.Create(upgrade.upgradeTime);

        if (upgradeTracker.GetUpgradeSpeedPassive(c))
        {
            researchTime[c] = researchTime[c] * CrossSceneStaticInfo.upgradeSpeedPassive;
        }

        research[c] = upgrade;
    }

    private void UpdateResearch(int c)
    {
        if (research[c] == null)
        {
            return;
        }

        // Counts down one step per game step; the result lands on the step after the timer reaches
        // zero.
        if (researchTime[c] > FInt._0)
        {
            researchTime[c] -= FInt.TIME_STEP;
            return;
        }

        Upgrade upgrade = research[c];
        research[c] = null;

        if (upgrade == eraUpgrade[c])
        {
            // Queued as id 0, and era becomes the new level's unlockLevel: finishing Era 1 sets
            // eraUpgrade to Era 2 and era to 1. NextResearch only offers an era that has a next
            // level, so chainUpgrade is not null here.
            QueueUpgrade(c, 0);
            eraUpgrade[c] = upgrade.chainUpgrade;
            era[c] = eraUpgrade[c].unlockLevel;
            upgradesSinceEra[c] = 0;
        }
        else
        {
            QueueUpgrade(c, upgrade.upgradeId);
            // The upgrade came from this list, and nothing else changes the list while research
            // runs, so the index is found. The next level takes the same place, which keeps the
            // list order.
            int index = offeredUpgrades[c].IndexOf(upgrade);

            if (upgrade.chainUpgrade != null)
            {
                offeredUpgrades[c][index] = upgrade.chainUpgrade;
            }
            else
            {
                offeredUpgrades[c].RemoveAt(index);
            }

            upgradesSinceEra[c]++;
        }
    }

    // Same path as a turn's upgrade ids: applied two turns on.
    private void QueueUpgrade(int c, int upgradeId)
    {
        // The key is "c_id", e.g. "1_100" for Blue's first Attack level.
        upgradeTracker.pendingUpgrades.Add(new System.Tuple<long, string>(photonPlayerManager.gameTurn + 2, c + "_" + upgradeId));
    }

    // Claims the claimable section nearest its start, by the adjacent-cast spell's rules and cooldown.
    private void ClaimTerrain(int c)
    {
        Spell spell = terrainSpell[c];

        if (spell == null || spell.unlockEra > era[c])
        {
            return;
        }

        int sectionCount = terrainManager.terrainSections.Length;
        int section = -1;
        // Starting above any ring distance lets any claimable section win. The strict less-than
        // keeps the lower index on a tie.
        int bestDistance = sectionCount;

        for (int i = 0; i < sectionCount; i++)
        {
            int distance = System.Math.Abs(i - startSections[c]);
            // This is the distance around the ring: with 24 sections, start 16 and section 2 are
            // min(14, 10) = 10 apart.
            distance = System.Math.Min(distance, sectionCount - distance);

            if (distance < bestDistance && CanClaim(c, i))
            {
                section = i;
                bestDistance = distance;
            }
        }

        if (section < 0)
        {
            return;
        }

        GameTurnTerrain gameTurnTerrain = new GameTurnTerrain();
        gameTurnTerrain.tagCheck = tags[c];
        gameTurnTerrain.secNum = section;
        photonPlayerSpells.pendingTerrain.Add(new System.Tuple<long, GameTurnTerrain>(photonPlayerManager.gameTurn + 2, gameTurnTerrain));

        claimTime[c] = FInt.Create(spell.spellCooldown);

        if (upgradeTracker.GetSpellCooldownPassive(c))
        {
            claimTime[c] = claimTime[c] * CrossSceneStaticInfo.spellCooldownPassive;
        }

        // E.g. the 4 s claim on easy, without the passive, waits 8 s.
        claimTime[c] = claimTime[c] * claimDelay[difficulty];
    }

    private bool CanClaim(int c, int i)
    {
        TerrainSection[] sections = terrainManager.terrainSections;
        TerrainSection section = sections[i];

        // Sections under defense or already owned cannot be claimed.
        if (section.defenseActive || section.tagCheck.Equals(tags[c]))
        {
            return false;
        }

        // An enemy elite on the section blocks the claim; the commander's own elite does not.
        if ((c != 0 && section.greenEliteOnPoint) || (c != 1 && section.blueEliteOnPoint) || (c != 2 && section.redEliteOnPoint))
        {
            return false;
        }

        int count = sections.Length;

        // The start section passes this check; any other section needs an owned neighbour,
        // wrapping from the last section to the first.
        return i == startSections[c] || sections[(i + 1) % count].tagCheck.Equals(tags[c]) || sections[(i + count - 1) % count].tagCheck.Equals(tags[c]);
    }
}
