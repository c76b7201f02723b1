/*
 * Fireball spell that waits out a timed delay, then hits enemies in one terrain section. Start
 * finds the scene managers, reads its duration from the Spell asset, derives a section from the
 * parent's z rotation and registers with SpellTracker. Each GameUpdate plays the spell sound and
 * advances the timer by FInt.TIME_STEP. Once the timer passes the limit, it damages every active
 * non-Red unit in that section, unregisters and destroys the parent object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireballSpell : MonoBehaviour
{
    [SerializeField]
    Spell spell;
    FInt durationLimit;
    /// <summary>
    /// Starts at zero and grows by one FInt.TIME_STEP per GameUpdate.
    /// </summary>
    FInt durationTimer = FInt._0;
    FInt z;
    int section;
    PoolManager poolManager;
    SpellTracker spellTracker;
    TerrainManager terrainManager;
    AudioManager audioManager;
    AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        poolManager = GameObject.Find("/PoolManager").GetComponent<PoolManager>();
        spellTracker = GameObject.Find("/SpellOrganizer").GetComponent<SpellTracker>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        audioSource = GetComponent<AudioSource>();

        durationLimit = FInt.Create(spell.spellDurationOrRate);
        // The parent's z rotation selects the terrain section and is also passed to the spell
        // sound.
        z = FInt.Create(transform.parent.localRotation.eulerAngles.z);
        section = terrainManager.CheckSection(z);

        spellTracker.fireballSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);
        durationTimer += FInt.TIME_STEP;
        // The comparison is strict: with a step of 1 and a limit of 3, the spell fires on the
        // fourth update, when the timer reaches 4.
        if (durationTimer > durationLimit)
        {
            // Find enemy units and damage them
            DamangeEnemyUnits();
            // Unregister from the tracker's list before the parent object is destroyed.
            spellTracker.fireballSpells.Remove(this);
            Destroy(transform.parent.gameObject);
        }
    }

    private void DamangeEnemyUnits()
    {
        foreach (KeyValuePair<int, Queue<GameObject>> entry in poolManager.GetUnitDictionary())
        {          
            // The pooled queue is copied to an array for indexing, and inactive pooled units are
            // skipped below.
            GameObject[] unitArray = entry.Value.ToArray();
            for (var i = 0; i < unitArray.Length; i++)
            {
                if (unitArray[i].activeInHierarchy)
                {
                    int unitSec = unitArray[i].GetComponentInChildren<UnitManager>().unitSecLoc;

                    if (unitSec.Equals(section))
                    {
                        // Units tagged Red are spared, and all others take 200 damage attributed
                        // to Red.
                        if (!unitArray[i].GetComponentInChildren<UnitManager>().unitTag.Equals(Enums.Tag.Red))
                        {
                            unitArray[i].GetComponentInChildren<UnitStats>().TakeDamage(200, Enums.Tag.Red);
                        }
                    }
                }
            }
        }
    }
}
