/*
 * Timed terrain buff for one section, chosen from the parent's z rotation. Start sets that
 * section's terrain_Flourish flag, calls TerrainDefenseOn(1) on it and registers with
 * SpellTracker. Each GameUpdate plays the spell sound and advances the timer. Once the timer
 * passes the limit, it clears the flag, unregisters and destroys the parent object.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlourishSpell : MonoBehaviour
{
    [SerializeField]
    Spell spell;
    FInt durationLimit;
    FInt durationTimer = FInt._0;
    FInt z;
    int section;
    SpellTracker spellTracker;
    TerrainManager terrainManager;
    AudioManager audioManager;
    AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        spellTracker = GameObject.Find("/SpellOrganizer").GetComponent<SpellTracker>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        audioSource = GetComponent<AudioSource>();

        durationLimit = FInt.Create(spell.spellDurationOrRate);
        z = FInt.Create(transform.parent.localRotation.eulerAngles.z);
        section = terrainManager.CheckSection(z);

        // The flag is set once here, and the expiry branch in GameUpdate resets it to false.
        terrainManager.terrain_Flourish[section] = true;
        terrainManager.terrainSections[section].TerrainDefenseOn(1);
        spellTracker.flourishSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);
        durationTimer += FInt.TIME_STEP;
        // As with the fireball, the test is strict, so the buff holds until the timer exceeds
        // spellDurationOrRate.
        if (durationTimer > durationLimit)
        {
            terrainManager.terrain_Flourish[section] = false;
            spellTracker.flourishSpells.Remove(this);
            Destroy(transform.parent.gameObject);
        }       
    }

}
