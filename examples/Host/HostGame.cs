// The host's part (not the game's code): the public API that the program and the tests use to set up the
// Unity editor's part (scenes, prefabs, assets), to click through the menus as a player would, to run the
// player loop, and to read the game's state as the editor's inspector shows it (reflection for private fields).
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class HostGame
{
    public static readonly string[] CommanderButtons = { "NatureButton", "FrostButton", "FireButton" };

    // The three Commander assets (0 Nature/Green, 1 Frost/Blue, 2 Fire/Red)
    public static Commander[] Commanders => HostAssets.Commanders;

    // Resets the engine, Photon and the cross-scene statics; registers the scenes, the Resources, the prefabs and assets
    public static void Setup()
    {
        Engine.Reset();
        PhotonStandIn.Reset();
        CrossSceneStaticInfo.singlePlayer = false;
        CrossSceneStaticInfo.singlePlayerDifficulty = 0;
        CrossSceneStaticInfo.fullAiBattle = false;
        CrossSceneStaticInfo.CommanderSelection = 0;
        CrossSceneStaticInfo.CommanderSpells = null;
        CrossSceneStaticInfo.CommanderPassives = null;
        CrossSceneStaticInfo.tutorialInProgress = false;

        HostAssets.Build();
        HostPrefabs.Build();
        HostScenes.Register();
    }

    // Loads the "Main Menu" scene as the player starts the game and runs a frame (Awake, Start)
    public static void LoadMainMenu()
    {
        SceneManager.LoadScene(HostScenes.MainMenuScene);
        Engine.Frame();
        Engine.Frame();
    }

    // A player's click on the object at that path; false when it is not there or nothing handles the click
    public static bool Click(string path)
    {
        GameObject target = GameObject.Find(path);
        return target != null && Engine.PointerClick(target);
    }

    // Setup, the main menu, then as a player: pick the commander, the difficulty, single player; runs until the game is on
    public static void StartSinglePlayer(int commander, int difficulty = 1)
    {
        Setup();
        LoadMainMenu();
        Click("/Canvas/MainPanel/" + CommanderButtons[commander]);
        GameObject.Find("/Canvas/MainPanel/DifficultyDropdown").GetComponent<Dropdown>().value = difficulty;
        Click("/Canvas/MainPanel/SinglePlayerButton");
        for (int i = 0; i < 500 && Player == null; i++)
        {
            Engine.Frame();
        }
        GameStartTime = Time.time;
    }

    // Time.time when the game scene's player came in (StartSinglePlayer)
    public static float GameStartTime;

    // ---------- the player's hands in the game scene ----------

    const string Inventory = "/Canvas/InventoryPanel/";

    // Drags a unit (1-7) from the selection panel onto the first empty slot of the left or right deployment panel;
    // false when there is no empty slot or the unit was not bought (locked, too expensive)
    public static bool BuyUnit(int unitNumber, bool right)
    {
        UnitSlot from = Find<UnitSlot>(Inventory + "UnitSelectionPanel/UnitSlot" + (unitNumber - 1));
        GameObject panel = GameObject.Find(Inventory + (right ? "UnitDeploymentPanelRight" : "UnitDeploymentPanelLeft"));
        if (from == null || panel == null) return false;
        foreach (UnitSlot slot in panel.GetComponentsInChildren<UnitSlot>())
        {
            if (slot.unit == null)
            {
                Engine.DragAndDrop(from.gameObject, slot.gameObject);
                return slot.unit != null;
            }
        }
        return false;
    }

    // Drags the unit of a deployment slot (0-14, left or right panel) onto the left sell panel; false when nothing was sold
    public static bool SellUnit(bool right, int slotIndex)
    {
        UnitSlot slot = Find<UnitSlot>(Inventory + (right ? "UnitDeploymentPanelRight" : "UnitDeploymentPanelLeft") + "/UnitSlot" + slotIndex);
        if (slot == null || slot.unit == null) return false;
        // One drag as the EventSystem runs it: the sell panels show once the drag begins, the unit is let go over one
        PointerEventData data = new PointerEventData(EventSystem.current);
        Engine.BeginDrag(slot.gameObject, data);
        GameObject sellPanel = GameObject.Find(Inventory + "UnitSellPanelLeft");
        if (sellPanel != null)
        {
            Engine.Drag(slot.gameObject, data);
            Engine.Drop(sellPanel, data);
        }
        Engine.EndDrag(slot.gameObject, data);
        return slot.unit == null;
    }

    // Drags the spell of a slot (0-5) of the spell panel onto a section (0-23) of the planet and lets go there,
    // as a player does; false when the section did not light up for it (locked, cooling down, not castable there)
    public static bool CastSpell(int slotIndex, int section)
    {
        GameObject slot = GameObject.Find("/Canvas/SpellSelectionPanel/SpellSlot" + slotIndex);
        TerrainManager terrain = Terrain;
        if (slot == null || terrain == null) return false;
        GameObject sectionObject = terrain.terrainSections[section].gameObject;

        Engine.SetMouseButton(0, true);
        Engine.BeginDrag(slot);
        Engine.SetObjectsUnderPointer(sectionObject);
        Engine.Drag(slot);
        Engine.Frame();
        bool lit = terrain.terrainSections[section].highlighted;
        Engine.SetMouseButton(0, false);
        Engine.Frame();
        Engine.EndDrag(slot);
        Engine.SetObjectsUnderPointer();
        Engine.Frame();
        return lit;
    }

    // Clicks the era button (advance to the next era when affordable)
    public static bool ClickEra() => Click(Inventory + "EraHolder/EraButton");

    // Clicks an upgrade slot: general (0 attack, 1 defense, 2 health, 3 income, 4 sentry) or unit (0-6 for units 1-7)
    public static bool ClickUpgrade(bool general, int slot) => Click(Inventory + (general ? "UpgradesPanelGeneral/Upgrade" : "UpgradesPanelUnits/Upgrade") + slot);

    // Runs the player loop for that much game time
    public static void Play(float seconds)
    {
        Engine.RunSeconds(seconds);
    }

    // The local player's PhotonPlayer (null outside the game scene)
    public static PhotonPlayerManager Player
    {
        get
        {
            GameObject player = GameObject.Find("/PhotonPlayer(Clone)");
            return player != null ? player.GetComponent<PhotonPlayerManager>() : null;
        }
    }

    public static T Find<T>(string path) where T : Component
    {
        GameObject go = GameObject.Find(path);
        return go != null ? go.GetComponent<T>() : null;
    }

    public static ResourceTracker Resources => Find<ResourceTracker>("/Canvas/ResourcePanel");
    public static TerrainManager Terrain => Find<TerrainManager>("/TerrainManager");
    public static GameManager Manager => Find<GameManager>("/GameManager");

    // A private field as the inspector shows it
    public static T Field<T>(object target, string name)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new System.MissingFieldException(target.GetType().Name, name);
    }

    // Living units of a commander (0-2) on the planet, commander and sentries not counted
    public static int LivingUnits(int commander)
    {
        PoolManager pool = Find<PoolManager>("/PoolManager");
        int count = 0;
        if (pool == null) return 0;
        foreach (KeyValuePair<int, Queue<GameObject>> entry in pool.GetUnitDictionary())
        {
            foreach (GameObject unit in entry.Value)
            {
                UnitStats stats = unit.GetComponentInChildren<UnitStats>();
                UnitManager manager = unit.GetComponentInChildren<UnitManager>();
                if (unit.activeSelf && stats != null && !stats.isDead && !stats.isCommander && !stats.isSentry && (int)manager.unitTag == commander)
                {
                    count++;
                }
            }
        }
        return count;
    }

    // Health of a commander's commander unit (0 when dead)
    public static int CommanderHealth(int commander)
    {
        PoolManager pool = Find<PoolManager>("/PoolManager");
        if (pool == null) return 0;
        foreach (KeyValuePair<int, Queue<GameObject>> entry in pool.GetUnitDictionary())
        {
            foreach (GameObject unit in entry.Value)
            {
                UnitStats stats = unit.GetComponentInChildren<UnitStats>();
                if (stats != null && stats.isCommander && (int)unit.GetComponentInChildren<UnitManager>().unitTag == commander)
                {
                    return stats.isDead ? 0 : stats.currentHealth;
                }
            }
        }
        return 0;
    }

    // The 24 sections' owners, one letter each (G, B, R, Y = desert)
    public static string SectionOwners()
    {
        StringBuilder sb = new StringBuilder();
        foreach (TerrainSection section in Terrain.terrainSections)
        {
            sb.Append(section.tagCheck.ToString()[0]);
        }
        return sb.ToString();
    }

    // The victory/defeat text once the game-over menu shows, else null
    public static string Result()
    {
        Text text = Find<Text>("/Canvas/GameOverMenu/WinLoseText");
        return text != null ? text.text : null;
    }

    // One report: turn, spawn round, each commander's resources, income, living units, the sections and capture points
    public static string Status()
    {
        PhotonPlayerManager player = Player;
        ResourceTracker resources = Resources;
        if (player == null || resources == null) return "(not in a game)";

        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("t={0,4:0}s  turn {1}  spawn round {2}\n", Time.time - GameStartTime, player.gameTurn, Field<long>(player, "spawnRound"));
        UpgradeTracker upgrades = Find<UpgradeTracker>("/Upgrades");
        int[] eras = { upgrades.greenEra, upgrades.blueEra, upgrades.redEra };
        for (int c = 0; c < 3; c++)
        {
            sb.AppendFormat("  {0,-6}{1} resources {2,6}  income {3,5}  units {4,3}  commander {5,4} hp  era {6}\n",
                HostAssets.CommanderNames[c], c == CrossSceneStaticInfo.CommanderSelection ? "*" : " ",
                resources.GetResourceAmount(c).ToInt(), resources.GetIncomeAmount(c).ToDouble(), LivingUnits(c), CommanderHealth(c), eras[c] + 1);
        }
        sb.Append("  sections ").Append(SectionOwners()).Append('\n');
        sb.Append("  capture points");
        foreach (int p in new[] { 4, 12, 20 })
        {
            TerrainSection section = Terrain.terrainSections[p];
            sb.AppendFormat("  {0}: {1} ({2} {3}%)", p, section.owner, section.newOnPoint, section.capturePercent);
        }
        return sb.ToString();
    }
}
