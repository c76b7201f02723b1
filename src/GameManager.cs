/*
 * Keeps match-level state: the camera key bindings, the tutorial panel, the turn label, which of
 * the three commanders (0 green, 1 blue, 2 red) have died, and sentry kill rewards. Each commander
 * death recounts the survivors. Once at most one is left, it sets endGame and shows victory or
 * defeat through MenuManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    [SerializeField] private Text gameTurnText = null;

    private MenuManager menuManager;
    private ResourceTracker resourceTracker;
    private GameObject tutorialPanel;

    //Camera key binds
    public Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>();

    public bool showHealthBars = true;
    public bool endGame = false;
    public bool greenDeath = false;
    public bool blueDeath = false;
    public bool redDeath = false;

    private FInt sentryKillReward = FInt.Create(100);

    void Awake()
    {
        // Collaborators are found by absolute hierarchy path, so these objects must exist under
        // these names when Awake runs.
        menuManager = GameObject.Find("/Canvas").GetComponent<MenuManager>();
        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();
        tutorialPanel = GameObject.Find("/Canvas/TutorialPanel");

        // Add throws on a repeated name, so these bindings can be added only once per instance.
        keys.Add("Top", KeyCode.W);
        keys.Add("TopRight", KeyCode.E);
        keys.Add("BotRight", KeyCode.D);
        keys.Add("Bot", KeyCode.S);
        keys.Add("BotLeft", KeyCode.A);
        keys.Add("TopLeft", KeyCode.Q);

        tutorialPanel.SetActive(CrossSceneStaticInfo.tutorialInProgress);
    }

    public void SetGameTurn(long turn)
    {
        if (gameTurnText != null)
        {
            gameTurnText.text = turn.ToString();
        }
    }

    public void CommanderDeath(int commander)
    {
        // After the match is decided, later deaths change nothing.
        if (endGame)
        {
            return;
        }

        switch (commander)
        {
            case 0:
                greenDeath = true;
                break;
            case 1:
                blueDeath = true;
                break;
            case 2:
                redDeath = true;
                break;
        }

        // winner ends as the last living commander checked, which names the survivor only when one
        // remains: with green and red dead, commandersAlive is 1 and winner is 1.
        int commandersAlive = 0;
        int winner = -1;
        if (!greenDeath)
        {
            commandersAlive += 1;
            winner = 0;
        }
        if (!blueDeath)
        {
            commandersAlive += 1;
            winner = 1;
        }
        if (!redDeath)
        {
            commandersAlive += 1;
            winner = 2;
        }

        if (commandersAlive <= 1)
        {
            endGame = true;
            if (winner == CrossSceneStaticInfo.CommanderSelection)
            {
                menuManager.VictoryStuff();
            }
            else
            {
                // The local player lost, and the label passed depends on which commander survived.
                switch (winner)
                {
                    case 0:
                        menuManager.DefeatStuff(true, "NATURE");
                        break;
                    case 1:
                        menuManager.DefeatStuff(true, "FROST");
                        break;
                    case 2:
                        menuManager.DefeatStuff(true, "FIRE");
                        break;
                }
            }
        }
        else if (commander == CrossSceneStaticInfo.CommanderSelection)
        {
            // While two or more commanders live, only the local player's own death shows a screen,
            // passing false where the end-of-match calls pass true.
            menuManager.DefeatStuff(false, "DEFEAT");
        }
    }

    //A destroyed sentry rewards the commander whose unit destroyed it
    public void KillReward(Enums.Tag killer)
    {
        // Colour tags map to the same commander indices as above, and any other tag earns nothing.
        switch (killer)
        {
            case Enums.Tag.Green:
                resourceTracker.AddResources(0, sentryKillReward);
                break;
            case Enums.Tag.Blue:
                resourceTracker.AddResources(1, sentryKillReward);
                break;
            case Enums.Tag.Red:
                resourceTracker.AddResources(2, sentryKillReward);
                break;
        }
    }
}
