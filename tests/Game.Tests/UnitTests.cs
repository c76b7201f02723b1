using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Deploying units, waves, selling, unit combat and the damage rules, through the host's game scene
public class UnitTests
{
    const string Inventory = "/Canvas/InventoryPanel/";

    // Drags unit 1-7 from the selection panel onto one deployment slot, as a player does; true when the slot took it
    static bool Buy(int unitNumber, bool right, int slot)
    {
        UnitSlot to = Slot(right, slot);
        // Selection slots count from 0, so unit 1 is UnitSlot0.
        Engine.DragAndDrop(GameObject.Find(Inventory + "UnitSelectionPanel/UnitSlot" + (unitNumber - 1)), to.gameObject);
        return to.unit != null;
    }

    static UnitSlot Slot(bool right, int slot) =>
        HostGame.Find<UnitSlot>(Inventory + (right ? "UnitDeploymentPanelRight" : "UnitDeploymentPanelLeft") + "/UnitSlot" + slot);

    // The living, marching or fighting units (not commanders or sentries) of a commander, in pool order
    static List<UnitManager> Units(int commander)
    {
        List<UnitManager> list = new List<UnitManager>();
        foreach (Queue<GameObject> queue in PoolManager.instance.GetUnitDictionary().Values)
        {
            foreach (GameObject unit in queue)
            {
                UnitManager manager = unit.GetComponentInChildren<UnitManager>();
                UnitStats stats = unit.GetComponentInChildren<UnitStats>();
                // Dead units stay in the pool queues, and inactive ones wait there for reuse; both
                // are left out.
                if (unit.activeSelf && !stats.isDead && !stats.isCommander && !stats.isSentry && (int)manager.unitTag == commander)
                {
                    list.Add(manager);
                }
            }
        }
        return list;
    }

    // Puts a unit (1-7) of a commander on the planet as the waves and the AI do: angle z, radius 36, marching
    // clockwise (z going down) or not
    static UnitManager Spawn(int commander, int unitNumber, int z, bool clockwise)
    {
        Unit unit = HostGame.Commanders[commander].commanderUnits[unitNumber - 1];
        PoolManager.instance.SpawnUnitFromPool(unit.unitPrefab, unit, commander, clockwise, 36, z);
        // The unit number is the id's last two digits (Nature's first unit has id 1). Last relies
        // on the unit just spawned coming after any others of its kind in pool order.
        return Units(commander).Last(u => Id(u) % 100 == unitNumber);
    }

    static UnitStats Stats(UnitManager unit) => unit.GetComponent<UnitStats>();

    static UnitStats CommanderStats(int commander)
    {
        foreach (Queue<GameObject> queue in PoolManager.instance.GetUnitDictionary().Values)
            foreach (GameObject unit in queue)
            {
                UnitStats stats = unit.GetComponentInChildren<UnitStats>();
                // This returns the first commander with that tag, or null when none is pooled.
                if (stats.isCommander && (int)unit.GetComponentInChildren<UnitManager>().unitTag == commander) return stats;
            }
        return null;
    }

    // Starts as a commander after dragging a passive from the loadout's selection into one of its slots (-1: none)
    static void StartWithPassive(int commander, int fromSelection, int toLoadout)
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        HostGame.Click("/Canvas/MainPanel/" + HostGame.CommanderButtons[commander]);
        if (fromSelection >= 0)
        {
            Engine.DragAndDrop(GameObject.Find("/Canvas/LoadoutPanel/PassiveSelectionPanel/PassiveSlot" + fromSelection),
                GameObject.Find("/Canvas/LoadoutPanel/PassiveLoadoutPanel/PassiveSlot" + toLoadout));
        }
        HostGame.Click("/Canvas/MainPanel/SinglePlayerButton");
        // The loop is capped at 500 frames so that a start which never makes a player fails
        // instead of hanging.
        for (int i = 0; i < 500 && HostGame.Player == null; i++) Engine.Frame();
        Engine.Frame();
    }

    static int Id(UnitManager unit) => unit.GetComponent<UnitStats>().unitId;

    // Runs until the player's lockstep loop count reaches that step (the wave clock: 1050 steps a round, 45 a column)
    static void PlayToLoop(long loop)
    {
        while (HostGame.Player.LoopCount < loop) Engine.Frame();
    }

    [Fact]
    public void BoughtUnitsMarchOutEveryWaveFromTheirColumnAndRow()
    {
        HostGame.StartSinglePlayer(0);
        ResourceTracker resources = HostGame.Resources;
        FInt start = resources.GetResourceAmount(0);

        // Nature's mandatory unit-cost passive: 10% off
        Assert.True(Buy(1, true, 0));   // right panel, column 0, row 0
        Assert.True(Buy(2, false, 6));  // left panel, column 1, row 1
        FInt off = CrossSceneStaticInfo.unitCostPassive;
        // Costs 20 and 25 both scale by the passive, giving 18 and 22.5 for Nature.
        Assert.Equal(start - FInt.Create(20) * off - FInt.Create(25) * off, resources.GetResourceAmount(0));
        Assert.False(Buy(3, true, 1));  // the archer unlocks in era 2
        resources.RemoveResourceAmount(0, resources.GetResourceAmount(0) - FInt.Create(10));
        // With Nature's 10% off, 20 × 0.9 = 18, which is more than the 10 left.
        Assert.False(Buy(1, true, 1));  // 18 > 10
        Assert.Equal(FInt.Create(10), resources.GetResourceAmount(0));

        // A round is 1050 steps, so the first wave starts at step 1050: nothing is out at 1040,
        // and its first column is out by 1060.
        PlayToLoop(1040);
        Assert.Empty(Units(0));
        PlayToLoop(1060);  // first column of the first wave
        UnitManager knight = Assert.Single(Units(0));
        Assert.Equal(1, Id(knight));
        Assert.Equal(FInt.Create(37), knight.y);
        // The second column follows 45 steps later, at 1095.
        PlayToLoop(1105);  // second column
        UnitManager keeper = Units(0).Single(u => Id(u) == 2);
        Assert.Equal(FInt.Create(36), keeper.y);
        Engine.RunSeconds(2);
        Assert.InRange(knight.z.ToDouble(), 340, 359);  // right: clockwise, from 0 down
        Assert.InRange(keeper.z.ToDouble(), 1, 20);     // left: counter-clockwise

        // Step 2110 is just past 2 × 1050, the start of the next wave.
        PlayToLoop(2110);  // the next wave brings them again
        // Only the freshly sent knight is still within 5 degrees of 360; the first one has marched
        // on.
        Assert.Single(Units(0), u => Id(u) == 1 && u.z > FInt.Create(355));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SellingADeployedUnitRefundsItAndTakesItOutOfTheWaves()
    {
        HostGame.StartSinglePlayer(0);
        ResourceTracker resources = HostGame.Resources;
        Assert.True(Buy(1, true, 0));
        Assert.Null(GameObject.Find(Inventory + "UnitSellPanelLeft"));
        FInt before = resources.GetResourceAmount(0);

        Assert.True(HostGame.SellUnit(true, 0));  // the sell panels show while it is dragged; dropped on one
        // half of what it cost with Nature's unit-cost passive
        FInt refund = FInt.Create(20) * CrossSceneStaticInfo.unitCostPassive * FInt._0p5;
        Assert.Equal(before + refund, resources.GetResourceAmount(0));
        Assert.Null(Slot(true, 0).unit);
        Assert.Equal("Sold +" + refund.ToInt(), HostGame.Find<Text>(Inventory + "UnitSellPanelLeft/AmountText").text);
        Assert.False(HostGame.SellUnit(true, 0));  // nothing left to sell

        PlayToLoop(1300);  // the whole first wave
        Assert.Empty(Units(0));
        Assert.Null(GameObject.Find(Inventory + "UnitSellPanelLeft"));  // hidden again
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(0, -1, 0, 9.0)]  // Nature, its unit-cost passive mandatory: half of the reduced cost
    [InlineData(1, -1, 0, 20.0)] // Frost's full-refund passive: all of it
    [InlineData(0, 1, 3, 18.0)]  // Nature with full refund too: all of the reduced cost
    public void SellRefundFollowsTheRefundAndUnitCostPassives(int commander, int fromSelection, int toLoadout, double refund)
    {
        StartWithPassive(commander, fromSelection, toLoadout);
        ResourceTracker resources = HostGame.Resources;
        Assert.True(Buy(1, false, 0));
        FInt before = resources.GetResourceAmount(commander);
        Assert.True(HostGame.SellUnit(false, 0));
        // FInt is fixed point, so the refund is compared to 3 decimal places.
        Assert.Equal(refund, (resources.GetResourceAmount(commander) - before).ToDouble(), 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MeleeUnitsChargeAndFightUntilOneDiesAndIsPooled()
    {
        HostGame.StartSinglePlayer(0);
        UnitManager green = Spawn(0, 1, 40, false);  // towards Fire
        UnitManager red = Spawn(2, 1, 52, true);     // towards Nature
        GameObject redBar = red.transform.Find("HealthBar").gameObject;
        Engine.RunFrames(2);
        Assert.False(redBar.activeSelf);  // whole: no health bar
        // 52 - 40 = 12 degrees apart, twice the radar's reach, so neither unit has a target yet.
        Assert.Equal(Enums.CombatState.Marching, green.combatState);  // 12 degrees apart: beyond the radar's 6

        Engine.RunSeconds(1);
        Assert.Same(Stats(red), green.targetUnitStats);
        Assert.Same(Stats(green), red.targetUnitStats);
        green.poisonTimer = green.leafTimer = FInt._10;  // effect timers that it carries when it dies
        // Each side starts at 100. Fire's 13 a blow fells Nature in 8 blows (104), while Nature's
        // 10 a blow take at most 80, so the Fire unit lives on, hurt.
        Engine.RunSeconds(9);  // Fire beats Nature: 13 a blow against 10
        Assert.True(Stats(green).isDead);
        Assert.False(green.transform.parent.gameObject.activeSelf);
        Assert.InRange(Stats(red).currentHealth, 1, 99);
        Assert.True(redBar.activeSelf);  // hurt: the bar shows health/max
        // The fill's x scale is health over maximum, compared to 3 places.
        Assert.Equal(Stats(red).currentHealth / (float)Stats(red).startingHealth, redBar.transform.Find("Fill").localScale.x, 3);
        Assert.Equal(Enums.CombatState.Marching, red.combatState);
        Assert.Equal(0, HostGame.LivingUnits(0));

        // The dead unit's object is reused, with its health, special attack and effect timers
        // reset.
        Assert.Same(green, Spawn(0, 1, 40, false));  // the dead one comes back from the pool, whole
        Assert.Equal(100, Stats(green).currentHealth);
        Assert.True(green.specialAttack);  // the Leaf Knight's leafing blow, each life
        Assert.Equal(FInt._0, green.poisonTimer);
        Assert.Equal(FInt._0, green.leafTimer);
        // An assassin's charged special attack does not outlive it
        UnitManager assassin = Spawn(0, 6, 100, false);
        assassin.specialAttack = true;
        // 1000 is more than any unit's health here, so the unit dies at once.
        Stats(assassin).TakeDamage(1000, Enums.Tag.Red);
        // One frame lets the death return the assassin to the pool before it is spawned again.
        Engine.Frame();
        Assert.Same(assassin, Spawn(0, 6, 100, false));
        Assert.False(assassin.specialAttack);
        Assert.False(green.transform.Find("HealthBar").gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AUnitThatItsOwnEffectsKillStrikesNoMore()
    {
        HostGame.StartSinglePlayer(0);
        UnitManager green = Spawn(0, 1, 40, false);
        UnitManager red = Spawn(2, 1, 52, true);
        // The same 500-frame cap applies; the test goes on even if the unit never reaches
        // Attacking.
        for (int i = 0; i < 500 && green.combatState != Enums.CombatState.Attacking; i++) Engine.Frame();
        green.actionTimer = green.timeBetweenAttacks;  // its blow is due in this step
        Stats(green).SetGoingToDie(true);
        // The blow and the death fall due in the same frame. The unit must die before its blow
        // lands, so the enemy's health stays unchanged.
        green.goingToDieTimer = FInt._0;               // and so is its death
        int health = Stats(red).currentHealth;
        Engine.Frame();
        Assert.True(Stats(green).isDead);
        Assert.Equal(health, Stats(red).currentHealth);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheIceChargersUpgradeSpeedsUpItsCharge()
    {
        HostGame.StartSinglePlayer(1);
        UnitManager plain = Spawn(1, 1, 200, false);
        HostGame.Find<UpgradeTracker>("/Upgrades").blueUnit1Up = 2;
        UnitManager upgraded = Spawn(1, 1, 200, false);
        // Only the second spawn comes after the upgrade is set, so upgrades are read when a unit
        // leaves the pool and the first keeps the plain values. Level 2 adds 0.1 to the charge
        // speed and 4 × 0.4 = 1.6 to the rotation mod.
        Assert.Equal((plain.lateralChargeSpeed + FInt._0p1).ToDouble(), upgraded.lateralChargeSpeed.ToDouble(), 3);
        Assert.Equal((plain.rotationSpeedMod + FInt._4 * FInt.Create(0.4)).ToDouble(), upgraded.rotationSpeedMod.ToDouble(), 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void RangedUnitsShootProjectilesThatHitOnArrival()
    {
        HostGame.StartSinglePlayer(0);
        UnitManager archer = Spawn(0, 3, 40, false);
        UnitStats ninja = Stats(Spawn(2, 4, 60, true));  // a Fire support unit: it stops when it sees the archer
        GameObject projectile = null;
        for (int i = 0; i < 300 && projectile == null; i++)
        {
            Engine.Frame();
            projectile = GameObject.Find("/UnitOrganizer/Nature Projectile(Clone)");
        }
        Assert.NotNull(projectile);
        Assert.Equal(Enums.CombatState.Attacking, archer.combatState);
        Assert.Equal(80, ninja.currentHealth);  // on its way
        Engine.RunFrames(30);
        Assert.False(projectile.activeSelf);
        Assert.Equal(80 - 9, ninja.currentHealth);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SupportUnitsHealAlliesAndCastersCurseEnemies()
    {
        HostGame.StartSinglePlayer(0);
        UnitStats shield = Stats(Spawn(1, 2, 44, false));
        UnitManager clergy = Spawn(1, 4, 45, false);   // Revive Clergywoman
        UnitManager wizard = Spawn(1, 5, 46, false);   // Diamond Wizard
        UnitStats ninja = Stats(Spawn(2, 4, 60, true)); // a Fire support unit: it never strikes back
        Engine.Frame();
        shield.TakeDamage(50, Enums.Tag.Red);

        Engine.RunSeconds(3);
        Assert.Equal(Enums.CombatState.Supporting, clergy.combatState);
        // 160 health, less the 50 taken, plus one 20-point heal within the three seconds.
        Assert.Equal(160 - 50 + 20, shield.currentHealth);
        Assert.Equal(1, ninja.shatterLevel);
        Assert.Equal(Enums.CombatState.Casting, wizard.combatState);

        // A caster killed while casting takes back only the effect that it had on its way
        Stats(wizard).TakeDamage(1000, Enums.Tag.Red);
        // No frame runs after the kill, so these zeros come from the death itself and not from
        // effects landing.
        Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { ninja.incomingSupportBuff, ninja.incomingPoison, ninja.incomingShatter, ninja.incomingStun });
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TerrainEffectsChangeUnitSpeedHealthAndBuffs()
    {
        HostGame.StartSinglePlayer(0);
        TerrainManager terrain = HostGame.Terrain;
        // With 15-degree sections, angles 46, 61 and 76 put one unit in each of sections 3, 4 and
        // 5.
        terrain.terrain_Quicksand[3] = true;
        terrain.terrain_Wildfire[4] = true;
        terrain.terrainSections[5].ChangeTerrainType(Enums.Tag.Green);
        UnitManager slowed = Spawn(0, 2, 46, false);
        UnitManager burnt = Spawn(0, 2, 61, false);
        UnitManager home = Spawn(0, 2, 76, false);

        Engine.RunSeconds(1);
        // Both march counter-clockwise (z rising) for the same second, so the distances they cover
        // compare their speeds.
        double ratio = (slowed.z - FInt.Create(46)).ToDouble() / (home.z - FInt.Create(76)).ToDouble();
        Assert.Equal(0.5, ratio, 2);           // quicksand: half speed
        Assert.True(Stats(burnt).currentHealth < 160);  // wildfire burns Nature
        Assert.Equal(160, Stats(home).currentHealth);
        Assert.True(Stats(home).terrainBuffed);  // on its own colour
        Assert.False(Stats(slowed).terrainBuffed);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ACommandersDeathIsADefeatAndTheLastOneStandingWins()
    {
        HostGame.StartSinglePlayer(0);
        UnitStats nature = CommanderStats(0), frost = CommanderStats(1);
        // 5000 is more than a commander's health, so one hit kills it.
        nature.TakeDamage(5000, Enums.Tag.Red);
        Engine.RunSeconds(1);
        Assert.True(HostGame.Manager.greenDeath);
        Assert.Equal("DEFEAT", HostGame.Result());
        // One commander down leaves two, so the game goes on until only one remains.
        Assert.False(HostGame.Manager.endGame);   // the other two fight on
        Assert.Equal(0, HostGame.CommanderHealth(0));

        frost.TakeDamage(5000, Enums.Tag.Red);
        Engine.Frame();
        Assert.True(HostGame.Manager.endGame);
        Assert.Equal("FIRE WINS", HostGame.Result());
        Assert.Empty(Engine.Errors);
    }

    // Attack damage of unit 1 (10, upgrade amount 3) or unit 7 (18, upgrade 4) of one commander against unit 1 of
    // another, as UnitStats.DamageMods works it out with the buffs that the terrain, the spells and the casters set
    [Theory]
    [InlineData(0, 1, 1, "", 13)]           // Nature beats Frost: + upgrade amount
    [InlineData(1, 1, 2, "", 13)]           // Frost beats Fire
    [InlineData(2, 1, 0, "", 13)]           // Fire beats Nature
    [InlineData(0, 1, 2, "", 10)]           // not the other way round
    [InlineData(0, 1, 2, "attackerHome", 11)]   // Nature on its own terrain: + half the upgrade, rounded down
    [InlineData(2, 1, 1, "attackerHome", 13)]   // Fire on its own terrain: + the upgrade
    [InlineData(2, 1, 0, "defenderHome", 12)]   // Nature at home takes half the upgrade less
    [InlineData(2, 1, 1, "defenderHome", 7)]    // Frost at home takes the upgrade less
    [InlineData(2, 1, 1, "shatter", 16)]        // shattered twice: + 2 upgrades
    [InlineData(2, 1, 1, "blizzardTaken", 1)]   // Frost in a blizzard: 3 upgrades less
    [InlineData(2, 1, 0, "blizzardDealt", 4)]   // Fire in a blizzard deals 3 upgrades less
    [InlineData(2, 1, 1, "blizzardTaken defenderHome", 0)]  // never below 0
    [InlineData(0, 7, 2, "allies3", 26)]        // Swarm Beast: + an upgrade per ally beside it, at most 2
    [InlineData(1, 7, 2, "allies1", 26)]        // Yeti Pack: + triangle + one ally
    public void DamageFollowsTheColourTriangleTerrainAndBuffs(int attacker, int unitNumber, int defender, string mods, int damage)
    {
        HostGame.StartSinglePlayer(0);
        UnitManager a = Spawn(attacker, unitNumber, 40, false);
        UnitStats d = Stats(Spawn(defender, 1, 41, true));
        // Only one digit after "allies" is read, so "allies3" gives 3 allies.
        int allies = mods.Contains("allies") ? int.Parse(mods.Substring(mods.IndexOf("allies") + 6, 1)) : 0;
        // The allies stand at the attacker's angle, 40, so they count as beside it.
        for (int i = 0; i < allies; i++) Spawn(attacker, 1, 40, false);
        Engine.Frame();  // the sections list who stands where

        Stats(a).terrainBuffed = mods.Contains("attackerHome");
        d.SetTerrainBuffed(mods.Contains("defenderHome"));
        if (mods.Contains("shatter")) d.SetShatter(2);
        d.SetBlizzard(mods.Contains("blizzardTaken"), false);
        Stats(a).SetBlizzard(false, mods.Contains("blizzardDealt"));
        // For example, Frost shattered twice takes 10 + 2 × 3 = 16 from Fire. In a blizzard at
        // home it would take 10 - 3 × 3 - 3 = -2, which is held at 0.
        Assert.Equal(damage, d.DamageMods(a, Stats(a)));
        Assert.Empty(Engine.Errors);
    }
}
