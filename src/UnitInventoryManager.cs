/*
 * Runs drag-and-drop for unit slots: the slots of the selection panel act as a shop, and every
 * other slot holds an owned unit. Dragging from the shop onto an empty owned slot buys the unit,
 * dragging between owned slots swaps them, and releasing an owned slot over either sell panel
 * refunds and empties it. BeginDrag stores the source in draggedSlot, Drop reads it on the target
 * and EndDrag clears it. Unity's event system sends the drop before the end-drag, so Drop still
 * sees the source.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UnitInventoryManager : MonoBehaviour
{
    /// <summary>
    /// Units whose unlockEra is above this value are shown locked and can't be dragged.
    /// </summary>
    public int era;

    private UnitInventory unitInventory;
    private ResourceTracker resourceTracker;
    private UpgradeTracker upgradeTracker;
    private SellUnit sellUnitLeft;
    private SellUnit sellUnitRight;

    private UnitSlot draggedSlot;

    private void Awake()
    {
        unitInventory = GameObject.Find("/Canvas/InventoryPanel/UnitSelectionPanel").GetComponent<UnitInventory>();
        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
        sellUnitLeft = GameObject.Find("/Canvas/InventoryPanel/UnitSellPanelLeft").GetComponent<SellUnit>();
        sellUnitRight = GameObject.Find("/Canvas/InventoryPanel/UnitSellPanelRight").GetComponent<SellUnit>();
    }

    public void RefreshUnitSelectionSlots()
    {
        for (int i = 0; i < unitInventory.unitSlots.Length; i++)
        {
            UnitSlot unitSlot = unitInventory.unitSlots[i];
            // A unit with unlockEra 3 in era 2 is locked; an empty slot is never locked.
            unitSlot.locked = unitSlot.unit != null && unitSlot.unit.unlockEra > era;
        }
    }

    public void BeginDrag(UnitSlot unitSlot)
    {
        // Leaving draggedSlot null here makes the later Drop and EndDrag do nothing.
        if (unitSlot.unit == null || unitSlot.locked)
        {
            return;
        }

        draggedSlot = unitSlot;

        // Only owned units can be sold, so the sell panels come up just for them.
        if (!IsSelectionSlot(unitSlot))
        {
            sellUnitLeft.HoldingDrag(true);
            sellUnitRight.HoldingDrag(true);
            sellUnitLeft.ShowPanel(true);
            sellUnitRight.ShowPanel(true);
        }
    }

    public void Drop(UnitSlot unitSlot)
    {
        // A shop slot never takes a dropped unit, and dropping a slot on itself changes nothing.
        if (draggedSlot == null || draggedSlot == unitSlot || IsSelectionSlot(unitSlot))
        {
            return;
        }

        if (IsSelectionSlot(draggedSlot))
        {
            // A purchase needs an empty target; a filled one leaves both slots as they were.
            if (unitSlot.unit == null)
            {
                BuyUnit(draggedSlot.unit, unitSlot);
            }
        }
        else
        {
            // When the target is empty, this moves the unit there and empties the source.
            Unit movedUnit = unitSlot.unit;
            unitSlot.unit = draggedSlot.unit;
            draggedSlot.unit = movedUnit;
        }
    }

    public void EndDrag(PointerEventData eventData)
    {
        if (draggedSlot == null)
        {
            return;
        }

        if (!IsSelectionSlot(draggedSlot))
        {
            GameObject target = eventData.pointerCurrentRaycast.gameObject;
            // A SellUnit on the released-over object or on any of its parents counts.
            SellUnit sellUnit = target == null ? null : target.GetComponentInParent<SellUnit>();

            if (sellUnit != null && draggedSlot.unit != null)
            {
                // Refund gets the slot while it still holds the unit, and the slot is emptied only
                // afterwards.
                sellUnit.Refund(draggedSlot);
                draggedSlot.unit = null;
            }

            sellUnitLeft.HoldingDrag(false);
            sellUnitRight.HoldingDrag(false);
        }

        draggedSlot = null;
    }

    private void BuyUnit(Unit unit, UnitSlot unitSlot)
    {
        int commander = CrossSceneStaticInfo.CommanderSelection;
        FInt unitCost = FInt.Create(unit.unitCost);

        // The cost passive multiplies the base cost by the shared factor before the resource
        // check.
        if (upgradeTracker.GetUnitCostPassive(commander))
        {
            unitCost = unitCost * CrossSceneStaticInfo.unitCostPassive;
        }

        // With too few resources nothing is spent and the slot stays empty.
        if (resourceTracker.GetResourceAmount(commander) < unitCost)
        {
            return;
        }

        resourceTracker.RemoveResourceAmount(commander, unitCost);
        unitSlot.unit = unit;

        // During the tutorial, a purchase at step 2 advances it.
        if (CrossSceneStaticInfo.tutorialInProgress)
        {
            TutorialManager tm = GameObject.Find("/Canvas/TutorialPanel").GetComponent<TutorialManager>();

            if (tm.tutorialStep.Equals(2))
            {
                tm.UnitPurchased();
            }
        }
    }

    private bool IsSelectionSlot(UnitSlot unitSlot)
    {
        // Membership is checked by reference in the selection panel's array; every other slot
        // counts as owned.
        return System.Array.IndexOf(unitInventory.unitSlots, unitSlot) >= 0;
    }
}
