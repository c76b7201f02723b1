/*
 * Data asset for one unit type: its prefab and card art, unlock era and cost, base combat and
 * movement values, and per-level upgrade amounts.
 */
using UnityEngine;

public class Unit : ScriptableObject
{
    public int unitNumber;              // 1-7, 0 = empty slot
    public GameObject unitPrefab;
    public Sprite artwork;
    public int unlockEra;
    public int unitCost;

    public int attackDamage;
    public int startingHealth;
    public float artRadius;
    public float radarRange;
    public float timeBetweenAttacks;
    public float attackRange;
    public float lateralChargeSpeed;
    public float rotationChargeSpeed;
    public int attackUpgradeAmount;
    public int healthUpgradeAmount;
}
