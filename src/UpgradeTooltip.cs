/*
 * Fills the name and description texts from an Upgrade and shows the tooltip; hiding only
 * deactivates it and leaves the old texts in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeTooltip : MonoBehaviour
{
    [SerializeField]
    private Text upgradeNameText;
    [SerializeField]
    private Text upgradeDescriptionText;

    public void ShowTooltip(Upgrade upgrade)
    {
        upgradeNameText.text = upgrade.upgradeName;
        upgradeDescriptionText.text = upgrade.description;
        gameObject.SetActive(true);
    }

    public void HideTooltip()
    {
        gameObject.SetActive(false);
    }
}
