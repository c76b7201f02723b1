// The host's part (not the game's code): the player loop started from the command line.
//   dotnet run --project examples/Host -- <commander 0-2> <game seconds> [difficulty 0-2]
// Clicks through the main menu as a player would (commander, difficulty, single player), plays that many game
// seconds, and prints each game minute the turn, spawn round, each commander's resources, income and living
// units, the 24 sections' owners and the capture points, and the result when the game ends.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int commander) || commander < 0 || commander > 2
            || !float.TryParse(args[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
        {
            Console.Error.WriteLine("usage: dotnet run --project examples/Host -- <commander 0|1|2> <game seconds> [difficulty 0|1|2]");
            return 2;
        }
        int difficulty = args.Length > 2 && int.TryParse(args[2], out int d) ? d : 1;

        HostGame.StartSinglePlayer(commander, difficulty);
        if (HostGame.Player == null)
        {
            Console.Error.WriteLine("The game did not start.");
            PrintErrors();
            return 1;
        }
        Console.WriteLine("Single player as " + HostAssets.CommanderNames[commander] + ", difficulty " + difficulty);
        Console.WriteLine(HostGame.Status());

        float start = HostGame.GameStartTime;
        float nextReport = 60f;
        string result = null;
        int errorsShown = 0;
        float nextClicks = 0f;
        while (Time.time - start < seconds - 0.001f)
        {
            if (Time.time - start >= nextClicks - 0.001f)
            {
                if ((HostGame.Manager == null || !HostGame.Manager.endGame) && HostGame.CommanderHealth(commander) > 0)
                {
                    PlayerClicks(commander);
                }
                nextClicks += 2f;
            }
            // Up to the next of: the player's clicks, the minute's report, the end (one second at most)
            float now0 = Time.time - start;
            float until = System.Math.Min(System.Math.Min(nextClicks, nextReport), seconds);
            HostGame.Play(System.Math.Clamp(until - now0, 0.02f, 1f));
            errorsShown = PrintErrors(errorsShown);
            if (Time.time - start >= nextReport - 0.001f)
            {
                Console.WriteLine(HostGame.Status());
                nextReport += 60f;
            }
            string now = HostGame.Result();
            if (now != null && now != result)
            {
                result = now;
                Console.WriteLine(HostGame.Status());
                Console.WriteLine("Result: " + result);
            }
            if (HostGame.Manager != null && HostGame.Manager.endGame)
            {
                break;
            }
        }
        if (result == null)
        {
            Console.WriteLine(HostGame.Status());
            Console.WriteLine("Result: none yet after " + (Time.time - start).ToString("0") + " s");
        }
        return 0;
    }

    static bool right;

    // What the player does every two seconds, through the UI only: claim terrain next to their own, buy units
    // into the deployment grids, advance the era and research income when there is money to spare.
    static void PlayerClicks(int commander)
    {
        ResourceTracker resources = HostGame.Resources;
        TerrainManager terrain = HostGame.Terrain;
        int money = resources.GetResourceAmount(commander).ToInt();
        int deployed = 0;
        foreach (string panel in new[] { "UnitDeploymentPanelLeft", "UnitDeploymentPanelRight" })
        {
            foreach (UnitSlot slot in GameObject.Find("/Canvas/InventoryPanel/" + panel).GetComponentsInChildren<UnitSlot>())
            {
                if (slot.unit != null) deployed++;
            }
        }

        // Claim: the start section first, then any section beside the player's terrain, nearest first
        SpellSlot claim = HostGame.Find<SpellSlot>("/Canvas/SpellSelectionPanel/SpellSlot0");
        if (claim != null && claim.IsReady())
        {
            int start = new[] { 0, 16, 8 }[commander];
            Enums.Tag mine = (Enums.Tag)commander;
            TerrainSection[] sections = terrain.terrainSections;
            for (int distance = 0; distance <= 12; distance++)
            {
                bool cast = false;
                foreach (int i in new[] { (start + distance) % 24, (start - distance + 24) % 24 })
                {
                    bool besideMine = sections[(i + 1) % 24].tagCheck == mine || sections[(i + 23) % 24].tagCheck == mine;
                    if (sections[i].tagCheck != mine && !sections[i].defenseActive && (i == start || besideMine) && HostGame.CastSpell(0, i))
                    {
                        cast = true;
                        break;
                    }
                }
                if (cast) break;
            }
        }

        // Era and income when the army is there
        PhotonPlayerEra era = HostGame.Player.GetComponent<PhotonPlayerEra>();
        if (deployed >= 6 && era.upgrade != null && era.upgrade.chainUpgrade != null && money > era.upgrade.upgradeCost + 50)
        {
            HostGame.ClickEra();
            return;
        }
        if (deployed >= 4 && money > 250)
        {
            HostGame.ClickUpgrade(true, 3);
            money = resources.GetResourceAmount(commander).ToInt();
        }

        // Units: the dearest unlocked one that is affordable, left and right in turn
        Unit[] units = HostGame.Commanders[commander].commanderUnits;
        for (int n = units.Length; n >= 1; n--)
        {
            UnitSlot selection = HostGame.Find<UnitSlot>("/Canvas/InventoryPanel/UnitSelectionPanel/UnitSlot" + (n - 1));
            if (selection != null && !selection.locked && units[n - 1].unitCost <= money)
            {
                if (HostGame.BuyUnit(n, right) || HostGame.BuyUnit(n, !right))
                {
                    right = !right;
                }
                break;
            }
        }
    }

    static int PrintErrors(int shown = 0)
    {
        for (int i = shown; i < Engine.Errors.Count; i++)
        {
            if (i - shown < 10) Console.Error.WriteLine("error: " + Engine.Errors[i]);
        }
        return Engine.Errors.Count;
    }
}
