/*
 * Shows one unit slot as an image and forwards its drag events to the inventory manager. Setting
 * unit or locked redraws the slot at once. An empty slot, or one whose unit has unitNumber 0,
 * becomes fully transparent, and a locked unit is drawn faded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UnitSlot : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    private Image image;
    private UnitInventoryManager unitInventoryManager;

    private Color normalColor = Color.white;
    private Color lockedColor = new Color(1, 1, 1, 0.3f);
    private Color disabledColor = new Color(1, 1, 1, 0);

    private Unit _unit;
    public Unit unit
    {
        get
        {
            return _unit;
        }
        set
        {
            _unit = value;
            // This can run before Awake, while image is still null; UpdateImage then does nothing,
            // and Awake draws the slot later.
            UpdateImage();
        }
    }

    private bool _locked;
    public bool locked
    {
        get
        {
            return _locked;
        }
        set
        {
            _locked = value;
            UpdateImage();
        }
    }

    private void Awake()
    {
        image = GetComponent<Image>();
        unitInventoryManager = GameObject.Find("/Canvas/InventoryPanel").GetComponent<UnitInventoryManager>();
        UpdateImage();
    }

    private void UpdateImage()
    {
        if (image == null)
        {
            return;
        }

        if (_unit == null || _unit.unitNumber == 0)
        {
            image.color = disabledColor;
            return;
        }

        image.sprite = _unit.artwork;
        image.color = _locked ? lockedColor : normalColor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        unitInventoryManager.BeginDrag(this);
    }

    /// <summary>
    /// Kept though empty: Unity picks the drag target by looking for an IDragHandler, so without it
    /// no drag would begin on this slot.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        unitInventoryManager.EndDrag(eventData);
    }

    public void OnDrop(PointerEventData eventData)
    {
        unitInventoryManager.Drop(this);
    }
}
