/*
 * Shows a shared tooltip object while the pointer is over this element, copying this component's
 * text into the first Text under it, and hides the tooltip on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] GameObject buttonTooltip;

    public string text;

    public void OnPointerEnter(PointerEventData eventData)
    {
        buttonTooltip.SetActive(true);
        buttonTooltip.GetComponentInChildren<Text>().text = text;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        buttonTooltip.SetActive(false);
    }

}
