/*
 * Scales the fill horizontally by percent, where 1 is full width, and draws the background and
 * fill three and four orders above the given sorting order, with the fill on top.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
    [SerializeField] private Transform fill = null;
    [SerializeField] private SpriteRenderer fillSr = null;
    [SerializeField] private SpriteRenderer backgroundSr = null;

    public void UpdateHealthBar(float percent, int sortingOrder)
    {
        fill.localScale = new Vector3(percent, 1, 1);
        backgroundSr.sortingOrder = sortingOrder + 3;
        fillSr.sortingOrder = sortingOrder + 4;
    }
}
