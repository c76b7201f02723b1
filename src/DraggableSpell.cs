/*
 * Only carries a SpellSlot reference; it has no behavior of its own.
 */
using UnityEngine;

public class DraggableSpell : MonoBehaviour
{
    public SpellSlot spellSlot;
}
