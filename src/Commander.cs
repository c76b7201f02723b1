/*
 * Holds one commander's setup as a data asset: prefab, sentry and units, position and rotation,
 * era and upgrades, spells, passives, and combat numbers.
 */
using UnityEngine;

public class Commander : ScriptableObject
{
    public GameObject commanderPrefab;
    public Unit commanderSentry;
    public Unit[] commanderUnits;
    public int commanderRotation;
    public int commanderPosition;

    public Upgrade era;
    public Upgrade[] generalUpgrades;
    public Upgrade[] unitUpgrades;
    public Spell[] commanderSpells;
    public Passive[] commanderPassives;

    public int attackDamage;
    public int startingHealth;
    public float artRadius;
    public float radarRange;
    public float timeBetweenAttacks;
    public float attackRange;
}
