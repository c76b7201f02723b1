/*
 * Stuns the non-Green living units in the terrain section under the spell, once, when it starts.
 * It then waits out the spell's duration before destroying its parent. Start maps the parent's z
 * rotation to a section, runs the stun pass and adds itself to the tracker's entangleSpells.
 * GameUpdate plays the spell sound and advances a fixed-step timer. Once the timer passes the
 * duration, it leaves the list and destroys the parent. Units that enter the section after Start
 * are not stunned.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntangleSpell : MonoBehaviour
{
    [SerializeField] private Spell spell;
    private FInt durationLimit;
    private FInt durationTimer = FInt._0;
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
        StunEnemyUnits();
        spellTracker.entangleSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);

        durationTimer += FInt.TIME_STEP;
        if (durationTimer > durationLimit)
        {
            spellTracker.entangleSpells.Remove(this);
            Destroy(transform.parent.gameObject);
        }
    }

    private void StunEnemyUnits()
    {
        foreach (KeyValuePair<int, Queue<GameObject>> entry in poolManager.GetUnitDictionary())
        {
            // The pooled queues also hold inactive units, so each one is checked for being active
            // and alive before the section test.
            GameObject[] unitArray = entry.Value.ToArray();
            for (int i = 0; i < unitArray.Length; i++)
            {
                UnitStats unitStats = unitArray[i].GetComponentInChildren<UnitStats>();
                if (unitArray[i].activeInHierarchy && !unitStats.isDead && unitArray[i].GetComponentInChildren<UnitManager>().unitSecLoc == section)
                {
                    // Green is skipped whatever the tag of the side that cast the spell.
                    if (!unitArray[i].GetComponentInChildren<UnitManager>().unitTag.Equals(Enums.Tag.Green))
                    {
                        // The stun lasts as long as the spell itself.
                        unitStats.SetStunned(durationLimit);
                    }
                }
            }
        }
    }
}
