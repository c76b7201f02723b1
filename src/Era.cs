/*
 * Displays one upgrade as an image and shows that upgrade's tooltip on hover. Assigning the
 * upgrade swaps in its artwork, or makes the image fully transparent when the value is null.
 * SetEraUpgrade stores a copy made with Instantiate instead of the passed asset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Era : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler    // didnt use photon equivalent because only the local player refs this in the button inspector
{
    [SerializeField] Image image;
    [SerializeField] Button button;
    [SerializeField] UpgradeTooltip upgradesTooltip;

    public bool allowTooltip = true;

    Color normalColor = Color.white;
    /// <summary>
    /// Alpha 0 makes the image invisible while no upgrade is set.
    /// </summary>
    Color disabledColor = new Color(1, 1, 1, 0);

    private Upgrade _upgrade;
    public Upgrade upgrade
    {
        get
        {
            return _upgrade;
        }
        set
        {
            _upgrade = value;
            if (_upgrade == null)
            {
                image.color = disabledColor;
                return;
            }
            image.sprite = _upgrade.artwork;
            image.color = normalColor;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (upgrade != null && allowTooltip)
        {
            upgradesTooltip.ShowTooltip(upgrade);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Hides the tooltip whatever allowTooltip says, so a tooltip shown before allowTooltip was
        // cleared still closes.
        if (upgrade != null)
        {
            upgradesTooltip.HideTooltip();
        }
    }

    public void SetEraUpgrade(Upgrade era)
    {
        // Instantiate clones the upgrade asset, so changes made to this copy leave the original
        // asset untouched.
        upgrade = Instantiate(era);
    }

}
