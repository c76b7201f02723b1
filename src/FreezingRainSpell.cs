/*
 * Runs one freezing-rain spell on the terrain section picked by its parent's rotation. Start finds
 * the scene managers by path and registers the spell with SpellTracker. Outside code then calls
 * GameUpdate, which advances a fixed-step timer. After three time units the section's
 * freezing-rain flag turns on. Once the spell's duration passes, the flag is cleared, the spell
 * unregisters and its parent object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreezingRainSpell : MonoBehaviour
{
    [SerializeField] private Spell spell;
    [SerializeField] private GameObject rain;
    private FInt durationLimit;
    private FInt durationTimer = FInt._0;
    private FInt beforeRainTimer = FInt.Create(3);
    private FInt z;
    private int section;
    private bool raining;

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

        // The parent's z rotation in degrees is passed to CheckSection to get the section index
        // used for all flag writes.
        z = FInt.Create(transform.parent.localRotation.eulerAngles.z);
        section = terrainManager.CheckSection(z);
        spellTracker.freezingRainSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);

        durationTimer += FInt.TIME_STEP;
        if (!raining && durationTimer > beforeRainTimer)
        {
            terrainManager.terrain_FreezingRain[section] = true;
            raining = true;
        }

        // This check runs every update, whether or not it is raining yet, so a duration under 3
        // ends the spell without ever setting the flag.
        if (durationTimer > durationLimit)
        {
            terrainManager.terrain_FreezingRain[section] = false;
            spellTracker.freezingRainSpells.Remove(this);
            // The spell unregisters before this, so SpellTracker never keeps a spell whose object
            // has been destroyed.
            Destroy(transform.parent.gameObject);
        }
    }
}
