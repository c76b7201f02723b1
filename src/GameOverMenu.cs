/*
 * Restyles the end-of-game panel. SetVictory shows an orange victory label on gold, and SetDefeat
 * picks the label and background colour from the message string.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverMenu : MonoBehaviour
{
    [SerializeField] Text winLoseText;
    [SerializeField] Image background;

    public bool menuVisible = false;

    Color darkorange = new Color(1f, 0.55f, 0f, 1f);
    Color gold = new Color(1f, 0.85f, 0f, 1f);
    Color tomato = new Color(0.78f, 0.24f, 0f, 1);
    Color black = new Color(0, 0, 0, 1);
    Color grey = new Color(0.2f, 0.2f, 0.2f, 1);
    Color white = new Color(1, 1, 1, 1);
    Color green = new Color(0f, 0.6f, 0f, 1);
    Color blue = new Color(0f, 0.6f, 1f, 1);

    public void SetVictory()
    {
        winLoseText.text = "VICTORY";
        winLoseText.color = darkorange;
        background.color = gold;
    }

    public void SetDefeat(string message)
    {
        // The text is reset to white first, so a panel that was set to victory earlier loses its
        // orange text.
        winLoseText.color = Color.white;
        // Matches exact, case-sensitive strings. Any other message leaves the earlier text and
        // background in place but still turns the text white.
        if (message == "DEFEAT")
        {
            winLoseText.text = message;
            background.color = tomato;
        }
        else if (message == "NATURE")
        {
            // Faction names get a suffix, for example "FROST" shows as "FROST WINS"; a plain
            // DEFEAT is shown as it is.
            winLoseText.text = message + " WINS";
            background.color = green;
        }
        else if (message == "FROST")
        {
            winLoseText.text = message + " WINS";
            background.color = blue;
        }
        else if (message == "FIRE")
        {
            winLoseText.text = message + " WINS";
            background.color = Color.red;
        }
    }
}
