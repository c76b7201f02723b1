/*
 * Checks the fixed-point FInt arithmetic and the 0/360 degree wrap through the game's host. The
 * first test calls HostGame.Setup and asserts raw values, products, quotients, comparisons and
 * rounding. The section theory and the two march tests start a single-player game, place units
 * through the pool manager with Spawn or find a commander with CommanderOf, run the engine, then
 * read back positions, sections and targets. Each of those game tests ends by asserting that the
 * engine logged no errors.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The fixed point that keeps the lockstep deterministic, and the angle wrap at 0/360 degrees that the terrain and units use
public class FIntTests
{
    // Puts a unit (1-7) of a commander on the planet at angle z as the waves do, marching clockwise (z down) or not
    static UnitManager Spawn(int commander, int unitNumber, double z, bool clockwise)
    {
        // The commander's unit list is zero-based, so unit 1 is index 0.
        Unit unit = HostGame.Commanders[commander].commanderUnits[unitNumber - 1];
        // The angle is truncated to an int before it reaches the pool, so 359.9 would spawn at
        // 359.
        PoolManager.instance.SpawnUnitFromPool(unit.unitPrefab, unit, commander, clockwise, 36, (int)z);
        UnitManager spawned = null;
        // Scans every pooled object and keeps the last active one whose unitId modulo 100 and tag
        // match; if nothing matches, it returns null.
        foreach (Queue<GameObject> queue in PoolManager.instance.GetUnitDictionary().Values)
            foreach (GameObject go in queue)
                if (go.activeSelf && go.transform.GetChild(0).GetComponent<UnitStats>().unitId % 100 == unitNumber
                    && (int)go.transform.GetChild(0).GetComponent<UnitManager>().unitTag == commander)
                    spawned = go.transform.GetChild(0).GetComponent<UnitManager>();
        return spawned;
    }

    static UnitManager CommanderOf(int commander)
    {
        foreach (Queue<GameObject> queue in PoolManager.instance.GetUnitDictionary().Values)
            foreach (GameObject go in queue)
            {
                // Unlike Spawn, this does not check activeSelf, so an inactive pooled commander
                // can be returned.
                UnitManager manager = go.transform.GetChild(0).GetComponent<UnitManager>();
                if (go.transform.GetChild(0).GetComponent<UnitStats>().isCommander && (int)manager.unitTag == commander) return manager;
            }
        return null;
    }

    [Fact]
    public void FixedPointRoundsMultipliesDividesAndComparesTheSameEverywhere()
    {
        HostGame.Setup();
        // From float and double: the nearest 1/65536, halves away from zero
        Assert.Equal(6554, FInt.Create(0.1).RawValue);
        Assert.Equal(-6554, FInt.Create(-0.1).RawValue);
        Assert.Equal(FInt.Create(0.1), FInt.Create(0.1f));
        // Exactly half a raw step, 0.5, rounds away from zero to 1.
        Assert.Equal(1, FInt.Create(0.5 / 65536).RawValue);
        Assert.Equal(-1, FInt.Create(-0.5 / 65536).RawValue);
        Assert.Equal(FInt.Create(0.3), FInt._0p1 + FInt._0p2);

        // Products and quotients keep the binary point, through 128 bits where a long would overflow
        Assert.Equal(FInt.Create(3.75), FInt._1p5 * FInt.Create(2.5));
        Assert.Equal(FInt.Create(-3.75), FInt._1p5 * FInt.Create(-2.5));
        // Each raw value is 100000 * 65536 = 6553600000, and their product of about 4.3e19 exceeds
        // long's maximum of about 9.2e18.
        Assert.Equal(FInt.Create(10000000000L), FInt.Create(100000) * FInt.Create(100000));
        Assert.Equal(FInt.Create(-3.5), FInt.Create(-7) / FInt._2);
        // 65536 / 3 = 21845.33, and the fraction is dropped.
        Assert.Equal(21845, (FInt._1 / FInt.Create(3)).RawValue);  // truncated
        Assert.Equal(FInt.Create(1000000000L), FInt.Create(10000000000L) / FInt._10);
        Assert.Equal(FInt.Create(36), FInt.Create(9) * 4);

        // Comparisons and equality
        Assert.True(FInt._0p1 < FInt._0p2 && FInt._0p2 > FInt._0p1 && FInt._1 <= FInt.Create(1.0) && FInt._1 >= FInt.Create(1L));
        // 1.00002 * 65536 = 65537.3, which gives a raw value of 65537, one step above 1.
        Assert.True(FInt._1 == FInt.Create(1.0f) && FInt._1 != FInt.Create(1.00002));
        Assert.True(FInt._1.Equals((object)FInt.Create(1.0)) && !FInt._1.Equals((object)1));
        Assert.Equal(-1, FInt._0p5.CompareTo(FInt._0p75));

        // Whole part rounded down, also below zero
        Assert.Equal(2, FInt.Create(2.99).ToInt());
        // Rounding down takes -1.5 to -2, not to -1.
        Assert.Equal(-2, FInt.Create(-1.5).ToInt());
        Assert.Equal(-2, FInt.Create(-2).ToInt());
        Assert.Equal(-0.25, FInt.Create(-0.25).ToDouble());
    }

    [Theory]
    [InlineData(-21.0, 22)]   // Nature's right sentry
    [InlineData(359.9, 23)]
    [InlineData(360.0, 0)]
    [InlineData(0.0, 0)]
    [InlineData(14.99, 0)]
    [InlineData(15.0, 1)]
    [InlineData(-0.01, 23)]
    [InlineData(-360.0, 0)]
    [InlineData(735.0, 1)]
    public void CheckSectionWrapsAnyAngleIntoTheTwentyFourSections(double z, int section)
    {
        HostGame.StartSinglePlayer(0);
        // Sections are 15 degrees wide after wrapping into [0, 360): 735 - 720 = 15 gives section
        // 1, and -21 + 360 = 339, and 339 / 15 = 22.6, gives section 22.
        Assert.Equal(section, HostGame.Terrain.CheckSection(FInt.Create(z)));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void UnitsMarchOverTheZeroDegreeLine()
    {
        HostGame.StartSinglePlayer(0);
        UnitManager down = Spawn(0, 1, 1, true);
        UnitManager up = Spawn(0, 2, 359, false);
        Engine.RunSeconds(1);  // 4 degrees a second
        // At 4 degrees a second, 1 - 4 wraps to 357, and 359 + 4 = 363 wraps to 3.
        Assert.InRange(down.z.ToDouble(), 356.5, 357.5);
        Assert.Equal(23, down.unitSecLoc);
        Assert.InRange(up.z.ToDouble(), 2.5, 3.5);
        Assert.Equal(0, up.unitSecLoc);
        Assert.Equal(Enums.CombatState.Marching, down.combatState);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void UnitsFindTargetsOverTheZeroDegreeLine()
    {
        HostGame.StartSinglePlayer(0);
        UnitManager nature = CommanderOf(0);  // at 0 degrees
        UnitManager knight = Spawn(2, 1, 357, false);  // marching on towards it
        // The commander at 0 and the knight at 357 are 3 degrees apart across the wrap, and three
        // frames are enough for them to target each other.
        Engine.RunFrames(3);
        Assert.Same(knight.GetComponent<UnitStats>(), nature.targetUnitStats);
        Assert.Same(nature.GetComponent<UnitStats>(), knight.targetUnitStats);
        Assert.Empty(Engine.Errors);
    }
}
