/*
 * Represents one slice of the terrain ring. It colours its sprite from its tag or highlight, keeps
 * a timed defense, and on capture-point sections runs a tick-based capture meter. TerrainManager
 * fills the unit lists and elite flags before calling GameUpdate each step. Capture progress moves
 * one point per tick while a single colour stands on the point, and every ownership change is
 * reported to ResourceTracker.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainSection : MonoBehaviour
{
    private SpriteRenderer sr;
    private ResourceTracker resourceTracker;

    /// <summary>
    /// Set by TerrainManager to this section's index in the ring.
    /// </summary>
    public int sectionNumber;
    public Enums.Tag tagCheck = Enums.Tag.Yellow;
    public bool highlighted;

    //Living units standing on this section (root objects), refreshed every game step by the TerrainManager
    public List<GameObject> greenUnits = new List<GameObject>();
    public List<GameObject> blueUnits = new List<GameObject>();
    public List<GameObject> redUnits = new List<GameObject>();
    /// <summary>
    /// The elite flags are cleared and set again by TerrainManager every step.
    /// </summary>
    public bool greenEliteOnPoint;
    public bool blueEliteOnPoint;
    public bool redEliteOnPoint;

    //Defense: a defended section can't be claimed from its neighbours until its defense wears off
    public bool defenseActive;
    private FInt defenseTimer = FInt._0;
    /// <summary>
    /// Each defense level adds 10 seconds.
    /// </summary>
    private FInt defenseTimePerLevel = FInt._10;

    //Capture points (sections 4, 12 and 20)
    public int capturePercent = 0;
    /// <summary>
    /// Holds a single colour or Contested, and is left unchanged while the point is empty.
    /// </summary>
    public CapturePointOwner newOnPoint = CapturePointOwner.Start;
    /// <summary>
    /// Stays Start until the first capture, and becomes Noone only when a colour loses the point.
    /// </summary>
    public CapturePointOwner owner = CapturePointOwner.Start;
    private CapturePointOwner capturing = CapturePointOwner.Start;
    /// <summary>
    /// Game time gathered toward the next one-point tick.
    /// </summary>
    private FInt captureTimer = FInt._0;
    private FInt captureTick = FInt._0p1;

    private Color greenColor = new Color(0.35f, 0.65f, 0.2f);
    private Color blueColor = new Color(0.6f, 0.8f, 1f);
    private Color redColor = new Color(0.75f, 0.25f, 0.15f);
    private Color yellowColor = new Color(0.9f, 0.8f, 0.5f);
    private Color highlightColor = new Color(1f, 1f, 0.6f);

    void Awake()
    {
        // ChangeTerrainType calls UpdateColor, which uses sr, so the renderer must be fetched
        // first.
        sr = GetComponent<SpriteRenderer>();
        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();
        ChangeTerrainType(tagCheck);
    }

    public void SetSectionNumber(int value)
    {
        sectionNumber = value;
    }

    public void ChangeTerrainType(Enums.Tag tag)
    {
        tagCheck = tag;
        UpdateColor();
    }

    public void TerrainDefenseOn(int level)
    {
        // Levels of zero or below do nothing, and time stacks, so level 2 added to 5 seconds left
        // gives 25 seconds.
        if (level > 0)
        {
            defenseTimer += FInt.Create(level) * defenseTimePerLevel;
            defenseActive = true;
        }
    }

    public void TerrainDefenseOff()
    {
        defenseTimer = FInt._0;
        defenseActive = false;
    }

    public void HighlightTerrain()
    {
        highlighted = true;
        UpdateColor();
    }

    public void UnHighlightTerrain()
    {
        highlighted = false;
        UpdateColor();
    }

    /// <summary>
    /// Takes the Unity tag string rather than the colour enum, and any other string changes
    /// nothing.
    /// </summary>
    public void eliteDeath(string unitTag)
    {
        switch (unitTag)
        {
            case "GreenUnit":
                greenEliteOnPoint = false;
                break;
            case "BlueUnit":
                blueEliteOnPoint = false;
                break;
            case "RedUnit":
                redEliteOnPoint = false;
                break;
        }
    }

    //Called by the TerrainManager every game step, after the unit lists are refreshed
    public void GameUpdate()
    {
        if (defenseActive)
        {
            // Each step removes 1311 raw, so level 1 (655360 raw) ends on the 500th step.
            defenseTimer -= FInt.TIME_STEP;
            if (defenseTimer <= FInt._0)
            {
                TerrainDefenseOff();
            }
        }

        if (sectionNumber == 4 || sectionNumber == 12 || sectionNumber == 20)
        {
            CapturePoint();
        }
    }

    private void CapturePoint()
    {
        // Counts the colours with living units here, and onPoint ends as the last one found.
        int colours = 0;
        CapturePointOwner onPoint = CapturePointOwner.Noone;
        if (greenUnits.Count > 0)
        {
            colours += 1;
            onPoint = CapturePointOwner.Green;
        }
        if (blueUnits.Count > 0)
        {
            colours += 1;
            onPoint = CapturePointOwner.Blue;
        }
        if (redUnits.Count > 0)
        {
            colours += 1;
            onPoint = CapturePointOwner.Red;
        }

        // On an empty point the timer, percent and owner all stay as they were.
        if (colours == 0)
        {
            return;
        }
        if (colours > 1)
        {
            // With two or more colours present, progress and the timer freeze.
            newOnPoint = CapturePointOwner.Contested;
            return;
        }

        newOnPoint = onPoint;
        // The timer gains 1311 raw per step against a 6554 raw tick, so a tick fires every 5th
        // step (6555 ≥ 6554), giving 1% per 0.1 s and 10 s for a full capture.
        captureTimer += FInt.TIME_STEP;
        if (captureTimer < captureTick)
        {
            return;
        }
        // Resetting to zero instead of subtracting the tick drops the small surplus.
        captureTimer = FInt._0;

        // A new colour first drains the old progress: if blue holds 40 and red stands alone, red
        // needs 40 ticks to reach 0 and then 100 more to own the point. At 0, a previous Start or
        // Noone owner is left as is.
        if (capturing != onPoint)
        {
            //Take the other colour's progress down first
            capturePercent -= 1;
            if (capturePercent <= 0)
            {
                capturePercent = 0;
                capturing = onPoint;
                if (owner != onPoint && owner != CapturePointOwner.Start && owner != CapturePointOwner.Noone)
                {
                    owner = CapturePointOwner.Noone;
                    resourceTracker.SetCapturePointOwner(sectionNumber, owner);
                }
            }
        }
        else if (capturePercent < 100)
        {
            // Ownership is reported once, on the tick that reaches 100.
            capturePercent += 1;
            if (capturePercent == 100 && owner != onPoint)
            {
                owner = onPoint;
                resourceTracker.SetCapturePointOwner(sectionNumber, owner);
            }
        }
    }

    private void UpdateColor()
    {
        // The highlight colour takes priority over the tag colour.
        if (highlighted)
        {
            sr.color = highlightColor;
            return;
        }

        switch (tagCheck)
        {
            case Enums.Tag.Green:
                sr.color = greenColor;
                break;
            case Enums.Tag.Blue:
                sr.color = blueColor;
                break;
            case Enums.Tag.Red:
                sr.color = redColor;
                break;
            case Enums.Tag.Yellow:
                sr.color = yellowColor;
                break;
        }
    }
}
