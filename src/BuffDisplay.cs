/*
 * Shows or hides eight sprite icons, one per status effect on a unit. Each setter turns its icon
 * on only while the display is not hidden. After HideBuffs sets the flag, setter calls keep icons
 * off until ResetBuffs clears it. Both of those switch every icon off through SetAllIcons.
 * SetBuffDisplaySortOrder places all icons three sorting orders above the order it is given.
 */
using UnityEngine;

public class BuffDisplay : MonoBehaviour
{
    [SerializeField] private SpriteRenderer cheatDeathIcon = null;
    [SerializeField] private SpriteRenderer leafedIcon = null;
    [SerializeField] private SpriteRenderer poisonIcon = null;
    [SerializeField] private SpriteRenderer shatterIcon = null;
    [SerializeField] private SpriteRenderer smolderIcon = null;
    [SerializeField] private SpriteRenderer sparkedIcon = null;
    [SerializeField] private SpriteRenderer stunIcon = null;
    [SerializeField] private SpriteRenderer thornsIcon = null;

    /// <summary>
    /// While true, every setter writes false whatever its argument. Clearing it does not bring back
    /// earlier icons; each reappears only when its setter is next called with true.
    /// </summary>
    private bool hidden;

    public void CheatDeath(bool value)
    {
        // Example: CheatDeath(true) after HideBuffs leaves the icon off, and so does the same call
        // after ResetBuffs followed by CheatDeath(false).
        cheatDeathIcon.enabled = value && !hidden;
    }

    public void Leafed(bool value)
    {
        leafedIcon.enabled = value && !hidden;
    }

    public void Poison(bool value)
    {
        poisonIcon.enabled = value && !hidden;
    }

    public void Shatter(bool value)
    {
        shatterIcon.enabled = value && !hidden;
    }

    public void Smolder(bool value)
    {
        smolderIcon.enabled = value && !hidden;
    }

    public void Sparked(bool value)
    {
        sparkedIcon.enabled = value && !hidden;
    }

    public void Stun(bool value)
    {
        stunIcon.enabled = value && !hidden;
    }

    public void Thorns(bool value)
    {
        thornsIcon.enabled = value && !hidden;
    }

    //Unit died: no icons until the unit is set up again
    public void HideBuffs()
    {
        hidden = true;
        SetAllIcons(false);
    }

    //Unit (re)spawned: all icons off, shown again as buffs come
    public void ResetBuffs()
    {
        hidden = false;
        SetAllIcons(false);
    }

    public void SetBuffDisplaySortOrder(int sortingOrder)
    {
        // Example: order 10 puts every icon at 13, in front of the unit's own sprites at 10 to 12
        // when they share a sorting layer.
        cheatDeathIcon.sortingOrder = sortingOrder + 3;
        leafedIcon.sortingOrder = sortingOrder + 3;
        poisonIcon.sortingOrder = sortingOrder + 3;
        shatterIcon.sortingOrder = sortingOrder + 3;
        smolderIcon.sortingOrder = sortingOrder + 3;
        sparkedIcon.sortingOrder = sortingOrder + 3;
        stunIcon.sortingOrder = sortingOrder + 3;
        thornsIcon.sortingOrder = sortingOrder + 3;
    }

    private void SetAllIcons(bool value)
    {
        // Ignores the hidden flag, unlike the per-buff setters.
        cheatDeathIcon.enabled = value;
        leafedIcon.enabled = value;
        poisonIcon.enabled = value;
        shatterIcon.enabled = value;
        smolderIcon.enabled = value;
        sparkedIcon.enabled = value;
        stunIcon.enabled = value;
        thornsIcon.enabled = value;
    }
}
