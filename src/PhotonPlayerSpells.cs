/*
 * Handles the local player's spell targeting and casting on a ring of terrain sections. Hovering
 * over a section with a dragged spell runs CheckNeighbours and then HighlightConnectedTerrain,
 * which decide whether the section is a legal target and set ss, canSpellCast and
 * spellCastSection. On the next left-button release, DisplayUpdate records the cast into the event
 * lists, which outside callers read and clear in pairs. Actions that come back tagged with a game
 * turn wait in the pending lists until GameUpdate for that turn applies them. Awake resolves scene
 * references only when the PhotonView is owned locally.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PhotonPlayerSpells : MonoBehaviour
{
    /// <summary>
    /// Spell prefabs that ActuallyCastSpell searches by GameObject name.
    /// </summary>
    [SerializeField] private GameObject[] allSpells;

    private PhotonView photonView;
    private SpellTracker spellTracker;
    private AudioManager audioManager;
    private SpellManager spellManager;
    private Image draggableSpell;
    public GameObject terrainSectionParent;
    private TerrainSection[] terrainSections;
    private GameObject spellOrganizer;
    private TerrainManager terrainManager;
    private UpgradeTracker upgradeTracker;
    /// <summary>
    /// Slot of the spell being dragged. HighlightConnectedTerrain refreshes it on hover, and the
    /// release handling in DisplayUpdate reuses it.
    /// </summary>
    private SpellSlot ss;
    /// <summary>
    /// Hovered section number and its two ring neighbours, written by CheckNeighbours and read by
    /// HighlightConnectedTerrain.
    /// </summary>
    private int selected;
    private int neighbourA;
    private int neighbourB;
    /// <summary>
    /// The local commander's own tag and the one section it may claim with an adjacent spell even
    /// when it owns no neighbour. Both are set in Awake.
    /// </summary>
    private Enums.Tag tagCheck;
    private int startLocationCheck;
    /// <summary>
    /// Highlighting sets this flag and section together. A mouse exit or a release resets the flag.
    /// </summary>
    private bool canSpellCast;
    private TerrainSection spellCastSection;

    // Variables for mouse over highlighting
    private PointerEventData pointer;
    private List<RaycastResult> raycastResults;
    /// <summary>
    /// True while a terrain object is under the pointer. mouseOverObject holds that object.
    /// </summary>
    private bool terrainMouseOver;
    private GameObject mouseOverObject;
    private GameObject selectedObject;
    /// <summary>
    /// Reused each frame to collect the terrain objects hit by the raycast.
    /// </summary>
    private HashSet<GameObject> hashSet;

    // Lists to store pending actions
    public List<System.Tuple<long, GameTurnTerrain>> pendingTerrain = new List<System.Tuple<long, GameTurnTerrain>>();
    public List<System.Tuple<long, GameTurnSpell>> pendingSpells = new List<System.Tuple<long, GameTurnSpell>>();

    // Attributes to store recent events
    private List<int> eventTerrain = new List<int>();
    private List<string> eventSpellName = new List<string>();
    private List<int> eventSpellSection = new List<int>();

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();

        // Every reference below is resolved only for the locally owned copy.
        if (photonView.IsMine)
        {
            spellTracker = GameObject.Find("/SpellOrganizer").GetComponent<SpellTracker>();
            audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
            spellManager = GameObject.Find("/Canvas/SpellSelectionPanel").GetComponent<SpellManager>();
            terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
            draggableSpell = GameObject.Find("/Canvas/DraggableSpell").GetComponent<Image>();

            spellOrganizer = GameObject.Find("/SpellOrganizer");

            upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();

            terrainSectionParent = GameObject.Find("/TerrainManager");
            if(terrainSectionParent != null)
            {
                terrainSections = terrainSectionParent.GetComponentsInChildren<TerrainSection>();
            }

            // Sections are numbered by their child order. This makes terrainSections[n] the
            // section whose sectionNumber is n, which ActuallyChangeTerrain and the neighbour
            // checks index on.
            for (int i = 0; i < terrainSections.Length; i++)
            {
                terrainSections[i].SetSectionNumber(i);
            }

            pointer = new PointerEventData(EventSystem.current);
            pointer.position = Input.mousePosition;
            raycastResults = new List<RaycastResult>();
            hashSet = new HashSet<GameObject>();

            // Commander 0 maps to Green with start 0, 1 to Blue with start 16, and 2 to Red with
            // start 8. Any other value leaves both fields at their defaults.
            switch (CrossSceneStaticInfo.CommanderSelection)
            {
                case 0:
                    tagCheck = Enums.Tag.Green;
                    startLocationCheck = 0;
                    break;
                case 1:
                    tagCheck = Enums.Tag.Blue;
                    startLocationCheck = 16;
                    break;
                case 2:
                    tagCheck = Enums.Tag.Red;
                    startLocationCheck = 8;
                    break;
                default:
                    break;
            }
        }
    }

    public void GameUpdate(long gameTurn)
    {
        // Spell modifiers tick before this turn's pending spells and then pending terrain are
        // applied.
        UpdateSpells();

        for (int i = 0; i < pendingSpells.Count; i++)
        {
            if(pendingSpells[i].Item1 == gameTurn) // Check if pending spell for this game turn
            {
                ActuallyCastSpell(pendingSpells[i].Item2);

                pendingSpells.Remove(pendingSpells[i]);
                // Stepping back after the removal keeps the entry that shifted into index i from
                // being skipped.
                i--;
            }
        }

        for (int i = 0; i < pendingTerrain.Count; i++)
        {
            if (pendingTerrain[i].Item1 == gameTurn) // Check if pending terrain for this game turn
            {
                ActuallyChangeTerrain(pendingTerrain[i].Item2);

                pendingTerrain.Remove(pendingTerrain[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Runs the hover logic, then turns a left-button release over a highlighted target into a
    /// recorded cast.
    /// </summary>
    public void DisplayUpdate()
    {
        CheckMouseOver(); // Do mouse over stuff

        // Check if terrain is clicked to be changed
        if (canSpellCast)
        {
            if (Input.GetMouseButtonUp(0) && spellCastSection.highlighted)
            {
                // Adjacent spells claim terrain. They queue only the section number and start the
                // cooldown here, and they bypass ActivateSpell, so no spell name is recorded.
                if (ss.spell.castOnAdjacent)
                {
                    eventTerrain.Add(spellCastSection.sectionNumber);

                    spellManager.SetCooldown(ss); // Start the cooldown
                }
                else
                {
                    ActivateSpell(spellCastSection);
                }

                // Cleared so that one release produces only one cast.
                canSpellCast = false;

                spellCastSection.UnHighlightTerrain();
            }
        }
    }

    // Set up mouse over highlighting
    private void CheckMouseOver()
    {
        // Raycasts through the UI event system at the current mouse position.
        pointer.position = Input.mousePosition;
        EventSystem.current.RaycastAll(pointer, raycastResults);

        if (!terrainMouseOver)
        {
            foreach (var y in raycastResults)
            {
                // A hit whose name contains "Panel" ends the scan, so terrain behind such a panel
                // is never entered.
                if (y.gameObject.name.Contains("Panel"))
                {
                    break;
                }
                if (y.gameObject.tag.Equals("Terrain"))
                {
                    mouseOverObject = y.gameObject;
                    MouseEnter(mouseOverObject.GetComponent<TerrainSection>());
                    terrainMouseOver = true;
                    break;
                }
            }
        }

        // While hovering, a different terrain object in the hits exits the old one.
        // mouseOverObject is left as it was, and the next frame's scan above enters the new
        // section.
        if (terrainMouseOver)
        {
            hashSet.Clear();

            foreach (var y in raycastResults)
            {
                if (y.gameObject.name.Contains("Panel"))
                {
                    break;
                }
                if (y.gameObject.tag.Equals("Terrain"))
                {
                    if (y.gameObject != mouseOverObject)
                    {
                        MouseExit(mouseOverObject.GetComponent<TerrainSection>());
                        terrainMouseOver = false;
                    }
                    hashSet.Add(y.gameObject);
                }
            }

            // Catch any missed transitions
            if (hashSet.Count == 0 && mouseOverObject != null)
            {
                MouseExit(mouseOverObject.GetComponent<TerrainSection>());
                terrainMouseOver = false;
                mouseOverObject = null;
            }
        }
    }

    /// <summary>
    /// Calls GameUpdate on every tracked spell instance, one spell list after another in a fixed
    /// order.
    /// </summary>
    private void UpdateSpells()
    {
        // Update all the modifiers for each spell in the tracker
        for (int i = 0; i < spellTracker.flourishSpells.Count; i++)
        {
            spellTracker.flourishSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.chillSpells.Count; i++)
        {
            spellTracker.chillSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.blazeSpells.Count; i++)
        {
            spellTracker.blazeSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.bloomSpells.Count; i++)
        {
            spellTracker.bloomSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.avalancheSpells.Count; i++)
        {
            spellTracker.avalancheSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.smokeScreenSpells.Count; i++)
        {
            spellTracker.smokeScreenSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.entangleSpells.Count; i++)
        {
            spellTracker.entangleSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.freezingRainSpells.Count; i++)
        {
            spellTracker.freezingRainSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.fireballSpells.Count; i++)
        {
            spellTracker.fireballSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.sproutSpells.Count; i++)
        {
            spellTracker.sproutSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.blizzardSpells.Count; i++)
        {
            spellTracker.blizzardSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.wildfireSpells.Count; i++)
        {
            spellTracker.wildfireSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.tornadoSpells.Count; i++)
        {
            spellTracker.tornadoSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.sandstormSpells.Count; i++)
        {
            spellTracker.sandstormSpells[i].GameUpdate();
        }
        for (int i = 0; i < spellTracker.quicksandSpells.Count; i++)
        {
            spellTracker.quicksandSpells[i].GameUpdate();
        }
    }

    // Start the cast process
    private void ActivateSpell(TerrainSection section)
    {
        // Reads the slot again from the dragged spell before starting its cooldown.
        ss = draggableSpell.GetComponent<DraggableSpell>().spellSlot;
        spellManager.SetCooldown(ss); // Start the cooldown

        // Only spells with a prefab get a name and section queued. The cooldown starts regardless.
        if (ss.spell.spellPrefab != null)
        {
            eventSpellName.Add(ss.spell.spellPrefab.name); // Add the name to the list
            eventSpellSection.Add(section.sectionNumber); // add the section to the list
        }
    }

    // Change terrain colour on mouse over
    private void MouseEnter(TerrainSection section)
    {
        // Must run first, because highlighting reads selected, neighbourA and neighbourB.
        CheckNeighbours(section);

        HighlightConnectedTerrain(tagCheck, startLocationCheck, section);
    }

    // Reset terrain on mouse exit
    private void MouseExit(TerrainSection section)
    {
        // Only a highlighted section is reset. Clearing canSpellCast means a later release off the
        // section casts nothing.
        if (section.highlighted == true)
        {
            canSpellCast = false;

            section.UnHighlightTerrain();
        }
    }

    // Check neighbours on terrain
    private void CheckNeighbours(TerrainSection section)
    {
        // The 24 sections form a ring that wraps at 0 and 23. For example, 0 gives neighbours 1
        // and 23, 23 gives 0 and 22, and 5 gives 6 and 4.
        selected = section.sectionNumber;

        if (selected == 0)
        {
            neighbourA = section.sectionNumber + 1;
            neighbourB = 23;
        }
        else if (selected == 23)
        {
            neighbourA = 0;
            neighbourB = section.sectionNumber - 1;
        }
        else
        {
            neighbourA = section.sectionNumber + 1;
            neighbourB = section.sectionNumber - 1;
        }
    }

    // Highlight all terrain depending on what tag it has
    private void HighlightConnectedTerrain(Enums.Tag tagCheck, int startLocation, TerrainSection section)
    {
        // The image is enabled only while a spell is being dragged. Otherwise nothing is
        // highlighted.
        if (draggableSpell.enabled)
        {
            ss = draggableSpell.GetComponent<DraggableSpell>().spellSlot;

            // Local player commander specific elite hexes catch
            switch (CrossSceneStaticInfo.CommanderSelection)
            {
                case 0:
                    if (section.blueEliteOnPoint || section.redEliteOnPoint)
                    {
                        return;
                    }
                    break;
                case 1:
                    if (section.greenEliteOnPoint || section.redEliteOnPoint)
                    {
                        return;
                    }
                    break;
                case 2:
                    if (section.blueEliteOnPoint || section.greenEliteOnPoint)
                    {
                        return;
                    }
                    break;
            }

            // Target rules are tried in order: castOnAll, then castOnClaimed, then castOnAdjacent,
            // then the per-colour flags. Only the first flag that is set is used.
            if (ss.spell.castOnAll)
            {
                canSpellCast = true;

                spellCastSection = section;

                section.HighlightTerrain();
            }
            else if (ss.spell.castOnClaimed)
            {
                // Claimed means the section already carries the local player's tag.
                if (section.tagCheck.Equals(tagCheck))
                {
                    canSpellCast = true;

                    spellCastSection = section;

                    section.HighlightTerrain();
                    return;
                }
            }
            else if (ss.spell.castOnAdjacent)
            {
                // A section with active defense rejects adjacent casts.
                if (section.defenseActive)
                {
                    return;
                }

                // Adjacent casts target only sections the player does not own. The start section
                // is always allowed. Any other section needs an owned ring neighbour. For example,
                // Blue (start 16) may target section 17 if 16 or 18 is Blue.
                if(section.tagCheck.Equals(tagCheck) == false)
                {
                    if (selected.Equals(startLocation))
                    {
                        canSpellCast = true;

                        spellCastSection = section;

                        section.HighlightTerrain();

                        return;
                    }
                    else if (terrainSections[neighbourA].tagCheck.Equals(tagCheck) || terrainSections[neighbourB].tagCheck.Equals(tagCheck))
                    {
                        canSpellCast = true;

                        spellCastSection = section;

                        section.HighlightTerrain();
                        return;
                    }
                }
            }
            else 
            {
                // Yellow sections need no owned neighbour. Green, Blue and Red sections each
                // require one.
                if (ss.spell.castOnYellow && section.tagCheck.Equals(Enums.Tag.Yellow))
                {
                    canSpellCast = true;

                    spellCastSection = section;

                    section.HighlightTerrain();
                    return;
                }

                if (ss.spell.castOnGreen && section.tagCheck.Equals(Enums.Tag.Green))
                {
                    if (terrainSections[neighbourA].tagCheck.Equals(tagCheck) || terrainSections[neighbourB].tagCheck.Equals(tagCheck))
                    {
                        canSpellCast = true;

                        spellCastSection = section;

                        section.HighlightTerrain();
                        return;
                    }
                }

                if (ss.spell.castOnBlue && section.tagCheck.Equals(Enums.Tag.Blue))
                {
                    if (terrainSections[neighbourA].tagCheck.Equals(tagCheck) || terrainSections[neighbourB].tagCheck.Equals(tagCheck))
                    {
                        canSpellCast = true;

                        spellCastSection = section;

                        section.HighlightTerrain();
                        return;
                    }
                }

                if (ss.spell.castOnRed && section.tagCheck.Equals(Enums.Tag.Red))
                {
                    if (terrainSections[neighbourA].tagCheck.Equals(tagCheck) || terrainSections[neighbourB].tagCheck.Equals(tagCheck))
                    {
                        canSpellCast = true;

                        spellCastSection = section;

                        section.HighlightTerrain();
                    }
                }
            }
        }
    }

    // Actually change this terrain to pass back to the GameManager
    private void ActuallyChangeTerrain(GameTurnTerrain gameTurnTerrain)
    {
        // secNum indexes the array directly, which depends on the numbering done in Awake.
        TerrainSection ts = terrainSections[gameTurnTerrain.secNum];
        ts.ChangeTerrainType(gameTurnTerrain.tagCheck);

        // add any defense points
        switch (gameTurnTerrain.tagCheck)
        {
            case Enums.Tag.Green:
                ts.TerrainDefenseOn(upgradeTracker.greenDefenseUp);
                break;
            case Enums.Tag.Blue:
                ts.TerrainDefenseOn(upgradeTracker.blueDefenseUp);
                break;
            case Enums.Tag.Red:
                ts.TerrainDefenseOn(upgradeTracker.redDefenseUp);
                break;
        }

        // Trigger audio
        FInt sectionZ = terrainManager.sectionZ[gameTurnTerrain.secNum] + FInt.Create(7.5);
        audioManager.TerrainSound(sectionZ, "terrain");

        // During the tutorial, a terrain change at step 3 advances the tutorial.
        if (CrossSceneStaticInfo.tutorialInProgress)
        {
            TutorialManager tm = GameObject.Find("/Canvas/TutorialPanel").GetComponent<TutorialManager>();

            if (tm.tutorialStep.Equals(3))
            {
                tm.TerrainPlaced();
            }
        }
    }

    // Actually cast the related spell once GameManager confirms
    public void ActuallyCastSpell(GameTurnSpell gameTurnSpell)
    {
        // The same offset value becomes the Z rotation of the spawned spell.
        FInt sectionZ = terrainManager.sectionZ[gameTurnSpell.secNum] + FInt.Create(7.5);

        // Every prefab whose name matches is spawned at the origin and parented under
        // SpellOrganizer, so duplicate names spawn more than one object.
        for (int i = 0; i < allSpells.Length; i++)
        {
            if(allSpells[i].name == gameTurnSpell.spellPrefabName)
            {
                GameObject go = Instantiate(allSpells[i].gameObject, Vector3.zero, Quaternion.Euler(0, 0, (float)sectionZ.ToDouble())); // Instantiate object

                go.transform.SetParent(spellOrganizer.transform); // Set parent
            }
        }
    }

    // Get the list of spells terrain back
    public List<int> GetTerrainSections()
    {
        // Returns the live list, not a copy. A caller holding it sees it emptied by
        // ClearTerrainSections.
        return eventTerrain;
    }

    // Clear the event terrain
    public void ClearTerrainSections()
    {
        eventTerrain.Clear();
    }

    // Get the list of spell names back
    public List<string> GetSpellNames()
    {
        // Also the live list. Clearing names without clearing sections would break the index
        // pairing with eventSpellSection.
        return eventSpellName;
    }

    // Clear the event spell names
    public void ClearSpellNames()
    {
        eventSpellName.Clear();
    }

    // Get the list of spell sections back
    public List<int> GetSpellSections()
    {
        return eventSpellSection;
    }

    // Clear the section names
    public void ClearSpellSections()
    {
        eventSpellSection.Clear();
    }
}
