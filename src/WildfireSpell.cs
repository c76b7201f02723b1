/*
 * Runs one wildfire spell on the terrain section picked by its parent's rotation. Start flags the
 * section and registers with SpellTracker. GameUpdate advances a fixed-step timer, and once the
 * spell's duration passes it clears the flag, turns the section into Red terrain and resets its
 * defense. It then sets the defense to the current red upgrade level, unregisters the spell and
 * destroys its parent object.
 */
using System.Collections.Generic;
using UnityEngine;

public class WildfireSpell : MonoBehaviour
{
    [SerializeField] private Spell spell;
    private FInt durationLimit;
    private FInt durationTimer = FInt._0;
    private FInt z;
    private int section;

    private UpgradeTracker upgradeTracker;
    private SpellTracker spellTracker;
    private TerrainManager terrainManager;
    private TerrainSection terrainSection;
    private AudioManager audioManager;
    private AudioSource audioSource;

    private void Start()
    {
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
        spellTracker = GameObject.Find("/SpellOrganizer").GetComponent<SpellTracker>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        audioSource = GetComponent<AudioSource>();
        durationLimit = FInt.Create(spell.spellDurationOrRate);

        z = FInt.Create(transform.parent.localRotation.eulerAngles.z);
        section = terrainManager.CheckSection(z);
        terrainManager.terrain_Wildfire[section] = true;
        // The section is cached at cast time, so expiry changes the same section even if other
        // state moves on.
        terrainSection = terrainManager.terrainSections[section];
        spellTracker.wildfireSpells.Add(this);
    }

    public void GameUpdate()
    {
        audioManager.SpellSound(z, audioSource);

        durationTimer += FInt.TIME_STEP;
        if (durationTimer > durationLimit)
        {
            terrainManager.terrain_Wildfire[section] = false;
            terrainSection.ChangeTerrainType(Enums.Tag.Red);
            terrainSection.TerrainDefenseOff();
            // redDefenseUp is read at expiry, so the level includes upgrades bought while the
            // spell ran.
            terrainManager.terrainSections[section].TerrainDefenseOn(upgradeTracker.redDefenseUp);
            spellTracker.wildfireSpells.Remove(this);
            // Unregistering first keeps SpellTracker from holding a spell whose object has been
            // destroyed.
            Destroy(transform.parent.gameObject);
        }
    }
}
