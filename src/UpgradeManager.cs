/*
 * Sells timed research from a row of upgrade buttons, one per Era child, each indexed alike in the
 * per-slot arrays and in the serialized cooldowns. A click pays the cost, starts a countdown and
 * shows the slot's cooldown overlay. CooldownGameUpdate advances every running countdown by
 * FInt.TIME_STEP, and CooldownDisplayUpdate scales the overlays from the stored fraction. A
 * finished research records its upgradeId, replaces the slot with its chainUpgrade or empties it,
 * and refreshes the buttons. The ids pile up until a caller reads them with GetUpgradeIDs and
 * calls ClearUpgradeIDs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeManager : MonoBehaviour
{
    [SerializeField]
    private GameObject[] cooldowns;

    public int era;

    private ResourceTracker resourceTracker;
    private UpgradeTracker upgradeTracker;

    private Era[] upgradeSlots;
    private Button[] buttons;

    private bool[] researching;
    private FInt[] researchTime;
    private FInt[] time;
    private float[] percentCooldown;

    /// <summary>
    /// Ids of finished research, kept until ClearUpgradeIDs; GetUpgradeIDs hands out this same
    /// list, not a copy.
    /// </summary>
    private List<int> eventUpgradeIds = new List<int>();

    private void Awake()
    {
        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();

        upgradeSlots = GetComponentsInChildren<Era>();
        buttons = new Button[upgradeSlots.Length];
        researching = new bool[upgradeSlots.Length];
        researchTime = new FInt[upgradeSlots.Length];
        time = new FInt[upgradeSlots.Length];
        percentCooldown = new float[upgradeSlots.Length];

        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            // A fresh local on each pass gives each listener its own slot; capturing i would make
            // every button use the loop's final value.
            int slot = i;
            buttons[i] = upgradeSlots[i].GetComponent<Button>();
            buttons[i].onClick.AddListener(() => Click(slot));
        }
    }

    public void InitializeStartingUpgrades(List<Upgrade> startingUpgrades)
    {
        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            if (i < startingUpgrades.Count)
            {
                upgradeSlots[i].SetEraUpgrade(startingUpgrades[i]);
            }
            else
            {
                // Slots past the end of the list are left empty, and RefreshUpgradeSlots then
                // disables them.
                upgradeSlots[i].upgrade = null;
            }
        }

        RefreshUpgradeSlots();
    }

    public void RefreshUpgradeSlots()
    {
        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            // A button is clickable only with an upgrade present, its unlockLevel reached by era,
            // and no research running in the slot.
            buttons[i].interactable = upgradeSlots[i].upgrade != null && upgradeSlots[i].upgrade.unlockLevel <= era && !researching[i];
        }
    }

    public void CooldownGameUpdate()
    {
        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            if (!researching[i])
            {
                continue;
            }

            // If researchTime is three TIME_STEPs, time goes 3, 2, 1, 0 over three calls and the
            // fourth call completes it. A zero upgradeTime starts time at zero, so the next call
            // completes it without dividing.
            if (time[i] > FInt._0)
            {
                time[i] -= FInt.TIME_STEP;

                // The fraction still to go, 1 at the start, kept between 0 and 1 for the overlay.
                FInt percentCheck = time[i] / researchTime[i];

                if (percentCheck > FInt._1)
                {
                    percentCheck = FInt._1;
                }
                else if (percentCheck < FInt._0)
                {
                    percentCheck = FInt._0;
                }

                percentCooldown[i] = (float)percentCheck.ToDouble();
            }
            else
            {
                ResearchComplete(i);
            }
        }
    }

    public void CooldownDisplayUpdate()
    {
        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            if (researching[i])
            {
                // The overlay's height shrinks with the fraction left.
                cooldowns[i].transform.localScale = new Vector3(1f, percentCooldown[i], 1f);
            }
        }
    }

    private void Click(int slot)
    {
        Upgrade upgrade = upgradeSlots[slot].upgrade;

        // A click on an empty, busy or not yet unlocked slot does nothing.
        if (upgrade == null || researching[slot] || upgrade.unlockLevel > era)
        {
            return;
        }

        int commander = CrossSceneStaticInfo.CommanderSelection;
        FInt upgradeCost = FInt.Create(upgrade.upgradeCost);

        if (upgradeTracker.GetUpgradeCostPassive(commander))
        {
            upgradeCost = upgradeCost * CrossSceneStaticInfo.upgradeCostPassive;
        }

        // With too few resources nothing is charged or started.
        if (resourceTracker.GetResourceAmount(commander) < upgradeCost)
        {
            return;
        }

        resourceTracker.RemoveResourceAmount(commander, upgradeCost);

        researchTime[slot] = FInt.Create(upgrade.upgradeTime);

        // The speed passive scales the duration by its shared factor, as the cost passive scales
        // the price.
        if (upgradeTracker.GetUpgradeSpeedPassive(commander))
        {
            researchTime[slot] = researchTime[slot] * CrossSceneStaticInfo.upgradeSpeedPassive;
        }

        // From here on the slot counts as busy: its button and tooltip stay off until
        // ResearchComplete.
        time[slot] = researchTime[slot];
        percentCooldown[slot] = 1f;
        researching[slot] = true;
        buttons[slot].interactable = false;
        upgradeSlots[slot].allowTooltip = false;
        cooldowns[slot].SetActive(true);

        // During the tutorial, a purchase at step 4 advances it.
        if (CrossSceneStaticInfo.tutorialInProgress)
        {
            TutorialManager tm = GameObject.Find("/Canvas/TutorialPanel").GetComponent<TutorialManager>();

            if (tm.tutorialStep.Equals(4))
            {
                tm.UpgradePurchased();
            }
        }
    }

    private void ResearchComplete(int slot)
    {
        Upgrade upgrade = upgradeSlots[slot].upgrade;

        // Recorded before the slot changes, so the id is the finished upgrade's.
        eventUpgradeIds.Add(upgrade.upgradeId);

        if (upgrade.chainUpgrade != null)
        {
            upgradeSlots[slot].SetEraUpgrade(upgrade.chainUpgrade);
        }
        else
        {
            upgradeSlots[slot].upgrade = null;
        }

        researching[slot] = false;
        upgradeSlots[slot].allowTooltip = true;
        cooldowns[slot].SetActive(false);

        // Re-evaluates every button, which lets the chained upgrade become clickable if era allows
        // it.
        RefreshUpgradeSlots();
    }

    public List<int> GetUpgradeIDs()
    {
        return eventUpgradeIds;
    }

    public void ClearUpgradeIDs()
    {
        eventUpgradeIds.Clear();
    }
}
