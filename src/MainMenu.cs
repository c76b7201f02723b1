/*
 * Drives the main menu. Choosing a commander rebuilds the four skill panels, and drag events from
 * those panels swap spells or passives between slots. Awake wires the begin-drag, drop and
 * end-drag events of each inventory. Begin-drag records the source slot and whether it holds a
 * spell, a drop on a matching, non-mandatory slot swaps the contents, and end-drag clears the
 * record. Choices are written to CrossSceneStaticInfo, and StartGame sets up the in-game loadouts
 * before handing off to the lobby controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private Commander[] commanders;
    [SerializeField] private QuickStartLobbyController quickStartLobbyController;
    [SerializeField] private SkillInventory spellLoadout;
    [SerializeField] private SkillInventory spellSelection;
    [SerializeField] private SkillInventory passiveLoadout;
    [SerializeField] private SkillInventory passiveSelection;
    [SerializeField] private Dropdown difficultyDropdown;

    /// <summary>
    /// Source slot of the current drag; null when no valid drag is in progress.
    /// </summary>
    private SkillSlot draggedSlot;
    /// <summary>
    /// Tells the drop handlers which kind of skill was picked up, so a spell is never swapped into
    /// a passive slot or the reverse.
    /// </summary>
    private bool draggingSpell;

    private void Awake()
    {
        spellLoadout.OnBeginDragEvent += BeginDragSpell;
        spellSelection.OnBeginDragEvent += BeginDragSpell;
        passiveLoadout.OnBeginDragEvent += BeginDragPassive;
        passiveSelection.OnBeginDragEvent += BeginDragPassive;
        spellLoadout.OnDropEvent += DropSpell;
        spellSelection.OnDropEvent += DropSpell;
        passiveLoadout.OnDropEvent += DropPassive;
        passiveSelection.OnDropEvent += DropPassive;
        spellLoadout.OnEndDragEvent += EndDrag;
        spellSelection.OnEndDragEvent += EndDrag;
        passiveLoadout.OnEndDragEvent += EndDrag;
        passiveSelection.OnEndDragEvent += EndDrag;
    }

    private void Start()
    {
        // Restores the previous commander and difficulty when the menu scene loads again.
        SelectCommander(CrossSceneStaticInfo.CommanderSelection);
        difficultyDropdown.value = CrossSceneStaticInfo.singlePlayerDifficulty;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SelectCommander(int commander)
    {
        CrossSceneStaticInfo.CommanderSelection = commander;

        // Panels are cleared before they are filled, so skills from the previous commander don't
        // remain.
        spellLoadout.ResetSkillsPanel();
        spellSelection.ResetSkillsPanel();
        passiveLoadout.ResetSkillsPanel();
        passiveSelection.ResetSkillsPanel();

        // commander indexes commanders directly; a value out of range throws after all four panels
        // have already been reset.
        spellLoadout.SetupMandatorySpells(commanders[commander]);
        spellSelection.SetupSpellSelectionPanel(commanders[commander]);
        passiveLoadout.SetupMandatoryPassives(commanders[commander]);
        passiveSelection.SetupPassiveSelectionPanel(commanders[commander]);
    }

    public void SetDifficulty(int difficulty)
    {
        CrossSceneStaticInfo.singlePlayerDifficulty = difficulty;
    }

    public void StartSinglePlayer()
    {
        CrossSceneStaticInfo.tutorialInProgress = false;
        StartGame(true);
    }

    public void StartTutorial()
    {
        CrossSceneStaticInfo.tutorialInProgress = true;
        StartGame(true);
    }

    public void StartQuickStart()
    {
        CrossSceneStaticInfo.tutorialInProgress = false;
        StartGame(false);
    }

    private void StartGame(bool singlePlayer)
    {
        CrossSceneStaticInfo.singlePlayer = singlePlayer;
        // Both loadouts are set up before the lobby controller is called, in single-player and
        // quick-start alike.
        spellLoadout.SetupCommanderSpellsInGame();
        passiveLoadout.SetupCommanderPassivesInGame();

        if (singlePlayer)
        {
            quickStartLobbyController.SinglePlayer();
        }
        else
        {
            quickStartLobbyController.QuickStart();
        }
    }

    private void BeginDragSpell(SkillSlot skillSlot)
    {
        // Empty slots and the first five loadout slots cannot start a drag. A selection-panel slot
        // is never mandatory, because IndexOf returns -1 for a slot that is not in the loadout.
        if (skillSlot.spell != null && !Mandatory(spellLoadout, skillSlot, 5))
        {
            draggedSlot = skillSlot;
            draggingSpell = true;
        }
    }

    private void BeginDragPassive(SkillSlot skillSlot)
    {
        if (skillSlot.passive != null && !Mandatory(passiveLoadout, skillSlot, 3))
        {
            draggedSlot = skillSlot;
            draggingSpell = false;
        }
    }

    private void DropSpell(SkillSlot skillSlot)
    {
        if (draggedSlot != null && draggingSpell && !Mandatory(spellLoadout, skillSlot, 5))
        {
            // Swaps the contents. Dropping onto an empty slot moves the spell and leaves the
            // source slot empty.
            Spell spell = skillSlot.spell;
            skillSlot.spell = draggedSlot.spell;
            draggedSlot.spell = spell;
        }
    }

    private void DropPassive(SkillSlot skillSlot)
    {
        if (draggedSlot != null && !draggingSpell && !Mandatory(passiveLoadout, skillSlot, 3))
        {
            Passive passive = skillSlot.passive;
            skillSlot.passive = draggedSlot.passive;
            draggedSlot.passive = passive;
        }
    }

    private void EndDrag(SkillSlot skillSlot)
    {
        // Clearing the source here keeps a later drop from swapping with a stale slot.
        draggedSlot = null;
    }

    // The loadout's first slots hold the commander's mandatory spells (5) and passives (3)
    private bool Mandatory(SkillInventory loadout, SkillSlot skillSlot, int count)
    {
        // With count 5, loadout indices 0 to 4 are locked. Index 5, or -1 for a slot outside this
        // loadout, is free.
        int index = System.Array.IndexOf(loadout.skillSlots, skillSlot);
        return index >= 0 && index < count;
    }
}
