/*
 * Fills the child unit slots in order from a starting list, leaves slots beyond the list empty,
 * then has the inventory manager recompute which slots are locked.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitInventory : MonoBehaviour
{
    public UnitSlot[] unitSlots;

    private UnitInventoryManager unitInventoryManager;

    private void Awake()
    {
        unitSlots = GetComponentsInChildren<UnitSlot>();
        unitInventoryManager = GameObject.Find("/Canvas/InventoryPanel").GetComponent<UnitInventoryManager>();
    }

    public void InitializeStartingUnits(List<Unit> units)
    {
        for (int i = 0; i < unitSlots.Length; i++)
        {
            // With three units and five slots, slots 3 and 4 get null.
            unitSlots[i].unit = i < units.Count ? units[i] : null;
        }

        unitInventoryManager.RefreshUnitSelectionSlots();
    }
}
