/*
 * Runs one quicksand spell on the terrain section picked by its parent's rotation. Start flags the
 * section as quicksand, calls TerrainDefenseOn(2) on it and registers with SpellTracker. Each
 * GameUpdate plays sound, spins the visual, and once per kill tick deals lethal damage to one
 * random eligible unit in the section. When the duration passes, the quicksand flag is cleared,
 * the spell unregisters and the parent object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuicksandSpell : MonoBehaviour
{
    [SerializeField] private Spell spell;

    private FInt durationLimit;
    private FInt durationTimer = FInt._0;
    private FInt killTimer = FInt._0;
    private FInt killTick = FInt._1;
    private FInt z;
    private int section;

    private PoolManager poolManager;
    private SpellTracker spellTracker;
    private TerrainManager terrainManager;
    private AudioManager audioManager;
    private AudioSource audioSource;

    private void Start()
    {
        poolManager = GameObject.Find("/PoolManager").GetComponent<PoolManager>();
        spellTracker = GameObject.Find("/SpellOrganizer").GetComponent<SpellTracker>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        audioSource = GetComponent<AudioSource>();
        durationLimit = FInt.Create(spell.spellDurationOrRate);

        z = FInt.Create(transform.parent.localRotation.eulerAngles.z);
        section = terrainManager.CheckSection(z);
        terrainManager.terrain_Quicksand[section] = true;
        terrainManager.terrainSections[section].TerrainDefenseOn(2);  // buff defense
        spellTracker.quicksandSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);

        Spin();

        killTimer += FInt.TIME_STEP;
        // Strict > means a kill comes on the first update after a full time unit, and resetting to
        // zero drops any leftover fraction.
        if (killTimer > killTick)
        {
            KillRandomUnit();
            killTimer = FInt._0;
        }

        durationTimer += FInt.TIME_STEP;
        if (durationTimer > durationLimit)
        {
            terrainManager.terrain_Quicksand[section] = false;
            spellTracker.quicksandSpells.Remove(this);
            Destroy(transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Steps by a fixed 0.5 degrees on each update, so the spin speed follows the update rate
    /// rather than real time.
    /// </summary>
    private float spin = 360f;
    private void Spin()  // visuals
    {
        spin -= 0.5f;  // spin speed
        transform.localRotation = Quaternion.Euler(70f, 0f, spin);
    }

    private void KillRandomUnit()
    {
        List<GameObject> units = new List<GameObject>();
        foreach (KeyValuePair<int, Queue<GameObject>> entry in poolManager.GetUnitDictionary())
        {
            GameObject[] unitArray = entry.Value.ToArray();
            for (int i = 0; i < unitArray.Length; i++)
            {
                UnitStats unitStats = unitArray[i].GetComponentInChildren<UnitStats>();
                // Skips inactive pool entries, units already dead or marked to die, commanders and
                // sentries.
                if (unitArray[i].activeInHierarchy && !unitStats.GetGoingToDie() && !unitStats.isDead 
                    && !unitStats.isCommander && !unitStats.isSentry)
                {
                    int unitSection = unitArray[i].GetComponentInChildren<UnitManager>().unitSecLoc;
                    // unitSecLoc must match this spell's section index, so units in other sections
                    // are never picked.
                    if (unitSection.Equals(section))
                    {
                        units.Add(unitArray[i]);
                    }
                }
            }
        }

        if (units.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count-1 can be chosen. The 10000 damage with the Yellow tag is what kills the unit.
            // When no unit is eligible, the tick passes without effect.
            units[Random.Range(0, units.Count)].GetComponentInChildren<UnitStats>().TakeDamage(10000, Enums.Tag.Yellow);
        }
    }
}
