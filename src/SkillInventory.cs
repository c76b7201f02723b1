/*
 * Holds a panel of skill slots and fills them from a commander's spell and passive arrays. The
 * first five spells go into slots 0 to 4 and the first three passives into slots 0 to 2; the
 * selection-panel methods lay out any later entries from slot 0. The InGame methods then gather
 * the filled slots, in slot order, into lists stored on CrossSceneStaticInfo. ResetSkillsPanel
 * clears both the spell and the passive from every slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillInventory : MonoBehaviour
{
    [SerializeField]
    private Transform skillsParent;
    public SkillSlot[] skillSlots;

    public event System.Action<SkillSlot> OnBeginDragEvent;
    public event System.Action<SkillSlot> OnEndDragEvent;
    public event System.Action<SkillSlot> OnDragEvent;
    public event System.Action<SkillSlot> OnDropEvent;
    public event System.Action<SkillSlot> OnPointerEnterEvent;
    public event System.Action<SkillSlot> OnPointerExitEvent;

    void Start()
    {
        for (int i = 0; i < skillSlots.Length; i++)
        {
            skillSlots[i].OnBeginDragEvent += OnBeginDragEvent;
            skillSlots[i].OnEndDragEvent += OnEndDragEvent;
            skillSlots[i].OnDragEvent += OnDragEvent;
            skillSlots[i].OnDropEvent += OnDropEvent;
            skillSlots[i].OnPointerEnterEvent += OnPointerEnterEvent;
            skillSlots[i].OnPointerExitEvent += OnPointerExitEvent;
        }
    }

    void OnValidate()
    {
        if (skillsParent != null)
        {
            // Refreshes the slot array in the editor from the children of skillsParent, in
            // hierarchy order.
            skillSlots = skillsParent.GetComponentsInChildren<SkillSlot>();
        }
    }

    public void ResetSkillsPanel()
    {
        for (int i = 0; i < skillSlots.Length; i++)
        {
            skillSlots[i].spell = null;
            skillSlots[i].passive = null;
        }
    }

    public void SetupMandatorySpells(Commander commander)
    {
        // Only emptiness is checked, so any non-empty spell array must hold at least five entries
        // and the inventory at least five slots.
        if (commander.commanderSpells.Length != 0)
        {
            skillSlots[0].spell = Object.Instantiate(commander.commanderSpells[0]);
            skillSlots[1].spell = Object.Instantiate(commander.commanderSpells[1]);
            skillSlots[2].spell = Object.Instantiate(commander.commanderSpells[2]);
            skillSlots[3].spell = Object.Instantiate(commander.commanderSpells[3]);
            skillSlots[4].spell = Object.Instantiate(commander.commanderSpells[4]);
        }
    }

    public void SetupMandatoryPassives(Commander commander)
    {
        // Likewise, a non-empty passive array needs at least three entries.
        if (commander.commanderPassives.Length != 0)
        {
            skillSlots[0].passive = Object.Instantiate(commander.commanderPassives[0]);
            skillSlots[1].passive = Object.Instantiate(commander.commanderPassives[1]);
            skillSlots[2].passive = Object.Instantiate(commander.commanderPassives[2]);
        }
    }

    public void SetupSpellSelectionPanel(Commander commander)
    {
        int starts = 5;
        if (commander.commanderSpells.Length > starts)
        {
            // Entries after the first five fill slots from 0: with eight spells, slots 0 to 2 get
            // spells 5 to 7. Entries beyond the slot count are dropped.
            for (int i = 0; i < commander.commanderSpells.Length - starts && i < skillSlots.Length; i++)
            {
                skillSlots[i].spell = Object.Instantiate(commander.commanderSpells[i + starts]);
            }
        }
    }

    public void SetupPassiveSelectionPanel(Commander commander)
    {
        if (commander.commanderPassives.Length > 3)
        {
            // Same layout with an offset of three: the sixth passive, index 5, goes into slot 2.
            for (int i = 0; i < commander.commanderPassives.Length - 3 && i < skillSlots.Length; i++)
            {
                skillSlots[i].passive = Object.Instantiate(commander.commanderPassives[i + 3]);
            }
        }
    }

    public void SetupCommanderSpellsInGame()
    {
        // Empty slots are skipped, so list indices need not match slot indices; the static list is
        // replaced, not appended to.
        List<Spell> inventory = new List<Spell>();
        for (int i = 0; i < skillSlots.Length; i++)
        {
            if (skillSlots[i].spell != null)
            {
                inventory.Add(skillSlots[i].spell);
            }
        }
        CrossSceneStaticInfo.CommanderSpells = inventory;
    }

    public void SetupCommanderPassivesInGame()
    {
        List<Passive> inventory = new List<Passive>();
        for (int i = 0; i < skillSlots.Length; i++)
        {
            if (skillSlots[i].passive != null)
            {
                inventory.Add(skillSlots[i].passive);
            }
        }
        CrossSceneStaticInfo.CommanderPassives = inventory;
    }
}
