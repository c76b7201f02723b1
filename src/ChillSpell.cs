/*
 * Chills the terrain section under the spell for the spell's duration. Start maps the parent's z
 * rotation to a section, sets that section's chill flag, calls TerrainDefenseOn(1) on it and adds
 * itself to the tracker's chillSpells. GameUpdate plays the spell sound and advances a fixed-step
 * timer. Once the timer passes the duration, it clears the flag, leaves the list and destroys the
 * parent object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChillSpell : MonoBehaviour
{
    [SerializeField] private Spell spell;
    private FInt durationLimit;
    private FInt durationTimer = FInt._0;
    private FInt z;
    private int section;

    private SpellTracker spellTracker;
    private TerrainManager terrainManager;
    private AudioManager audioManager;
    private AudioSource audioSource;

    private void Start()
    {
        spellTracker = GameObject.Find("/SpellOrganizer").GetComponent<SpellTracker>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        audioSource = GetComponent<AudioSource>();
        durationLimit = FInt.Create(spell.spellDurationOrRate);

        // The section comes from the parent's rotation, not from this object's own transform.
        z = FInt.Create(transform.parent.localRotation.eulerAngles.z);
        section = terrainManager.CheckSection(z);
        terrainManager.terrain_Chill[section] = true;
        terrainManager.terrainSections[section].TerrainDefenseOn(1);
        spellTracker.chillSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);

        durationTimer += FInt.TIME_STEP;
        // The comparison is strict, so a timer exactly equal to the limit still runs one more
        // step.
        if (durationTimer > durationLimit)
        {
            terrainManager.terrain_Chill[section] = false;
            spellTracker.chillSpells.Remove(this);
            Destroy(transform.parent.gameObject);
        }
    }
}
