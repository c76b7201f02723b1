/*
 * Drives the era research button for one player. Awake finds the scene's shared UI and managers by
 * path and wires the era button. On the locally owned instance, it loads the selected commander's
 * first era upgrade. A click calls AdvanceEra, which pays the cost and starts a countdown.
 * GameUpdate advances that countdown one FInt step per call, and DisplayUpdate draws it. When
 * research finishes, ResearchComplete moves to the next upgrade in the chain, pushes the new era
 * to the upgrade, unit and spell managers, and records an event id. Callers read these ids with
 * GetUpgradeIDs and then empty the list with ClearUpgradeIDs.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhotonPlayerEra : MonoBehaviour
{
    PhotonView photonView;

    [SerializeField]
    private Commander[] commander;

    private GameManager gameManager;

    public Image image;
    public Button button;
    public GameObject cooldown;

    public ResourceTracker resourceTracker;
    public UpgradeTooltip upgradesTooltip;
    public UpgradeManager upgradeManagerGeneral;
    public UpgradeManager upgradeManagerUnits;
    public SpellManager spellManager;
    public UnitInventoryManager unitInventoryManager;
    public UpgradeTracker upgradeTracker;
    public Era eraScript;

    /// <summary>
    /// Filled by ResearchComplete and emptied only by ClearUpgradeIDs.
    /// </summary>
    List<int> eventUpgradeIds = new List<int>();

    private Color normalColor = Color.white;
    private Color disabledColor = new Color(1f, 1f, 1f, 0f);

    private int era;
    private bool researching = false;

    /// <summary>
    /// time is the research left and researchTime its full length. percentCheck is their ratio
    /// clamped to 0 to 1, and percentCooldown is the same ratio as a float for drawing.
    /// </summary>
    private FInt percentCheck, researchTime, time;
    private float percentCooldown;

    private Upgrade _upgrade;
    public Upgrade upgrade
    {
        get
        {
            return _upgrade;
        }

        // Setting null makes the button image fully transparent. Otherwise it shows the upgrade's
        // artwork at full opacity.
        set
        {
            _upgrade = value;

            if (_upgrade == null)
            {
                image.color = disabledColor;
            }
            else
            {
                image.sprite = _upgrade.artwork;
                image.color = normalColor;
            }
        }
    }

    private void Awake()
    {
        // These absolute scene paths must exist, or GetComponent is called on a null result when
        // the object loads.
        gameManager = GameObject.Find("/GameManager").GetComponent<GameManager>();
        cooldown = GameObject.Find("/Canvas/InventoryPanel/EraHolder/EraCooldown");
        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();
        upgradesTooltip = GameObject.Find("/Canvas/InventoryPanel/UpgradeTooltipPanel").GetComponent<UpgradeTooltip>();
        upgradeManagerGeneral = GameObject.Find("/Canvas/InventoryPanel/UpgradesPanelGeneral").GetComponent<UpgradeManager>();
        upgradeManagerUnits = GameObject.Find("/Canvas/InventoryPanel/UpgradesPanelUnits").GetComponent<UpgradeManager>();
        spellManager = GameObject.Find("/Canvas/SpellSelectionPanel").GetComponent<SpellManager>();
        unitInventoryManager = GameObject.Find("/Canvas/InventoryPanel").GetComponent<UnitInventoryManager>();
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
        eraScript = GameObject.Find("/Canvas/InventoryPanel/EraHolder/EraButton").GetComponent<Era>();
        image = GameObject.Find("/Canvas/InventoryPanel/EraHolder/EraButton").GetComponent<Image>();
        button = GameObject.Find("/Canvas/InventoryPanel/EraHolder/EraButton").GetComponent<Button>();
        // Every instance adds a listener to the same button, but Click acts only for the locally
        // owned one.
        button.onClick.AddListener(Click);

        photonView = GetComponent<PhotonView>();
        if (photonView.IsMine)
        {
            Commander commanderLocal = commander[CrossSceneStaticInfo.CommanderSelection];
            // A copy of the commander's era asset is used as the current upgrade. The managers
            // receive era while it is still 0.
            upgrade = Instantiate(commanderLocal.era);
            upgradeManagerGeneral.era = era;
            upgradeManagerUnits.era = era;
            eraScript.SetEraUpgrade(commanderLocal.era);
        }
    }

    private void OnDestroy()
    {
        button.onClick.RemoveListener(Click);
    }

    public void GameUpdate()
    {
        if (researching)
        {
            eraScript.allowTooltip = false;
            // The check runs before the decrement, so completion happens on the tick after time
            // reaches zero or below.
            if (time > FInt._0)
            {
                time -= FInt.TIME_STEP;

                // This ratio is the fraction still remaining. For example, with researchTime 3 and
                // time 1.5, the ratio is 0.5 and the overlay shows at half height. The overlay
                // shrinks as research proceeds.
                percentCheck = time / researchTime;

                if(percentCheck > FInt._1)
                {
                    percentCheck = FInt._1;
                }
                else if(percentCheck < FInt._0)
                {
                    percentCheck = FInt._0;
                }

                percentCooldown = (float)percentCheck.ToDouble();
            }
            else
            {
                ResearchComplete();
                researching = false;
                cooldown.SetActive(false);
                eraScript.allowTooltip = true;
            }
        }
    }

    public void DisplayUpdate()
    {
        if (researching)
        {
            // Only the y scale changes, so the overlay shrinks vertically.
            cooldown.transform.localScale = new Vector3(1f, percentCooldown, 1f);
        }
    }

    public void AdvanceEra()
    {
        // The last upgrade in the chain has no successor, so clicking does nothing.
        if (upgrade.chainUpgrade != null)
        {
            FInt upgradeCost;

            if(upgradeTracker.GetUpgradeCostPassive(CrossSceneStaticInfo.CommanderSelection))
            {
                // With the cost passive active, a base cost of 100 becomes 100 times
                // upgradeCostPassive.
                upgradeCost = FInt.Create(upgrade.upgradeCost) * CrossSceneStaticInfo.upgradeCostPassive;
            }
            else
            {
                upgradeCost = FInt.Create(upgrade.upgradeCost);
            }

            // If resources are short, nothing is charged and no research starts.
            if (resourceTracker.GetResourceAmount(CrossSceneStaticInfo.CommanderSelection) >= upgradeCost)
            {
                resourceTracker.RemoveResourceAmount(CrossSceneStaticInfo.CommanderSelection, upgradeCost);
                // The button stays disabled until ResearchComplete re-enables it.
                button.interactable = false;

                if (upgradeTracker.GetUpgradeSpeedPassive(CrossSceneStaticInfo.CommanderSelection))
                {
                    researchTime = FInt.Create(upgrade.upgradeTime) * CrossSceneStaticInfo.upgradeSpeedPassive;
                }
                else
                {
                    researchTime = FInt.Create(upgrade.upgradeTime);
                }

                time = researchTime;

                cooldown.SetActive(true);
                researching = true;
            }
        }
    }

    private void ResearchComplete()
    {
        // Queues id 0 for whoever next reads GetUpgradeIDs.
        eventUpgradeIds.Add(0);

        upgrade = upgrade.chainUpgrade;
        eraScript.SetEraUpgrade(upgrade);
        // The new upgrade's unlockLevel becomes the era number that gates upgrade slots, unit
        // slots and spell slots.
        era = upgrade.unlockLevel;

        upgradeManagerGeneral.era = era;
        upgradeManagerGeneral.RefreshUpgradeSlots();

        upgradeManagerUnits.era = era;
        upgradeManagerUnits.RefreshUpgradeSlots();

        unitInventoryManager.era = era;
        unitInventoryManager.RefreshUnitSelectionSlots();

        spellManager.ActivateSpellSlot(era);

        button.interactable = true;

        // On the final era the button stays disabled. Its disabled tint is set to white so the
        // artwork is not dimmed.
        if (upgrade.chainUpgrade == null)
        {
            button.interactable = false;

            ColorBlock cb = button.colors;
            cb.disabledColor = Color.white;
            button.colors = cb;
        }
    }

    private void Click()
    { 
        // Every instance listens to the same button, so this check keeps remote players' instances
        // from spending this player's resources.
        if (photonView.IsMine)
        {
            AdvanceEra();

            if(CrossSceneStaticInfo.tutorialInProgress)
            {
                TutorialManager tm = GameObject.Find("/Canvas/TutorialPanel").GetComponent<TutorialManager>();

                // The tutorial moves on only when it is waiting at step 1.
                if (tm.tutorialStep.Equals(1))
                {
                    tm.EraButtonClicked();
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so ClearUpgradeIDs also empties what an earlier
    /// caller holds.
    /// </summary>
    public List<int> GetUpgradeIDs()
    {
        return eventUpgradeIds;
    }

    public void ClearUpgradeIDs()
    {
        eventUpgradeIds.Clear();
    }
}
