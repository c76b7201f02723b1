using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The planet's features: claim terrain, spells and cooldowns, era, upgrades, passives, income and capture points,
// the AI opponents; and the rules they rest on (capture, income, spell cast rules).
public class PlanetTests
{
    const string Inventory = "/Canvas/InventoryPanel/";
    const string Spells = "/Canvas/SpellSelectionPanel/SpellSlot";

    // ---------- helpers ----------

    // As HostGame.StartSinglePlayer, with an optional passive or spell (slot of the selection panel) dragged into the
    // loadout's free slot, and the code-3 events this client receives recorded
    static void StartGame(int commander, int difficulty, int addPassive = -1, List<object[]> passiveEvents = null, int addSpell = -1)
    {
        HostGame.Setup();
        if (passiveEvents != null)
        {
            // The handler is added before the menu loads so the passive events sent at game start
            // are caught. Code-3 data is an object[] of passive name and commander.
            PhotonNetwork.NetworkingClient.EventReceived += e => { if (e.Code == 3) passiveEvents.Add((object[])e.CustomData); };
        }
        HostGame.LoadMainMenu();
        // The commander is clicked before any drag, because picking a commander replaces the
        // loadout.
        HostGame.Click("/Canvas/MainPanel/" + HostGame.CommanderButtons[commander]);
        if (addPassive >= 0)
        {
            Engine.DragAndDrop(GameObject.Find("/Canvas/LoadoutPanel/PassiveSelectionPanel/PassiveSlot" + addPassive),
                GameObject.Find("/Canvas/LoadoutPanel/PassiveLoadoutPanel/PassiveSlot3"));
        }
        if (addSpell >= 0)
        {
            Engine.DragAndDrop(GameObject.Find("/Canvas/LoadoutPanel/SpellSelectionPanel/SpellSlot" + addSpell),
                GameObject.Find("/Canvas/LoadoutPanel/SpellLoadoutPanel/SpellSlot5"));
        }
        GameObject.Find("/Canvas/MainPanel/DifficultyDropdown").GetComponent<Dropdown>().value = difficulty;
        HostGame.Click("/Canvas/MainPanel/SinglePlayerButton");
        // Up to 500 frames, 10 s, for the player to appear.
        for (int i = 0; i < 500 && HostGame.Player == null; i++) Engine.Frame();
        Assert.NotNull(HostGame.Player);
    }

    // Runs frames until done (at most maxSeconds of game time); the lockstep turns that passed
    static long TurnsUntil(System.Func<bool> done, float maxSeconds = 5f)
    {
        long start = HostGame.Player.gameTurn;
        // Frames are 0.02 s, so the default 5 s is 250 frames. The return value counts lockstep
        // turns, not frames.
        for (int i = 0; i < maxSeconds / 0.02f && !done(); i++) Engine.Frame();
        Assert.True(done(), "not reached within " + maxSeconds + " s");
        return HostGame.Player.gameTurn - start;
    }

    static void PlayTo(float time) => HostGame.Play(time - Time.time);

    // Drags a spell slot over a section and reads whether it lights up, then lets go there (a cast, in this frame's
    // Update: the turn after it is the cast's turn) or moves off the planet first and lets go there (nothing cast)
    static bool DragSpell(int slot, int section, bool release)
    {
        GameObject slotObject = GameObject.Find(Spells + slot);
        TerrainSection target = HostGame.Terrain.terrainSections[section];
        // Starting off the planet clears any highlight left by the last drag.
        Engine.SetObjectsUnderPointer(); // from off the planet
        Engine.Frame();
        Engine.SetMouseButton(0, true);
        Engine.BeginDrag(slotObject);
        Engine.SetObjectsUnderPointer(target.gameObject);
        Engine.Drag(slotObject);
        Engine.Frame();
        bool lit = target.highlighted;
        if (!release)
        {
            Engine.SetObjectsUnderPointer();
            Engine.Frame();
        }
        // The button goes up and a frame runs before EndDrag, so that frame's Update sees the
        // release while the slot is still being dragged.
        Engine.SetMouseButton(0, false);
        Engine.Frame();
        Engine.EndDrag(slotObject);
        return lit;
    }

    static bool Cast(int slot, int section) => DragSpell(slot, section, true);
    static bool Hover(int slot, int section) => DragSpell(slot, section, false);

    static SpellSlot Slot(int slot) => HostGame.Find<SpellSlot>(Spells + slot);
    static UpgradeTracker Upgrades => HostGame.Find<UpgradeTracker>("/Upgrades");
    static string Text(string path) => HostGame.Find<Text>(path).text;

    // Living units (not commanders or sentries) of a colour on the planet
    static List<UnitStats> Units(int commander)
    {
        List<UnitStats> units = new List<UnitStats>();
        foreach (Queue<GameObject> queue in HostGame.Find<PoolManager>("/PoolManager").GetUnitDictionary().Values)
        {
            foreach (GameObject unit in queue)
            {
                UnitStats stats = unit.GetComponentInChildren<UnitStats>();
                // Pooled objects stay queued when inactive, so only active ones count. The unit
                // tag's integer value matches the commander index.
                if (unit.activeSelf && !stats.isDead && !stats.isCommander && !stats.isSentry
                    && (int)unit.GetComponentInChildren<UnitManager>().unitTag == commander)
                {
                    units.Add(stats);
                }
            }
        }
        return units;
    }

    // ---------- features ----------

    [Fact]
    public void ClaimTerrain_StartSectionThenNeighbours_NotFarOrDefended_SlotCoolsDown()
    {
        StartGame(0, 1); // Nature: start section 0
        TerrainSection[] sections = HostGame.Terrain.terrainSections;

        Assert.False(Cast(0, 2)); // not next to Nature's terrain
        Assert.True(Cast(0, 0));  // the start section
        Assert.Equal(Enums.Tag.Yellow, sections[0].tagCheck);
        // Right after the cast the section is still yellow, because the claim only applies on its
        // turn.
        Assert.Equal(3, TurnsUntil(() => sections[0].tagCheck == Enums.Tag.Green)); // sent next turn, lands two after
        Assert.True(GameObject.Find(Spells + "0/Cooldown") != null);

        Assert.False(Cast(0, 1)); // a neighbour now, but the slot cools down (4 s)
        HostGame.Play(4f);
        Assert.True(GameObject.Find(Spells + "0/Cooldown") == null);
        // A defended section cannot be claimed even when it is adjacent.
        sections[1].TerrainDefenseOn(1);
        Assert.False(Cast(0, 1)); // defended
        sections[1].TerrainDefenseOff();
        Assert.False(Cast(0, 3)); // still not adjacent
        Assert.True(Cast(0, 1));
        HostGame.Play(0.6f);
        Assert.StartsWith("GGY", HostGame.SectionOwners());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CastSpell_BlazeLandsTwoTurnsLater_HoldsItsFlagForItsDuration_SlotCoolsDownShorterWithPassive()
    {
        StartGame(2, 1); // Fire: start section 8, the spell-cooldown passive (x0.75)
        TerrainManager terrain = HostGame.Terrain;
        Assert.True(Cast(0, 8));
        HostGame.Play(0.6f);
        Assert.Equal(Enums.Tag.Red, terrain.terrainSections[8].tagCheck);

        Assert.False(Cast(1, 7)); // Blaze: own terrain only
        Assert.True(Cast(1, 8));
        float cast = Time.time;
        Assert.False(terrain.terrain_Blaze[8]);
        Assert.Equal(3, TurnsUntil(() => terrain.terrain_Blaze[8]));
        Assert.NotNull(GameObject.Find("/SpellOrganizer/Blaze(Clone)"));
        float landed = Time.time;

        // Blaze runs 15 s from landing, checked on either side at 14.8 s and 15.3 s. Its cooldown
        // counts from the cast instead.
        PlayTo(landed + 14.8f);
        Assert.True(terrain.terrain_Blaze[8]);
        PlayTo(landed + 15.3f);
        Assert.False(terrain.terrain_Blaze[8]);
        Assert.Null(GameObject.Find("/SpellOrganizer/Blaze(Clone)"));

        // 25 × 0.75 = 18.75 s, so the slot is still cooling at 18.5 s and ready at 19 s.
        PlayTo(cast + 18.5f); // cooldown 25 s x 0.75 = 18.75 s
        Assert.True(GameObject.Find(Spells + "1/Cooldown") != null);
        Assert.False(Cast(1, 8));
        PlayTo(cast + 19f);
        Assert.True(Cast(1, 8));
        Assert.Empty(Engine.Errors);
    }

    // A unit of a commander placed on the planet as the waves do, at angle z
    static UnitStats Place(int commander, int z)
    {
        Unit unit = HostGame.Commanders[commander].commanderUnits[0];
        PoolManager.instance.SpawnUnitFromPool(unit.unitPrefab, unit, commander, true, 36, z);
        // The placed unit is taken to be the last one listed.
        return Units(commander).Last();
    }

    [Fact]
    public void SpellKinds_AvalancheHitsAllButFrost_EntangleStunsAllButNatureWithItsIcon()
    {
        StartGame(1, 0);
        PhotonPlayerSpells spells = HostGame.Player.GetComponent<PhotonPlayerSpells>();
        // The 24 sections are 15° each, so 157° falls in section 10 and 202° in section 13.
        UnitStats green = Place(0, 157), blue = Place(1, 157), red = Place(2, 157);        // section 10
        UnitStats entangledRed = Place(2, 202), entangledGreen = Place(0, 202);          // section 13
        Engine.Frame();

        // ActuallyCastSpell applies the spell directly, with no drag and no lockstep delay.
        spells.ActuallyCastSpell(new GameTurnSpell { spellPrefabName = "Avalanche", secNum = 10 });
        spells.ActuallyCastSpell(new GameTurnSpell { spellPrefabName = "Entangle", secNum = 13 });
        HostGame.Play(0.1f);
        Assert.True(entangledRed.stunned);
        Assert.True(HostGame.Field<SpriteRenderer>(entangledRed.buffDisplay, "stunIcon").enabled);
        Assert.False(entangledGreen.stunned);
        Assert.False(green.isDead);

        // 0.1 + 2.2 = 2.3 s, past the avalanche's 2 s.
        HostGame.Play(2.2f);  // the avalanche lands when its 2 s have run
        Assert.True(green.isDead);
        Assert.True(red.isDead);
        Assert.False(blue.isDead);
        Assert.Empty(HostGame.Find<SpellTracker>("/SpellOrganizer").avalancheSpells);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void KillReward_ADestroyedSentryPaysTheCommanderWhoseUnitDestroyedIt()
    {
        StartGame(1, 0);
        UnitStats redSentry = HostGame.Find<PoolManager>("/PoolManager").GetUnitDictionary().Values.SelectMany(q => q)
            .Select(u => u.GetComponentInChildren<UnitStats>()).First(u => u.isSentry && u.CompareTag("RedUnit"));
        FInt before = HostGame.Resources.GetResourceAmount(1);
        // Damage equal to current health kills the sentry. The 100 reward goes to Blue, the colour
        // named as the attacker.
        redSentry.TakeDamage(redSentry.currentHealth, Enums.Tag.Blue);
        Assert.True(redSentry.isDead);
        Assert.Equal(before + FInt.Create(100), HostGame.Resources.GetResourceAmount(1));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AdvanceEra_PaysItsCost_Researches_RaisesEraTwoTurnsAfterSent_UnlocksAndOffersNext()
    {
        StartGame(2, 1); // Fire: 400 resources, the upgrade-speed passive (x0.2)
        ResourceTracker resources = HostGame.Resources;
        PhotonPlayerEra era = HostGame.Player.GetComponent<PhotonPlayerEra>();
        // 400 - 10 × 25 = 150, and removing 1 more leaves 149, one short of the era's cost.
        for (int i = 0; i < 10; i++) Assert.True(HostGame.BuyUnit(2, true)); // 10 x 25
        resources.RemoveResourceAmount(2, FInt._1);
        Assert.Equal(149, resources.GetResourceAmount(2).ToInt());

        HostGame.ClickEra(); // costs 150: not with 149
        Assert.Equal(149, resources.GetResourceAmount(2).ToInt());
        // A failed purchase leaves the button usable.
        Assert.True(era.button.interactable);

        HostGame.Play(1.1f); // +7 income
        int before = resources.GetResourceAmount(2).ToInt();
        Assert.True(HostGame.ClickEra());
        Assert.Equal(before - 150, resources.GetResourceAmount(2).ToInt());
        Assert.False(era.button.interactable);

        float start = Time.time;
        UnitSlot unit3 = HostGame.Find<UnitSlot>(Inventory + "UnitSelectionPanel/UnitSlot2");
        // Research takes 15 × 0.2 = 3 s, so the slot is still locked at 2.8 s.
        PlayTo(start + 2.8f); // 15 s x 0.2 = 3 s
        Assert.True(unit3.locked);
        Assert.False(Slot(2).unlocked);
        TurnsUntil(() => !unit3.locked, 0.4f);
        Assert.True(Slot(2).unlocked); // Fireball unlocks with this era
        Assert.True(HostGame.Find<Button>(Inventory + "UpgradesPanelGeneral/Upgrade4").interactable); // Sentry I
        Assert.Equal(0, Upgrades.redEra);
        Assert.Equal(3, TurnsUntil(() => Upgrades.redEra == 1)); // sent next turn, lands two after

        Assert.Equal(300, era.upgrade.upgradeCost); // the next era
        Assert.True(era.button.interactable);
        Assert.Null(GameObject.Find(Inventory + "EraHolder/EraCooldown"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Upgrades_PayLessAndResearchFasterWithPassives_ReachTrackerTwoTurnsAfterSent_ChainAndStrengthenNewUnits()
    {
        StartGame(1, 1, addPassive: 2); // Frost: upgrade-cost passive (x0.9) + upgrade speed (x0.2) dragged in
        ResourceTracker resources = HostGame.Resources;
        Era slot = HostGame.Find<Era>(Inventory + "UpgradesPanelGeneral/Upgrade0");
        Assert.True(HostGame.BuyUnit(1, true)); // Ice Charger: attack 10, +3 per attack upgrade
        Assert.Equal("Attack I", slot.upgrade.upgradeName);

        int before = resources.GetResourceAmount(1).ToInt();
        Assert.True(HostGame.ClickUpgrade(true, 0));
        // 100 × 0.9 = 90.
        Assert.Equal(before - 90, resources.GetResourceAmount(1).ToInt());
        Assert.False(slot.GetComponent<Button>().interactable);

        float start = Time.time;
        PlayTo(start + 1.9f); // 10 s x 0.2 = 2 s
        Assert.Equal("Attack I", slot.upgrade.upgradeName);
        TurnsUntil(() => slot.upgrade.upgradeName == "Attack II", 0.3f);
        Assert.Equal(200, slot.upgrade.upgradeCost); // offered; it unlocks in the next era
        Assert.Equal(0, Upgrades.blueAttackUp);
        Assert.Equal(3, TurnsUntil(() => Upgrades.blueAttackUp == 1));

        TurnsUntil(() => Units(1).Count > 0, 25f); // the first wave
        UnitStats charger = Assert.Single(Units(1));
        // The new wave's unit gets the upgrade: 10 + 3 = 13.
        Assert.Equal(13, charger.attackDamage);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Passives_SentInEventThree_SetLocalCommandersFlags_ShownWithTooltip()
    {
        List<object[]> events = new List<object[]>();
        StartGame(0, 1, addPassive: 0, passiveEvents: events); // Nature + Quick Casting dragged in
        // Nature's three own passives come first, then the dragged Quick Casting. Every event
        // names commander 0.
        Assert.Equal(new[] { "unitCost", "capturePointBoost", "upgradeSpeed", "spellCooldown" }, events.Select(e => (string)e[0]));
        Assert.All(events, e => Assert.Equal(0, (int)e[1]));

        UpgradeTracker tracker = Upgrades;
        Assert.True(tracker.GetUnitCostPassive(0) && tracker.greenCapturePointBoost && tracker.GetUpgradeSpeedPassive(0) && tracker.GetSpellCooldownPassive(0));
        Assert.True(HostGame.Resources.greenCapturePointBoost);
        Assert.False(tracker.GetUpgradeCostPassive(0) || tracker.greenUnitRefund);
        Assert.False(tracker.GetUnitCostPassive(1) || tracker.GetSpellCooldownPassive(1) || tracker.GetUpgradeSpeedPassive(2) || tracker.redCapturePointBoost);

        GameObject slot = GameObject.Find("/Canvas/PassivesPanel/PassiveSlot1");
        // The slot's sprite name is the passive's name.
        Assert.Equal("Land Baron", slot.GetComponent<Image>().sprite.name);
        Assert.Equal("Quick Casting", HostGame.Find<Image>("/Canvas/PassivesPanel/PassiveSlot3").sprite.name);
        Engine.PointerEnter(slot);
        Assert.Equal("Land Baron", Text("/Canvas/PassivesTooltipPanel/PassiveNameText"));
        Assert.Equal("Capture points give 50% more income.", Text("/Canvas/PassivesTooltipPanel/PassiveDescriptionText"));
        Engine.PointerExit(slot);
        Assert.Null(GameObject.Find("/Canvas/PassivesTooltipPanel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void IncomeAndCapturePoints_BaseIncomeEachSecond_UnitsAloneTakePointAndRaiseIncomeWithBoost()
    {
        StartGame(1, 0, addPassive: 1); // Frost + Land Baron (capture points x1.5); easy opponents
        ResourceTracker resources = HostGame.Resources;
        for (int i = 0; i < 4; i++) Assert.True(HostGame.BuyUnit(2, true)); // to point 12, clockwise from 240
        int before = resources.GetResourceAmount(1).ToInt();
        TurnsUntil(() => resources.GetResourceAmount(1).ToInt() != before, 1.1f);
        // 7 a second is the base income with no points owned.
        Assert.Equal(before + 7, resources.GetResourceAmount(1).ToInt());
        Assert.Equal("7", Text("/Canvas/ResourcePanel/IncomeText"));

        TerrainSection point = HostGame.Terrain.terrainSections[12];
        TurnsUntil(() => point.capturePercent > 0, 45f);
        Assert.Equal(CapturePointOwner.Blue, point.newOnPoint);
        // While the point is being captured its owner stays Start.
        Assert.Equal(CapturePointOwner.Start, point.owner);
        TurnsUntil(() => point.owner == CapturePointOwner.Blue, 15f);
        Assert.Equal(100, point.capturePercent);

        HostGame.Play(1.1f);
        // 7 + 1 × 1.5 = 8.5 with Land Baron.
        Assert.Equal(8.5, resources.GetIncomeAmount(1).ToDouble(), 3);
        Assert.Equal("8.5", Text("/Canvas/ResourcePanel/IncomeText"));
        Assert.Equal(1f, GameObject.Find("/World/StructureLayer/CapturePoints/CapturePoint12/CaptureBar").transform.localScale.x);
        Assert.Equal(1f, HostGame.Find<Image>("/Canvas/ResourcePanel/Cap12Image").color.a);
        Assert.True(HostGame.Find<Image>("/Canvas/ResourcePanel/Cap4Image").color.a < 1f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AiOpponents_SpendSendWavesBothWaysAdvanceEraClaim_HarderPlaysStronger()
    {
        StartGame(1, 0); // easy
        HostGame.Play(25f);
        int easyUnits = Units(0).Count + Units(2).Count;
        int easyResources = HostGame.Resources.GetResourceAmount(0).ToInt() + HostGame.Resources.GetResourceAmount(2).ToInt();

        StartGame(1, 1); // normal, same seed; Frost left alone
        HostGame.Play(25f);
        // Over the same 25 s, normal opponents field more units and keep less unspent than easy
        // ones.
        Assert.True(Units(0).Count + Units(2).Count > easyUnits);
        Assert.True(HostGame.Resources.GetResourceAmount(0).ToInt() + HostGame.Resources.GetResourceAmount(2).ToInt() < easyResources);

        TurnsUntil(() => Upgrades.greenEra == 1 && Upgrades.redEra == 1, 60f);
        // Blue, the idle local player, never advances.
        Assert.Equal(0, Upgrades.blueEra);
        foreach (int c in new[] { 0, 2 })
        {
            Assert.True(HostGame.Resources.GetResourceAmount(c).ToInt() < 400);
            List<UnitStats> units = Units(c);
            Assert.Contains(units, u => u.GetComponent<UnitManager>().clockwise);
            Assert.Contains(units, u => !u.GetComponent<UnitManager>().clockwise);
        }
        string owners = HostGame.SectionOwners();
        Assert.True(owners.Count(o => o == 'G') > 2 && owners.Count(o => o == 'R') > 2, owners);
        Assert.DoesNotContain('B', owners);
        Assert.Empty(Engine.Errors);
    }

    // ---------- rules ----------

    [Fact]
    public void CaptureRule_AloneTakesDownThenUp_ContestedHolds_OwnerSwitchTellsResourceTracker()
    {
        StartGame(1, 1); // Frost: no capture boost
        TerrainSection point = HostGame.Terrain.terrainSections[12];
        ResourceTracker resources = HostGame.Resources;
        // A single placeholder object stands for a unit. On replaces both lists each time it is
        // called.
        List<GameObject> one = new List<GameObject> { new GameObject("unit") };

        void On(bool green, bool red) { point.greenUnits = green ? one : new List<GameObject>(); point.redUnits = red ? one : new List<GameObject>(); }
        void Step(int steps) { for (int i = 0; i < steps; i++) point.GameUpdate(); }
        // At 0.02 s a step (5 steps per 0.1 s), 51 updates is 1.02 s, just past one income tick.
        double Income(int c) { for (int i = 0; i < 51; i++) resources.GameUpdate(); return resources.GetIncomeAmount(c).ToDouble(); }

        On(true, false); // one colour alone: from the start's 0 (one tick), 1% each 0.1 s (5 steps) up to 100, then owns it
        // Five steps move the point from the start state to 0%, then 250 steps add 50%: 5 + 50 × 5
        // = 255.
        Step(255);
        Assert.Equal(50, point.capturePercent);
        Assert.Equal(CapturePointOwner.Start, point.owner);
        // 250 more steps reach 100% and the rest hand over ownership. Green's income becomes 7 + 1
        // = 8.
        Step(300);
        Assert.Equal(100, point.capturePercent);
        Assert.Equal(CapturePointOwner.Green, point.owner);
        Assert.Equal(8, Income(0), 3);

        On(false, false); // nobody: no change
        Step(50);
        Assert.Equal(100, point.capturePercent);
        On(true, true);   // contested: no change
        Step(50);
        Assert.Equal(CapturePointOwner.Contested, point.newOnPoint);
        Assert.Equal(100, point.capturePercent);

        On(false, true);  // red takes it down first, green still owns it
        Step(250);
        Assert.Equal(50, point.capturePercent);
        Assert.Equal(CapturePointOwner.Green, point.owner);
        On(true, false);  // green back: up again, no new owner
        Step(250);
        Assert.Equal(100, point.capturePercent);

        On(false, true);
        // Going from 100 down to 0 takes 500 steps and makes the point nobody's. Green loses its
        // extra 1.
        Step(500);
        Assert.Equal(0, point.capturePercent);
        Assert.Equal(CapturePointOwner.Noone, point.owner); // down to 0: nobody's
        Assert.Equal(7, Income(0), 3);
        // From 0, another 500 steps give the point to red.
        Step(500);
        Assert.Equal(CapturePointOwner.Red, point.owner);
        Assert.Equal(8, Income(2), 3);
        Assert.Equal(7, Income(0), 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void IncomeRule_BaseUpgradesHalfEachOwnedPointOneBoostOneAndAHalf()
    {
        StartGame(1, 1);
        ResourceTracker resources = HostGame.Resources;
        UpgradeTracker tracker = Upgrades;
        // The number before the underscore is the commander index; "2_capturePointBoost" goes to
        // red.
        tracker.SetUpgrade("0_400");
        tracker.SetUpgrade("0_400");
        tracker.SetPassive("2_capturePointBoost");
        resources.SetCapturePointOwner(4, CapturePointOwner.Green);
        resources.SetCapturePointOwner(12, CapturePointOwner.Green);
        resources.SetCapturePointOwner(20, CapturePointOwner.Red);

        int blue = resources.GetResourceAmount(1).ToInt();
        // Stop at the first tick that changes blue's amount: up to 60 updates, 1.2 s.
        for (int i = 0; i < 60 && resources.GetResourceAmount(1).ToInt() == blue; i++) resources.GameUpdate();
        Assert.Equal(10, resources.GetIncomeAmount(0).ToDouble(), 3); // 7 + 2 x 0.5 + 2 x 1
        Assert.Equal(7, resources.GetIncomeAmount(1).ToDouble(), 3);
        Assert.Equal(8.5, resources.GetIncomeAmount(2).ToDouble(), 3); // 7 + 1 x 1.5
        Assert.Equal(blue + 7, resources.GetResourceAmount(1).ToInt());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SpellCastRules_HighlightConnectedTerrain_EachBranch()
    {
        StartGame(0, 1, addSpell: 0); // Nature: 0 claim, 1 Flourish (own), 2 Entangle (all), 3 Sprout (yellow, blue), 5 Tornado (blue, red)
        // Slot 2 is locked until an era is reached, so it is activated directly to be tested.
        HostGame.Find<SpellManager>("/Canvas/SpellSelectionPanel").ActivateSpellSlot(2);
        TerrainSection[] s = HostGame.Terrain.terrainSections;

        // castOnAdjacent: the start section; not a far one, not one's own, a neighbour of one's own (wrap at 23), not defended
        Assert.True(Hover(0, 0));
        Assert.False(Hover(0, 2));
        s[0].ChangeTerrainType(Enums.Tag.Green);
        Assert.False(Hover(0, 0));
        // Section 23 neighbours section 0 across the wrap.
        Assert.True(Hover(0, 23));
        s[1].ChangeTerrainType(Enums.Tag.Red);
        Assert.True(Hover(0, 1)); // another colour's section next to one's own
        s[23].TerrainDefenseOn(1);
        Assert.False(Hover(0, 23));
        s[23].TerrainDefenseOff();

        // castOnClaimed: own sections only
        Assert.True(Hover(1, 0));
        Assert.False(Hover(1, 1));

        // castOnAll: any section, but not where another colour's commander or sentry stands (Red sentry on 6)
        Assert.True(Hover(2, 5));
        // The red sentry on section 6 blocks the cast there.
        Assert.False(Hover(2, 6));

        // colours: any desert; Blue only next to one's own (wrap at 0); not Green or Red (not castable on them)
        Assert.True(Hover(3, 12));
        s[23].ChangeTerrainType(Enums.Tag.Green);
        s[0].ChangeTerrainType(Enums.Tag.Blue);
        Assert.True(Hover(3, 0));
        s[20].ChangeTerrainType(Enums.Tag.Blue);
        // Section 20 is blue but not next to Nature's own terrain.
        Assert.False(Hover(3, 20));
        // Sprout cannot be cast on Nature's own green section 23.
        Assert.False(Hover(3, 23));
        s[22].ChangeTerrainType(Enums.Tag.Red);
        Assert.False(Hover(3, 22));
        Assert.True(Hover(5, 22)); // Red next to one's own (23)

        Assert.True(Slot(0).IsReady() && Slot(3).IsReady()); // hovering cast nothing
        Assert.Empty(Engine.Errors);
    }
}
