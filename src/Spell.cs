/*
 * Data asset for one castable spell: its look, unlock era, float cooldown and duration or rate,
 * and castOn flags for targetable terrain.
 */
using UnityEngine;

public class Spell : ScriptableObject
{
    public string spellName;
    public string description;
    public Sprite artwork;
    public GameObject spellPrefab;
    public int unlockEra;
    public float spellCooldown;
    public float spellDurationOrRate;

    public bool castOnAll;
    public bool castOnClaimed;
    public bool castOnAdjacent;
    public bool castOnYellow;
    public bool castOnGreen;
    public bool castOnBlue;
    public bool castOnRed;
}
