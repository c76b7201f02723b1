/*
 * Credits the local commander with a refund for a unit dropped on the sell panel, then fades the
 * sold unit's image out over simulated steps before resetting. Refund starts a sale. GameUpdate
 * runs the fade and hides the panel once no sale or drag is in progress. DisplayUpdate applies the
 * fading alpha to the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SellUnit : MonoBehaviour
{
    [SerializeField]
    private Text amount;
    [SerializeField]
    private ResourceTracker resourceTracker;
    [SerializeField]
    private Image imageHolder;
    [SerializeField]
    private UpgradeTracker upgradeTracker;
    private FInt sellAmount;
    private UnitSlot sellSlot;
    private Color invis = new Color(1, 1, 1, 0);
    private Color normal = new Color(1, 1, 1, 1);
    public FInt alpha;
    public bool draggingSomething;

    public bool selling;

    void Start()
    {
        alpha = FInt._0;

        imageHolder.color = invis;
        amount.text = "Sell Unit";
    }

    public void GameUpdate()
    {
        if (sellSlot != null)
        {
            // Refund sets alpha to FInt._1, and each step lowers it by FInt.TIME_STEP; once it is
            // no longer positive, the sale ends and the slot reference is cleared.
            if (alpha > FInt._0)
            {
                alpha -= FInt.TIME_STEP;
            }
            else
            {
                amount.text = "Sell Unit";
                sellSlot = null;
                selling = false;
            }
        }

        // While HoldingDrag(true) is in effect, the panel stays open even when no sale is running.
        if (!selling)
        {
            if(!draggingSomething)
                ShowPanel(false);
        }
    }

    public void DisplayUpdate()
    {
        if (alpha > FInt._0)
        {
            imageHolder.color = new Color(1, 1, 1, (float)alpha.ToDouble());
        }
    }

    public void Refund(UnitSlot unitSlot)
    {
        selling = true;
        alpha = FInt._1;
        sellSlot = unitSlot;
        // Makes the sold slot's own image transparent and moves its sprite onto the panel's image
        // holder for the fade.
        sellSlot.GetComponent<Image>().color = invis;
        imageHolder.sprite = sellSlot.GetComponent<Image>().sprite;

        switch(CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                UnitRefundAmount(upgradeTracker.greenUnitCost, upgradeTracker.greenUnitRefund);
                break;
            case 1:
                UnitRefundAmount(upgradeTracker.blueUnitCost, upgradeTracker.blueUnitRefund);
                break;
            case 2:
                UnitRefundAmount(upgradeTracker.redUnitCost, upgradeTracker.redUnitRefund);
                break;
        }
    }

    private void UnitRefundAmount(bool costReduction, bool fullRefund)
    {
        // With unit cost C there are four cases: both upgrades give C × unitCostPassive, full
        // refund alone gives C, cost reduction alone gives C × unitCostPassive × FInt._0p5, and
        // neither gives C × FInt._0p5.
        if (costReduction && fullRefund)
        {
            sellAmount = FInt.Create(sellSlot.unit.unitCost) * CrossSceneStaticInfo.unitCostPassive;
        }
        else if (fullRefund)
        {
            sellAmount = FInt.Create(sellSlot.unit.unitCost);
        }
        else if (costReduction)
        {
            sellAmount = FInt.Create(sellSlot.unit.unitCost) * CrossSceneStaticInfo.unitCostPassive * FInt._0p5;
        }
        else
        {
            sellAmount = FInt.Create(sellSlot.unit.unitCost) * FInt._0p5;
        }
        amount.text = "Sold +" + sellAmount.ToInt();
        resourceTracker.AddResources(CrossSceneStaticInfo.CommanderSelection, sellAmount);
    }

    public void HoldingDrag(bool value)
    {
        draggingSomething = value;
    }

    public void ShowPanel(bool value)
    {
        gameObject.SetActive(value);
    }
}
