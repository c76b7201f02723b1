/*
 * Connects the spell slots to a drag icon. It fills slots with copies of the chosen spells,
 * unlocks them by era, and starts and advances their cooldowns. Dragging from a ready slot shows
 * the icon at the mouse and stores that slot on DraggableSpell. Releasing hides the icon and
 * clears the stored slot one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpellManager : MonoBehaviour
{
    private SpellSlot[] spellSlots;
    private UpgradeTracker upgradeTracker;
    private Image draggableSpell;
    private DraggableSpell draggable;

    private void Awake()
    {
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
        draggableSpell = GameObject.Find("/Canvas/DraggableSpell").GetComponent<Image>();
        draggable = draggableSpell.GetComponent<DraggableSpell>();
        draggableSpell.enabled = false;

        // Slots are collected from the children in hierarchy order, and each one's drag events are
        // routed here.
        spellSlots = GetComponentsInChildren<SpellSlot>();
        for (int i = 0; i < spellSlots.Length; i++)
        {
            spellSlots[i].OnBeginDragEvent += BeginDrag;
            spellSlots[i].OnDragEvent += Drag;
            spellSlots[i].OnEndDragEvent += EndDrag;
        }
    }

    public void InitializeSpells(List<Spell> selectedSpells)
    {
        if (selectedSpells != null)
        {
            for (int i = 0; i < selectedSpells.Count && i < spellSlots.Length; i++)
            {
                // Each slot gets its own copy of the spell asset, and spells beyond the slot count
                // are ignored.
                spellSlots[i].spell = Object.Instantiate(selectedSpells[i]);
            }
        }
        // Spells of era 0 unlock right away.
        ActivateSpellSlot(0);
    }

    public void ActivateSpellSlot(int era)
    {
        for (int i = 0; i < spellSlots.Length; i++)
        {
            // This only ever unlocks, so a slot never relocks and an empty slot stays locked.
            if (spellSlots[i].spell != null && spellSlots[i].spell.unlockEra <= era)
            {
                spellSlots[i].unlocked = true;
            }
        }
    }

    public void SetCooldown(SpellSlot spellSlot)
    {
        // The asset's float cooldown enters fixed point here and is scaled by the passive
        // multiplier when the local commander has that passive.
        FInt cooldown = FInt.Create(spellSlot.spell.spellCooldown);
        if (upgradeTracker.GetSpellCooldownPassive(CrossSceneStaticInfo.CommanderSelection))
        {
            cooldown = cooldown * CrossSceneStaticInfo.spellCooldownPassive;
        }
        spellSlot.SetCooldown(cooldown);
    }

    public void CooldownGameUpdate()
    {
        for (int i = 0; i < spellSlots.Length; i++)
        {
            spellSlots[i].CooldownGameUpdate();
        }
    }

    public void CooldownDisplayUpdate()
    {
        for (int i = 0; i < spellSlots.Length; i++)
        {
            spellSlots[i].CooldownDisplayUpdate();
        }
    }

    private void BeginDrag(SkillSlot skillSlot)
    {
        SpellSlot spellSlot = (SpellSlot)skillSlot;
        // A drag from an empty, locked or cooling slot shows no icon, and Drag and EndDrag then do
        // nothing.
        if (spellSlot.IsReady())
        {
            draggable.spellSlot = spellSlot;
            draggableSpell.sprite = spellSlot.spell.artwork;
            draggableSpell.transform.position = Input.mousePosition;
            draggableSpell.enabled = true;
        }
    }

    private void Drag(SkillSlot skillSlot)
    {
        if (draggableSpell.enabled)
        {
            draggableSpell.transform.position = Input.mousePosition;
        }
    }

    private void EndDrag(SkillSlot skillSlot)
    {
        if (draggableSpell.enabled)
        {
            draggableSpell.enabled = false;
            StartCoroutine(ClearSpellSlot());
        }
    }

    // PhotonPlayerSpells reads the slot on the mouse up of this frame
    private IEnumerator ClearSpellSlot()
    {
        // If a new drag starts before the next frame, the icon is enabled again and the new slot
        // reference is kept.
        yield return null;
        if (!draggableSpell.enabled)
        {
            draggable.spellSlot = null;
        }
    }
}
