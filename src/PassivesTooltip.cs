/*
 * Fills the tooltip's name and description texts from a passive, and shows or hides the tooltip by
 * toggling its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class PassivesTooltip : MonoBehaviour
{
    [SerializeField]
    private Text passiveNameText;
    [SerializeField]
    private Text passiveDescriptionText;

    public void ShowTooltip(Passive passive)
    {
        passiveNameText.text = passive.passiveName;
        passiveDescriptionText.text = passive.description;
        gameObject.SetActive(true);
    }

    public void HideTooltip()
    {
        gameObject.SetActive(false);
    }
}
