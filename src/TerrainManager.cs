/*
 * Divides the terrain ring into equal angular slices, one per child transform, each 15 degrees
 * wide from angle 0. Awake sizes every per-section array to the child count and records each
 * slice's start angle and tag. Each game step rebuilds every section's living-unit lists by
 * colour, mapping a unit's angle z to its slice. It then runs each section's own update and copies
 * back its tag.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainManager : MonoBehaviour
{
    private PoolManager poolManager;

    /// <summary>
    /// These are indexed by section number, and terrainSectionTag mirrors each section's tagCheck
    /// after every game update.
    /// </summary>
    public TerrainSection[] terrainSections;
    public FInt[] sectionZ;
    public Enums.Tag[] terrainSectionTag;

    /// <summary>
    /// Holds one flag per section for each terrain effect, all false when Awake allocates them.
    /// </summary>
    public bool[] terrain_Flourish;
    public bool[] terrain_Chill;
    public bool[] terrain_Blaze;
    public bool[] terrain_Bloom;
    public bool[] terrain_Blizzard;
    public bool[] terrain_SmokeScreen;
    public bool[] terrain_FreezingRain;
    public bool[] terrain_Quicksand;
    public bool[] terrain_SandStorm;
    public bool[] terrain_Tornado;
    public bool[] terrain_Wildfire;

    /// <summary>
    /// CheckSection can return 0 to 23 with this width, so at least 24 children are needed to index
    /// every angle.
    /// </summary>
    private FInt SECTION_ANGLE = FInt.Create(15);

    void Awake()
    {
        poolManager = GameObject.Find("/PoolManager").GetComponent<PoolManager>();

        int sectionCount = transform.childCount;
        terrainSections = new TerrainSection[sectionCount];
        sectionZ = new FInt[sectionCount];
        terrainSectionTag = new Enums.Tag[sectionCount];

        terrain_Flourish = new bool[sectionCount];
        terrain_Chill = new bool[sectionCount];
        terrain_Blaze = new bool[sectionCount];
        terrain_Bloom = new bool[sectionCount];
        terrain_Blizzard = new bool[sectionCount];
        terrain_SmokeScreen = new bool[sectionCount];
        terrain_FreezingRain = new bool[sectionCount];
        terrain_Quicksand = new bool[sectionCount];
        terrain_SandStorm = new bool[sectionCount];
        terrain_Tornado = new bool[sectionCount];
        terrain_Wildfire = new bool[sectionCount];

        for (int i = 0; i < sectionCount; i++)
        {
            // Section i is the first TerrainSection found on child i or its descendants, and it is
            // told its index.
            terrainSections[i] = transform.GetChild(i).GetComponentInChildren<TerrainSection>();
            terrainSections[i].SetSectionNumber(i);
            // For example, section 3 starts at 45 degrees.
            sectionZ[i] = SECTION_ANGLE * FInt.Create(i);
            terrainSectionTag[i] = terrainSections[i].tagCheck;
        }
    }

    //Wraps any angle into 0-360 and returns the section it falls in
    public int CheckSection(FInt z)
    {
        // Each loop adds or removes a full turn, so -30 becomes 330 (section 22) and 725 becomes 5
        // (section 0).
        while (z < FInt._0)
        {
            z += FInt._360;
        }
        while (z >= FInt._360)
        {
            z -= FInt._360;
        }

        // ToInt floors the quotient, so 44 degrees gives 2.93 and falls in section 2.
        return (z / SECTION_ANGLE).ToInt();
    }

    public void GameUpdate()
    {
        // All occupancy is cleared before recounting, so a unit that has left a section no longer
        // counts there.
        for (int i = 0; i < terrainSections.Length; i++)
        {
            TerrainSection section = terrainSections[i];
            section.greenUnits.Clear();
            section.blueUnits.Clear();
            section.redUnits.Clear();
            section.greenEliteOnPoint = false;
            section.blueEliteOnPoint = false;
            section.redEliteOnPoint = false;
        }

        //Living units by section and colour, in pool order
        foreach (KeyValuePair<int, Queue<GameObject>> entry in poolManager.GetUnitDictionary())
        {
            foreach (GameObject unit in entry.Value)
            {
                // Inactive pooled objects are skipped, and so are dead units that are still
                // active.
                if (!unit.activeSelf)
                {
                    continue;
                }

                UnitStats unitStats = unit.GetComponentInChildren<UnitStats>();
                if (unitStats.isDead)
                {
                    continue;
                }

                UnitManager unitManager = unit.GetComponentInChildren<UnitManager>();
                TerrainSection section = terrainSections[CheckSection(unitManager.z)];
                // Commanders and sentries count as elite and raise their colour's flag on that
                // section, while other tags are ignored.
                bool elite = unitStats.isCommander || unitStats.isSentry;
                switch (unitManager.unitTag)
                {
                    case Enums.Tag.Green:
                        section.greenUnits.Add(unit);
                        if (elite)
                        {
                            section.greenEliteOnPoint = true;
                        }
                        break;
                    case Enums.Tag.Blue:
                        section.blueUnits.Add(unit);
                        if (elite)
                        {
                            section.blueEliteOnPoint = true;
                        }
                        break;
                    case Enums.Tag.Red:
                        section.redUnits.Add(unit);
                        if (elite)
                        {
                            section.redEliteOnPoint = true;
                        }
                        break;
                }
            }
        }

        // Sections update only after every list is rebuilt, so capture logic sees this step's
        // occupancy.
        for (int i = 0; i < terrainSections.Length; i++)
        {
            terrainSections[i].GameUpdate();
            terrainSectionTag[i] = terrainSections[i].tagCheck;
        }
    }
}
