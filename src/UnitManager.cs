/*
 * Runs one unit on a circular battlefield where z is its angle in degrees and y its radius, both
 * held as FInt fixed-point values. Awake caches the scene managers and the unit's colour. Start
 * picks the opening state and records the starting section. After that, an outside loop calls
 * GameUpdate each tick and DisplayUpdate to place the sprite. GameUpdate applies terrain and
 * status effects through Buffs, sets sprite sorting from y, then runs one combat state handler:
 * marching or defending units scan nearby terrain sections for enemies, chargers close in,
 * attackers hit on a timer, and casters and supporters apply effects. Other units read this unit's
 * previousZ and previousY, and targets carry UnitStats counters that reserve them against
 * duplicate spells or buffs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expects a UnitStats on the same GameObject, fetched in Awake, and a parent transform whose
/// rotation DisplayUpdate drives from z.
/// </summary>
public class UnitManager : MonoBehaviour
{
    /// <summary>
    /// Main body sprite: RenderOrder writes its sortingOrder every tick and the rotate helpers set
    /// flipX to match the direction of turning.
    /// </summary>
    [SerializeField] private SpriteRenderer sr;
    /// <summary>
    /// Optional spell overlay drawn two sorting orders above the body and flipped along with it; it
    /// may be null and is checked before every use.
    /// </summary>
    [SerializeField] private SpriteRenderer childSpellSr;
    /// <summary>
    /// Second optional overlay, drawn one sorting order above the body and not flipped by any code
    /// here.
    /// </summary>
    [SerializeField] private SpriteRenderer secondChildSpellSr;  //Refernece to all sprite renderers on the unit
    /// <summary>
    /// Animator whose Attacking, Casting and Supporting bools follow combatState and whose speed
    /// SpeedBuffs rescales each tick; GameUpdate switches it on or off from the camera's
    /// disableAnimations flag.
    /// </summary>
    [SerializeField] private Animator anim;

    //Object references
    private GameObject unitOrganizer;
    /// <summary>
    /// Scene managers found by absolute hierarchy path in Awake. TerrainManager supplies the
    /// section index for an angle, the per-section unit lists and the per-section terrain flags;
    /// AudioManager plays sounds at an angle; UpgradeTracker holds the sentry upgrade counts.
    /// </summary>
    private TerrainManager terrainManager;
    private AudioManager audioManager;
    private UpgradeTracker upgradeTracker;
    private CameraController cameraController;
    //Position and movement references
    public FInt marchingPoint;
    /// <summary>
    /// While marching, true makes the unit rotate toward lower z. It also makes the section scans
    /// check the right-hand neighbour before the left-hand one.
    /// </summary>
    public bool clockwise;
    /// <summary>
    /// rotationSpeed scales each angular step while marching and rotationSpeedMod scales it while
    /// charging; each step is UNIT_MOVE_SPEED times the chosen speed.
    /// </summary>
    public FInt rotationSpeed, rotationSpeedOriginal, rotationSpeedMod;      //Movement speed of the unit when marching
    /// <summary>
    /// z is the angle in degrees, kept between 0 and 360 by the rotate helpers, and y is the
    /// radius. previousZ and previousY are copies taken at the end of each GameUpdate, and other
    /// units measure against these rather than the live values.
    /// </summary>
    public FInt z, y, previousY, previousZ;                                          //Radius/Angle of unit
    /// <summary>
    /// Always the first child of the chosen unit's list entry; its UnitManager and UnitStats are
    /// read for position and health while it is held.
    /// </summary>
    public Transform target;
    /// <summary>
    /// radarRangeCheck is radarRange squared so it can be compared with squared angle gaps without
    /// a square root; radarRange 5 gives 25, which admits units less than 5 degrees away.
    /// </summary>
    public FInt radarRange, radarRangeCheck;
    //Math 
    private FInt targetAngleZ, distanceAngleZ, distanceCheckZ, distanceRadY, distanceCheckY;
    /// <summary>
    /// Half-width, in degrees, of the band around the target angle inside which a charging unit
    /// stops rotating.
    /// </summary>
    private FInt targetAngleZVariance = FInt._0p1;
    /// <summary>
    /// Per-tick movement and action steps, TIME_STEP by default. SpeedBuffs rewrites both every
    /// tick from stun and terrain, so any value holds only until the next Buffs call.
    /// </summary>
    private FInt UNIT_MOVE_SPEED = FInt.TIME_STEP, UNIT_ACTION_SPEED = FInt.TIME_STEP;
    //Combat States and References
    public Enums.CombatState combatState;                                   //Determines actions
    private UnitStats thisUnitStats;                                        //Reference to Unit Stats of this unit
    /// <summary>
    /// Set together with target and cleared by SetDefaultState and ResetSupportState. The Charging,
    /// Attacking and Casting paths read it without a null check, so it must be set while the unit
    /// is in those states.
    /// </summary>
    public UnitStats targetUnitStats;                                       //Reference to Unit Stats of the target unit
    /// <summary>
    /// Time spent charging, counted in TIME_STEP units by Charging. GameUpdate zeroes it in the
    /// Attacking, Defending and plain Marching branches, so the special-attack arming needs one
    /// unbroken charge.
    /// </summary>
    private FInt chargeTimer = FInt._0;
    /// <summary>
    /// Copied from UnitStats or the setup data. actionTimer grows by UNIT_ACTION_SPEED per tick,
    /// and an attack, cast or buff lands when it reaches timeBetweenAttacks.
    /// </summary>
    public FInt lateralChargeSpeed, rotationChargeSpeed, lateralMarchingSpeed, timeBetweenAttacks, attackRange, actionTimer = FInt._0;
    /// <summary>
    /// Squared attack reach for the current target, recomputed in Charging and AttackDistanceCheck.
    /// </summary>
    private FInt attackRangeCheck;
    public bool shootsProjectile;
    private GameObject projectile;
    /// <summary>
    /// Projectile spawn offset from the unit, entered in the inspector as doubles and converted
    /// once in Start into projY and projZ.
    /// </summary>
    [SerializeField] private double projectileY;
    [SerializeField] private double projectileZ;
    private FInt projY, projZ;
    /// <summary>
    /// Damage for the current swing. The target's DamageMods computes it when a new attack cycle
    /// begins, and it is kept until Attack delivers it.
    /// </summary>
    public int attackDamageVs;
    /// <summary>
    /// outGoingAttack is true from the moment a swing's damage is registered on the target until
    /// Attack delivers or launches it. The role flags choose the scan path in GameUpdate and the
    /// animator bools in CombatStateAndAnimations. enemyInRange records whether a support unit last
    /// saw an enemy within radar.
    /// </summary>
    public bool outGoingAttack = false, eliteUnit = false, supportUnit = false, spellCasterUnit = false, assassinUnit = false, enemyInRange = false, specialAttack = false;

    //Status Effects and References
    public FInt stunTimer = FInt._0, sparkTimer = FInt._0, leafTimer = FInt._0, thornsTimer = FInt._0, poisonTimer = FInt._0, shatterTimer = FInt._0;
    /// <summary>
    /// Passed to Death when the smolder cheat-death timer runs out; SetupSmolder replaces it.
    /// </summary>
    private Enums.Tag smolderKiller = Enums.Tag.Yellow;  //Tag of Smolder Killer
    /// <summary>
    /// Counted down in BuffTimers; once it is used up, the smolder buff is removed from UnitStats.
    /// </summary>
    public FInt smolderBuffTimer = FInt._0;
    /// <summary>
    /// When this reaches zero while UnitStats.smolderCheatdeath is set, BuffTimers kills the unit
    /// with smolderKiller as the tag.
    /// </summary>
    private FInt smolderCheatdeathTimer = FInt._0;     //TImer after Smolder Ends
    /// <summary>
    /// Counted down only while UnitStats reports GetGoingToDie; once it is no longer positive, the
    /// unit dies with the Yellow tag.
    /// </summary>
    public FInt goingToDieTimer = FInt._0;                                   //Set Timer to how long Cheat Death Effect needs

    //Hot Dot Effect for Terrain Buffs
    public FInt hotDotTimer = FInt._0;
    /// <summary>
    /// HpOverTime runs on the tick that pushes hotDotTimer strictly above this value, and the timer
    /// then restarts at zero.
    /// </summary>
    private FInt hotDotTimerTickRate = FInt._0p5;
    /// <summary>
    /// TerrainBuff rewrites it from the current section's tag every tick.
    /// </summary>
    public Enums.Tag terrainBuffCheck = Enums.Tag.Yellow;    //Temp placed holder to store which terrain buff it is, reset to yellow when not buffed

    private bool startFinished = false; //Bool to determine whether Start() has already been executed - this is to prevent Update() running if the script is not done 

    //Misc
    public int unitSecLoc;                              //Number for the current terrain the unit is on
    /// <summary>
    /// Written by the section scans before they read the neighbouring unit lists.
    /// </summary>
    private int leftSec, rightSec;                          //Numbers for the terrain to the left / right of the unit's current terrain
    /// <summary>
    /// Half-width of the radius band around marchingPoint inside which Marching leaves y alone, so
    /// the unit does not step back and forth across the march line.
    /// </summary>
    private FInt Y_PIVOT_AMOUNT = FInt._0p1;

    /// <summary>
    /// Colour of this unit's side. It decides which section lists count as allies or enemies, which
    /// terrain effects apply and which sound variant plays.
    /// </summary>
    public Enums.Tag unitTag;

    /// <summary>
    /// SetupUnitValues reads thisUnitStats, so it depends on Awake having run first.
    /// GameObject.Find returns null when no object has the given path, and the chained GetComponent
    /// then throws, so these objects must exist at exactly these names.
    /// </summary>
    private void Awake()
    {
        thisUnitStats = GetComponent<UnitStats>();
        //Object References
        unitOrganizer = GameObject.Find("/UnitOrganizer");
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
        cameraController = GameObject.Find("/CameraPivot/Main Camera").GetComponent<CameraController>();

        //Setup Unit Tag
        switch (tag)
        {
            case "GreenUnit":
                unitTag = Enums.Tag.Green;
                break;
            case "BlueUnit":
                unitTag = Enums.Tag.Blue;
                break;
            case "RedUnit":
                unitTag = Enums.Tag.Red;
                break;
        }
    }

    /// <summary>
    /// Chooses the opening state through CombatStateAndAnimations so the animator matches it:
    /// commanders and sentries defend and are flagged elite, and everyone else marches. It then
    /// seeds the previous position and section from the current z and y and sets startFinished,
    /// which GameUpdate waits for.
    /// </summary>
    private void Start()
    {
        //Sets whether the unit is Elite based on battle class
        if (thisUnitStats.isCommander || thisUnitStats.isSentry)
        {
            CombatStateAndAnimations(Enums.CombatState.Defending);
            eliteUnit = true;
        }
        else
        {
            CombatStateAndAnimations(Enums.CombatState.Marching);
        }

        // Projectile settings come from UnitStats. The offset conversion is skipped when there is
        // no projectile prefab, leaving projY and projZ at their defaults.
        shootsProjectile = thisUnitStats.shootsProjectile;
        projectile = thisUnitStats.projectile;
        if (projectile != null)
        {
            ConvertProjectilePosition();
        }

        // Seeding the snapshot here means units that measure against this one before its first
        // GameUpdate see its starting position.
        previousZ = z;
        previousY = y;
        unitSecLoc = terrainManager.CheckSection(z);

        startFinished = true;
    }

    /// <summary>
    /// Converts the inspector doubles once so the spawn math for each shot stays in FInt.
    /// </summary>
    void ConvertProjectilePosition()
    {
        projZ = FInt.Create(projectileZ);
        projY = FInt.Create(projectileY);
    }

    //Main loop
    public void GameUpdate(Dictionary<int, Queue<GameObject>> unitDictionary)
    {
        // One simulation tick for this unit. Nothing runs until Start has finished, and a dead
        // unit is skipped entirely. Otherwise the animator is toggled, the section is refreshed,
        // effects are applied, sorting is updated, exactly one state handler runs, and then the
        // position snapshot is taken.
        if (!startFinished || thisUnitStats.isDead)      //Entire Function will not run until the start function or if the unit is dead
        {
            return;
        }
        else if (!cameraController.disableAnimations)
        {
            // The animator is enabled while AlwaysAnimate is in force and then switched to
            // CullCompletely, so it ends each tick enabled with full culling.
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            anim.enabled = true;
            anim.cullingMode = AnimatorCullingMode.CullCompletely;
        }
        else
        {
            // With animations disabled the animator does not run, though SpeedBuffs still writes
            // anim.speed.
            anim.enabled = false;
        }

        // The section must be current before Buffs, which indexes the terrain arrays with it, and
        // before the scans that derive the neighbouring sections from it.
        unitSecLoc = terrainManager.CheckSection(z);
        Buffs();
        // BuffTimers can call Death through an expired cheat-death or going-to-die timer, so the
        // death check is repeated before any movement or combat.
        if (thisUnitStats.isDead)
        {
            return;
        }
        // Sorting uses y before this tick's movement, so it trails the new position by one tick.
        RenderOrder();

        // Only one handler runs per tick. A state change made inside a handler or a scan takes
        // effect on the next tick.
        switch (combatState)
        {
            case Enums.CombatState.Attacking:
                Attacking();
                // Resetting here means special-attack arming in Charging has to build up within a
                // single continuous charge.
                chargeTimer = FInt._0;
                break;
            case Enums.CombatState.Charging:
                Charging();
                break;
            case Enums.CombatState.Marching:
                Marching();
                //Scan for Enemies
                if (spellCasterUnit || supportUnit || assassinUnit)
                {
                    FindNearbyEnemies();
                }
                else
                {
                    FindAttackTarget();
                    chargeTimer = FInt._0;
                }
                break;
            case Enums.CombatState.Defending:
                Defending();
                //Scan for Enemies
                FindAttackTarget();
                chargeTimer = FInt._0;
                break;
            case Enums.CombatState.Casting:
                Casting();
                break;
            case Enums.CombatState.Supporting:
                Supporting();
                break;
        }

        // The snapshot is taken after movement; other units read these values during their own
        // updates.
        previousZ = z;
        previousY = y;
    }

    //Render method
    public void DisplayUpdate()
    {
        //Set local position to position but back where it started while in marching state
        transform.localPosition = new Vector2(0, (float)y.ToDouble());

        //Convert translate to rotation
        transform.parent.localRotation = Quaternion.Euler(0, 0, (float)z.ToDouble());
    }

    /// <summary>
    /// Maps y to a sorting order in steps of 5 for each 0.1 of radius: y of 37 or more gets 0, each
    /// lower band adds 5, and anything under 35 gets 105. For y = 36.25 the first test that passes
    /// is 36.20, giving 40. The health bar and buff display get the same order, and the spell
    /// overlays sit one and two above it so they draw over the body.
    /// </summary>
    void RenderOrder()
    {
        int newIndex = 0;
        //Using two decimal places so that the Z needs to change by at least 0.01 to trigger a sortingOrder change instead of 0.0001
        if (y >= FInt.Create(37.00))
        {
            newIndex = 0;
        }
        else if (y >= FInt.Create(36.90))
        {
            newIndex = 5;
        }
        else if (y >= FInt.Create(36.80))
        {
            newIndex = 10;
        }
        else if (y >= FInt.Create(36.70))
        {
            newIndex = 15;
        }
        else if (y >= FInt.Create(36.60))
        {
            newIndex = 20;
        }
        else if (y >= FInt.Create(36.50))
        {
            newIndex = 25;
        }
        else if (y >= FInt.Create(36.40))
        {
            newIndex = 30;
        }
        else if (y >= FInt.Create(36.30))
        {
            newIndex = 35;
        }
        else if (y >= FInt.Create(36.20))
        {
            newIndex = 40;
        }
        else if (y >= FInt.Create(36.10))
        {
            newIndex = 45;
        }
        else if (y >= FInt.Create(36.00))
        {
            newIndex = 50;
        }
        else if (y >= FInt.Create(35.90))
        {
            newIndex = 55;
        }
        else if (y >= FInt.Create(35.80))
        {
            newIndex = 60;
        }
        else if (y >= FInt.Create(35.70))
        {
            newIndex = 65;
        }
        else if (y >= FInt.Create(35.60))
        {
            newIndex = 70;
        }
        else if (y >= FInt.Create(35.50))
        {
            newIndex = 75;
        }
        else if (y >= FInt.Create(35.40))
        {
            newIndex = 80;
        }
        else if (y >= FInt.Create(35.30))
        {
            newIndex = 85;
        }
        else if (y >= FInt.Create(35.20))
        {
            newIndex = 90;
        }
        else if (y >= FInt.Create(35.10))
        {
            newIndex = 95;
        }
        else if (y >= FInt.Create(35.00))
        {
            newIndex = 100;
        }
        else
        {
            newIndex = 105;
        }
        sr.sortingOrder = newIndex;
        thisUnitStats.SetHeathBarSortOrder(newIndex);
        thisUnitStats.buffDisplay.SetBuffDisplaySortOrder(newIndex);
        if (childSpellSr != null)
        {
            childSpellSr.sortingOrder = newIndex + 2;
        }
        if (secondChildSpellSr != null)
        {
            secondChildSpellSr.sortingOrder = newIndex + 1;
        }
    }

    /// <summary>
    /// The single place that changes combatState together with the animator bools; a null animator
    /// only skips the bools. On Marching, support units clear Casting and Supporting, casters clear
    /// Casting, and others clear Attacking, so each role resets the bool it uses.
    /// </summary>
    private void CombatStateAndAnimations(Enums.CombatState state)
    {
        switch (state)
        {
            case Enums.CombatState.Attacking:
                combatState = Enums.CombatState.Attacking;
                if (anim != null)
                {
                    anim.SetBool("Attacking", true);
                }
                break;
            case Enums.CombatState.Charging:
                combatState = Enums.CombatState.Charging;
                if (anim != null)
                {
                    anim.SetBool("Attacking", false);
                }
                break;
            case Enums.CombatState.Marching:
                combatState = Enums.CombatState.Marching;
                if (anim != null)
                {
                    if (supportUnit)
                    {
                        anim.SetBool("Casting", false);
                        anim.SetBool("Supporting", false);
                    }
                    else if (spellCasterUnit)
                    {
                        anim.SetBool("Casting", false);
                    }
                    else
                    {
                        anim.SetBool("Attacking", false);
                    }
                }
                break;
            case Enums.CombatState.Defending:
                combatState = Enums.CombatState.Defending;
                if (anim != null)
                {
                    anim.SetBool("Attacking", false);
                }
                break;
            case Enums.CombatState.Casting:
                combatState = Enums.CombatState.Casting;
                if (anim != null)
                {
                    // A support unit starting a cast clears Supporting so the casting bool is the
                    // one set.
                    if (supportUnit)
                    {
                        anim.SetBool("Casting", true);
                        anim.SetBool("Supporting", false);
                    }
                    else
                    {
                        anim.SetBool("Casting", true);
                    }
                }
                break;
            case Enums.CombatState.Supporting:
                combatState = Enums.CombatState.Supporting;
                if (anim != null)
                {
                    anim.SetBool("Supporting", true);
                    anim.SetBool("Casting", false);
                }
                break;
        }
    }

    /// <summary>
    /// Collects units of this unit's own colour from the current section and its two neighbours.
    /// When clockwise the order is right, current, left; otherwise it is left, current, right. The
    /// order matters because FindBestSupportTarget takes the first ally that qualifies.
    /// </summary>
    private void FindNearbyAllies()
    {
        var targets = new List<GameObject>();
        //Find sections
        switch (unitSecLoc)
        {
            // The 24 sections form a ring: section 0 borders 23 on the right and 1 on the left,
            // section 23 borders 22 and 0, and any other section n borders n - 1 on the right and
            // n + 1 on the left.
            case 0:
                rightSec = 23;
                leftSec = 1;
                break;
            case 23:
                leftSec = 0;
                rightSec = 22;
                break;
            default:
                leftSec = unitSecLoc + 1;
                rightSec = unitSecLoc - 1;
                break;
        }

        switch (unitTag)
        {
            case Enums.Tag.Green:
                if (clockwise)
                {
                    if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[rightSec].greenUnits);
                    }
                    if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[unitSecLoc].greenUnits);
                    }
                    if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[leftSec].greenUnits);
                    }
                }
                else
                {
                    if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[leftSec].greenUnits);
                    }
                    if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[unitSecLoc].greenUnits);
                    }
                    if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[rightSec].greenUnits);
                    }
                }
                break;
            case Enums.Tag.Blue:
                if (clockwise)
                {
                    if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[rightSec].blueUnits);
                    }
                    if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[unitSecLoc].blueUnits);
                    }
                    if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[leftSec].blueUnits);
                    }
                }
                else
                {
                    if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[leftSec].blueUnits);
                    }
                    if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[unitSecLoc].blueUnits);
                    }
                    if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[rightSec].blueUnits);
                    }
                }
                break;
            case Enums.Tag.Red:
                if (clockwise)
                {
                    if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[rightSec].redUnits);
                    }
                    if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[unitSecLoc].redUnits);
                    }
                    if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[leftSec].redUnits);
                    }
                }
                else
                {
                    if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[leftSec].redUnits);
                    }
                    if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[unitSecLoc].redUnits);
                    }
                    if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                    {
                        targets.AddRange(terrainManager.terrainSections[rightSec].redUnits);
                    }
                }
                break;
        }

        // The search runs when there are at least two entries, or when enemyInRange is set even if
        // the list is shorter; otherwise the unit drops to its default state.
        if (targets.Count < 2 && !enemyInRange)
        {
            SetDefaultState();
        }
        else
        {
            FindBestSupportTarget(targets);
        }
    }

    /// <summary>
    /// Walks the allies in list order and takes the first one that is within radar by angle alone,
    /// active, alive and suited to this unit's buff. Choosing a target increments its
    /// incomingSupportBuff as a reservation: Thorns and Smolder casters skip any ally that already
    /// has one, while the heal accepts an ally with up to two. Casting decrements the counter when
    /// the buff lands.
    /// </summary>
    private void FindBestSupportTarget(List<GameObject> targets)
    {
        bool targetFound = false;
        for (int i = 0; i < targets.Count; i++)
        {
            FInt targetPreviousZ = targets[i].GetComponentInChildren<UnitManager>().previousZ;
            // Angles wrap at 360. When one unit is below 30 degrees and the other above 330, the
            // other's angle is shifted by 360 before subtracting. With z = 10 and a target at 355,
            // the target is treated as -5 and the gap is 15, not 345.
            if (z < FInt._30 && targetPreviousZ > FInt._330)
            {
                targetPreviousZ -= FInt._360;
            }
            else if (z > FInt._330 && targetPreviousZ < FInt._30)
            {
                targetPreviousZ += FInt._360;
            }

            // The squared angle gap is compared with the squared radar range; radius is ignored
            // when picking allies.
            if (((z - targetPreviousZ) * (z - targetPreviousZ)) < radarRangeCheck)
            {
                UnitStats target_unitStats = targets[i].GetComponentInChildren<UnitStats>();
                if (targets[i].gameObject.activeInHierarchy && !target_unitStats.isDead)
                {
                    switch (thisUnitStats.unitId)
                    {
                        // Unit ids with no case here, including -1, never set targetFound, so such
                        // a unit leaves this method without changing state.
                        case -1:
                            break;
                        case 4:
                            //Thorns Guardian
                            if (target_unitStats.thornsLevel.Equals(0) && target_unitStats.incomingSupportBuff.Equals(0))
                            {
                                targetFound = true;
                            }
                            break;
                        case 104:
                            //Revive Clergywoman
                            if (target_unitStats.currentHealth < target_unitStats.startingHealth && target_unitStats.incomingSupportBuff < 3)
                            {
                                targetFound = true;
                            }
                            break;
                        case 204:
                            //Smolder Ninja
                            if (target_unitStats.smolderLevel.Equals(0) && target_unitStats.incomingSupportBuff.Equals(0) && !target_unitStats.smolderCheatdeath)
                            {
                                targetFound = true;
                            }
                            break;
                    }

                    if (targetFound)
                    {
                        // target is the entry's first child, as in the other scans, while
                        // targetUnitStats is the first UnitStats found under the entry.
                        this.target = targets[i].transform.GetChild(0).transform;
                        targetUnitStats = target_unitStats;
                        targetUnitStats.incomingSupportBuff += 1;
                        break;
                    }

                }
            }
        }

        //If you have a target, attack it
        if (targetFound)
        {
            CombatStateAndAnimations(Enums.CombatState.Casting);
        }
    }

    /// <summary>
    /// Gathers both enemy colours from the current section and then the right and left neighbours,
    /// without regard to direction, and passes the list to the role's picker. An empty list returns
    /// the unit to its default state. Spell caster is checked before support and support before
    /// assassin, so a unit with several role flags follows the first that is set.
    /// </summary>
    private void FindNearbyEnemies()
    {
        var targets = new List<GameObject>();
        //Find sections
        switch (unitSecLoc)
        {
            // Same ring wraparound as in FindNearbyAllies.
            case 0:
                rightSec = 23;
                leftSec = 1;
                break;
            case 23:
                leftSec = 0;
                rightSec = 22;
                break;
            default:
                leftSec = unitSecLoc + 1;
                rightSec = unitSecLoc - 1;
                break;
        }

        switch (unitTag)
        {
            case Enums.Tag.Green:
                if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[unitSecLoc].blueUnits);
                }
                if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[unitSecLoc].redUnits);
                }
                if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[rightSec].blueUnits);
                }
                if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[rightSec].redUnits);
                }
                if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[leftSec].blueUnits);
                }
                if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[leftSec].redUnits);
                }
                break;
            case Enums.Tag.Blue:
                if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[unitSecLoc].redUnits);
                }
                if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[unitSecLoc].greenUnits);
                }
                if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[rightSec].redUnits);
                }
                if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[rightSec].greenUnits);
                }
                if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[leftSec].redUnits);
                }
                if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[leftSec].greenUnits);
                }
                break;
            case Enums.Tag.Red:
                if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[unitSecLoc].greenUnits);
                }
                if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[unitSecLoc].blueUnits);
                }
                if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[rightSec].greenUnits);
                }
                if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[rightSec].blueUnits);
                }
                if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[leftSec].greenUnits);
                }
                if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                {
                    targets.AddRange(terrainManager.terrainSections[leftSec].blueUnits);
                }
                break;
        }
        if (targets.Count.Equals(0))
        {
            SetDefaultState();
        }
        else if (spellCasterUnit)
        {
            FindBestSpellTarget(targets);
        }
        else if (supportUnit)
        {
            FindInRangeEnemies(targets);
        }
        else if (assassinUnit)
        {
            FindBestAssassinTarget(targets);
        }
    }

    /// <summary>
    /// For support units: enemyInRange becomes true as soon as any listed enemy is within radar by
    /// angle alone. In range, the unit enters Supporting unless it is already there; out of range,
    /// SetDefaultState returns it to its idle state and clears the flag again.
    /// </summary>
    private void FindInRangeEnemies(List<GameObject> targets)
    {
        enemyInRange = false;
        for (int i = 0; i < targets.Count; i++)
        {
            FInt targetPreviousZ = targets[i].GetComponentInChildren<UnitManager>().previousZ;
            if (z < FInt._30 && targetPreviousZ > FInt._330)
            {
                targetPreviousZ -= FInt._360;
            }
            else if (z > FInt._330 && targetPreviousZ < FInt._30)
            {
                targetPreviousZ += FInt._360;
            }
            if (((z - targetPreviousZ) * (z - targetPreviousZ)) < radarRangeCheck)
            {
                enemyInRange = true;
                break;
            }
        }

        if (enemyInRange)
        {
            if (!combatState.Equals(Enums.CombatState.Supporting))
            {
                CombatStateAndAnimations(Enums.CombatState.Supporting);
            }
        }
        else
        {
            SetDefaultState();
        }
    }

    /// <summary>
    /// Takes the first in-range, active, living enemy that does not already have this caster's
    /// effect and has no cast of it on the way. If none qualifies, it falls back to an in-range
    /// living enemy that failed the test, so a caster still casts when every nearby enemy is
    /// affected. The chosen enemy's incoming counter for this spell is incremented as a reservation
    /// and the unit enters Casting. With no in-range living enemy, nothing changes.
    /// </summary>
    private void FindBestSpellTarget(List<GameObject> targets)
    {
        bool targetFound = false;
        Transform bestSecondaryTarget = null;
        for (int i = 0; i < targets.Count; i++)
        {
            FInt targetPreviousZ = targets[i].GetComponentInChildren<UnitManager>().previousZ;
            if (z < FInt._30 && targetPreviousZ > FInt._330)
            {
                targetPreviousZ -= FInt._360;
            }
            else if (z > FInt._330 && targetPreviousZ < FInt._30)
            {
                targetPreviousZ += FInt._360;
            }

            if (((z - targetPreviousZ) * (z - targetPreviousZ)) < radarRangeCheck)
            {
                UnitStats target_unitStats = targets[i].GetComponentInChildren<UnitStats>();
                if (targets[i].gameObject.activeInHierarchy && !target_unitStats.isDead)
                {
                    switch (thisUnitStats.unitId)
                    {
                        case -1:
                            break;
                        case 5:
                            //Toxic Shaman
                            if (target_unitStats.poisonLevel.Equals(0) && target_unitStats.incomingPoison.Equals(0))
                            {
                                targetFound = true;
                            }
                            break;
                        case 105:
                            //Diamond Wizard
                            if (target_unitStats.shatterLevel.Equals(0) && target_unitStats.incomingShatter.Equals(0))
                            {
                                targetFound = true;
                            }
                            break;
                        case 205:
                            //Storm Bard
                            if (!target_unitStats.stunned && target_unitStats.incomingStun.Equals(0))
                            {
                                targetFound = true;
                            }
                            break;
                    }

                    if (targetFound)
                    {
                        this.target = targets[i].transform.GetChild(0).transform;
                        targetUnitStats = this.target.GetComponent<UnitStats>();
                        switch (thisUnitStats.unitId)
                        {
                            case 5:
                                targetUnitStats.incomingPoison += 1;
                                break;
                            case 105:
                                targetUnitStats.incomingShatter += 1;
                                break;
                            case 205:
                                targetUnitStats.incomingStun += 1;
                                break;
                        }
                        CombatStateAndAnimations(Enums.CombatState.Casting);
                        break;
                    }
                    else
                    {
                        // Overwritten on each failing candidate, so the fallback is the last one
                        // in list order, not the nearest.
                        bestSecondaryTarget = targets[i].transform.GetChild(0).transform;
                    }
                }
            }
        }

        // The reservation is also taken on the fallback, so several casters falling back onto the
        // same enemy each add one to its counter.
        if (bestSecondaryTarget != null && !targetFound)
        {
            this.target = bestSecondaryTarget;
            this.targetUnitStats = this.target.GetComponent<UnitStats>();
            switch (thisUnitStats.unitId)
            {
                case 5:
                    targetUnitStats.incomingPoison += 1;
                    break;
                case 105:
                    targetUnitStats.incomingShatter += 1;
                    break;
                case 205:
                    targetUnitStats.incomingStun += 1;
                    break;
            }
            CombatStateAndAnimations(Enums.CombatState.Casting);
        }
    }

    /// <summary>
    /// Finds the first non-empty enemy list in a fixed priority and passes only that list to
    /// FindBestAttackTarget. The own section comes first, then the right neighbour before the left
    /// when clockwise, or the left before the right otherwise. Within a section, the colour after
    /// this unit's own in Green, Blue, Red order is checked before the other. Later lists are not
    /// consulted, so if an earlier list has units but none within radar, no target is picked this
    /// tick.
    /// </summary>
    private void FindAttackTarget()
    {
        //Find Terrain Node
        switch (unitSecLoc)
        {
            // Same ring wraparound as in FindNearbyAllies.
            case 0:
                rightSec = 23;
                leftSec = 1;
                break;
            case 23:
                leftSec = 0;
                rightSec = 22;
                break;
            default:
                leftSec = unitSecLoc + 1;
                rightSec = unitSecLoc - 1;
                break;
        }

        //Scan for nearby enemies
        if (clockwise)
        {
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].blueUnits);
                    }
                    else if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].redUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].blueUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].redUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].blueUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].redUnits);
                    }
                    break;
                case Enums.Tag.Blue:
                    if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].redUnits);
                    }
                    else if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].greenUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].redUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].greenUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].redUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].greenUnits);
                    }
                    break;
                case Enums.Tag.Red:
                    if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].greenUnits);
                    }
                    else if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].blueUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].greenUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].blueUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].greenUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].blueUnits);
                    }
                    break;
            }
        }
        else  //Anti Clockwise
        {
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].blueUnits);
                    }
                    else if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].redUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].blueUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].redUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].blueUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].redUnits);
                    }
                    break;
                case Enums.Tag.Blue:
                    if (terrainManager.terrainSections[unitSecLoc].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].redUnits);
                    }
                    else if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].greenUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].redUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].greenUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].redUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].redUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].greenUnits);
                    }
                    break;
                case Enums.Tag.Red:
                    if (terrainManager.terrainSections[unitSecLoc].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].greenUnits);
                    }
                    else if (terrainManager.terrainSections[unitSecLoc].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[unitSecLoc].blueUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].greenUnits);
                    }
                    else if (terrainManager.terrainSections[leftSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[leftSec].blueUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].greenUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].greenUnits);
                    }
                    else if (terrainManager.terrainSections[rightSec].blueUnits.Count > 0)
                    {
                        FindBestAttackTarget(terrainManager.terrainSections[rightSec].blueUnits);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Chooses the nearest enemy by squared angle gap plus squared radius gap, among those whose
    /// angle gap alone is within radar. Because the best distance starts at 1000, a candidate with
    /// a combined value of 1000 or more is never chosen. Commanders and sentries attack at once
    /// without closing distance, other units switch to Charging, and with no candidate the state is
    /// left unchanged.
    /// </summary>
    private void FindBestAttackTarget(List<GameObject> targets)
    {
        Transform best_t = null;
        FInt distance = FInt._1000;
        for (int i = 0; i < targets.Count; i++)
        {
            FInt targetPreviousZ = targets[i].GetComponentInChildren<UnitManager>().previousZ;
            if (z < FInt._30 && targetPreviousZ > FInt._330)
            {
                targetPreviousZ -= FInt._360;
            }
            else if (z > FInt._330 && targetPreviousZ < FInt._30)
            {
                targetPreviousZ += FInt._360;
            }
            // Example: an angle gap of 3 and a radius gap of 0.5 give 9 + 0.25 = 9.25. The radius
            // term has no weight here, unlike the tenfold weight in the range checks.
            FInt angleCheck = (z - targetPreviousZ) * (z - targetPreviousZ);
            if (angleCheck < radarRangeCheck)
            {
                FInt targetPreviousY = targets[i].GetComponentInChildren<UnitManager>().previousY;
                FInt radiusCheck = (y - targetPreviousY) * (y - targetPreviousY);
                FInt combinedCheck = radiusCheck + angleCheck;
                if (combinedCheck < distance)
                {
                    distance = combinedCheck;
                    best_t = targets[i].transform.GetChild(0).transform;
                }
            }
        }

        if (best_t != null)
        {
            target = best_t;
            targetUnitStats = target.GetComponent<UnitStats>();
            if (thisUnitStats.isCommander || thisUnitStats.isSentry)
            {
                CombatStateAndAnimations(Enums.CombatState.Attacking);
            }
            else
            {
                CombatStateAndAnimations(Enums.CombatState.Charging);
            }
        }
    }

    /// <summary>
    /// Within radar, the first support or spell-caster unit in list order wins outright and ends
    /// the scan, even if a closer ordinary unit came before it. Otherwise the nearest ordinary unit
    /// is taken by the same combined squared distance as FindBestAttackTarget. Either choice puts
    /// the assassin into Charging; with nothing in range it keeps its state.
    /// </summary>
    private void FindBestAssassinTarget(List<GameObject> targets)
    {
        Transform bestTarget_Assassin = null;
        Transform best_t = null;
        FInt distance = FInt._1000;

        for (int i = 0; i < targets.Count; i++)
        {
            UnitManager t = targets[i].GetComponentInChildren<UnitManager>();
            FInt targetPreviousZ = t.previousZ;
            if (z < FInt._30 && targetPreviousZ > FInt._330)
            {
                targetPreviousZ -= FInt._360;
            }
            else if (z > FInt._330 && targetPreviousZ < FInt._30)
            {
                targetPreviousZ += FInt._360;
            }
            FInt angleCheck = (z - targetPreviousZ) * (z - targetPreviousZ);
            if (angleCheck < radarRangeCheck)
            {
                //Support or Spellcaster
                if (t.supportUnit || t.spellCasterUnit)
                {
                    bestTarget_Assassin = targets[i].transform.GetChild(0).transform;
                    break;
                }
                else
                {
                    FInt targetPreviousY = t.previousY;
                    FInt radiusCheck = (y - targetPreviousY) * (y - targetPreviousY);
                    FInt combinedCheck = radiusCheck + angleCheck;
                    if (combinedCheck < distance)
                    {
                        distance = combinedCheck;
                        best_t = targets[i].transform.GetChild(0).transform;
                    }
                }
            }
        }

        if (bestTarget_Assassin != null)
        {
            target = bestTarget_Assassin;
            targetUnitStats = target.GetComponent<UnitStats>();
            CombatStateAndAnimations(Enums.CombatState.Charging);
        }
        else if (best_t != null)
        {
            target = best_t;
            targetUnitStats = target.GetComponent<UnitStats>();
            CombatStateAndAnimations(Enums.CombatState.Charging);
        }
    }

    private void Defending()
    {

    }

    /// <summary>
    /// Runs every tick while Supporting. It rescans enemies, which can drop the unit to its default
    /// state when none are near, and only while an enemy is still in range does it look for an ally
    /// to buff; finding one moves the unit to Casting.
    /// </summary>
    private void Supporting()
    {
        FindNearbyEnemies();
        if (enemyInRange)
        {
            FindNearbyAllies();
        }
    }

    /// <summary>
    /// Advances actionTimer by UNIT_ACTION_SPEED each tick and applies the effect once it reaches
    /// timeBetweenAttacks. Support ids 4, 104 and 204 release the ally's incomingSupportBuff
    /// reservation and return to Supporting after one application. Spell ids 5, 105 and 205 release
    /// their own counter, zero the timer and rescan, which may pick a new target or end casting. A
    /// dead target sends support units back to Supporting and spell units to their default state;
    /// other ids do nothing here.
    /// </summary>
    private void Casting()
    {

        switch (thisUnitStats.unitId)
        {
            case -1:
                break;
            case 4:
                //Thorns Guardian
                if (targetUnitStats.isDead)
                {
                    ResetSupportState();
                    return;
                }
                actionTimer += UNIT_ACTION_SPEED;
                if (actionTimer >= timeBetweenAttacks)
                {
                    // Strength is the upgrade level plus one, so at level 0 the thorns are applied
                    // at level 1.
                    targetUnitStats.SetThorns(thisUnitStats.customUpgradeLevel + 1);
                    targetUnitStats.incomingSupportBuff -= 1;
                    audioManager.UnitSound(z, "projectile", 0);
                    ResetSupportState();
                }
                break;
            case 104:
                //Revive Clergywoman
                if (targetUnitStats.isDead)
                {
                    ResetSupportState();
                    return;
                }
                actionTimer += UNIT_ACTION_SPEED;
                if (actionTimer >= timeBetweenAttacks)
                {
                    // The heal is 20 per upgrade level plus 20: level 0 heals 20 and level 2 heals
                    // 60.
                    targetUnitStats.Heal(thisUnitStats.customUpgradeLevel * 20 + 20);
                    targetUnitStats.incomingSupportBuff -= 1;
                    audioManager.UnitSound(z, "projectile", 1);
                    ResetSupportState();
                }
                break;
            case 204:
                //Smolder Ninja
                if (targetUnitStats.isDead)
                {
                    ResetSupportState();
                    return;
                }
                actionTimer += UNIT_ACTION_SPEED;
                if (actionTimer >= timeBetweenAttacks)
                {
                    targetUnitStats.SetSmolder(thisUnitStats.customUpgradeLevel + 1);
                    targetUnitStats.incomingSupportBuff -= 1;
                    audioManager.UnitSound(z, "projectile", 2);
                    ResetSupportState();
                }
                break;
            case 5:
                //Toxic Shaman
                if (targetUnitStats.isDead)
                {
                    SetDefaultState();
                    return;
                }
                actionTimer += UNIT_ACTION_SPEED;
                if (actionTimer >= timeBetweenAttacks)
                {
                    // Poison strength, like shatter and stun below, is the upgrade level plus one.
                    targetUnitStats.SetPoison(thisUnitStats.customUpgradeLevel + 1);
                    targetUnitStats.incomingPoison -= 1;
                    audioManager.UnitSound(z, "projectile", 0);
                    actionTimer = FInt._0;
                    // After this rescan the old target already carries the poison, so
                    // FindBestSpellTarget prefers another enemy if one is in range.
                    FindNearbyEnemies();
                }
                break;
            case 105:
                //Diamond Wizard
                if (targetUnitStats.isDead)
                {
                    SetDefaultState();
                    return;
                }
                actionTimer += UNIT_ACTION_SPEED;
                if (actionTimer >= timeBetweenAttacks)
                {
                    targetUnitStats.SetShatter(thisUnitStats.customUpgradeLevel + 1);
                    targetUnitStats.incomingShatter -= 1;
                    audioManager.UnitSound(z, "projectile", 1);
                    actionTimer = FInt._0;
                    FindNearbyEnemies();
                }
                break;
            case 205:
                //Storm Bard
                if (targetUnitStats.isDead)
                {
                    SetDefaultState();
                    return;
                }
                actionTimer += UNIT_ACTION_SPEED;
                if (actionTimer >= timeBetweenAttacks)
                {
                    targetUnitStats.SetStunned(FInt.Create(thisUnitStats.customUpgradeLevel + 1));
                    targetUnitStats.incomingStun -= 1;
                    audioManager.UnitSound(z, "projectile", 2);
                    actionTimer = FInt._0;
                    FindNearbyEnemies();
                }
                break;
        }
    }

    /// <summary>
    /// Each tick, rotates by rotationSpeed in the marching direction, then steps y toward
    /// marchingPoint by lateralMarchingSpeed times UNIT_MOVE_SPEED. With marchingPoint 36, y =
    /// 35.85 moves outward because it is below 35.9, while y = 35.95 is inside the band and stays
    /// put.
    /// </summary>
    private void Marching()  //This is where units will return to march lines
    {
        RotationDirection();

        //Determine difference between current y and march point y to decide whether to increase or decrease current y
        if (y < (marchingPoint - Y_PIVOT_AMOUNT))
        {
            y += lateralMarchingSpeed * UNIT_MOVE_SPEED;
        }
        else if (y > (marchingPoint + Y_PIVOT_AMOUNT))
        {
            y -= lateralMarchingSpeed * UNIT_MOVE_SPEED;
        }
    }

    /// <summary>
    /// Closes on the target each tick and switches to Attacking once both the angle gap and the
    /// radius gap are within attack range. If the target is inactive, dead or already marked as
    /// going to die, the unit goes back to Marching with target still set.
    /// </summary>
    private void Charging()
    {
        // Unit 101 and assassins arm specialAttack after charging for more than 0.5 time units. It
        // stays set until Attacking or another path clears it.
        if (specialAttack.Equals(false))
        {
            if (thisUnitStats.unitId.Equals(101) || assassinUnit)
            {
                chargeTimer += FInt.TIME_STEP;
                if (chargeTimer > FInt._0p5)
                {
                    specialAttack = true;
                }
            }
        }
        if ((target.gameObject.activeInHierarchy && !targetUnitStats.isDead) && !targetUnitStats.GetGoingToDie())
        {
            CheckTargetZ();
            distanceAngleZ = z - targetAngleZ;
            distanceCheckZ = (distanceAngleZ) * (distanceAngleZ);

            // The radius gap weighs ten times as much as the angle gap: a gap of 0.5 gives 0.25 ×
            // 10 = 2.5. For a melee unit with attackRange 2 against artRadius 1 the limit is 9, so
            // an angle gap of 2.5 (6.25) and a radius gap of 0.8 (6.4) both pass and the unit
            // attacks.
            distanceRadY = (y - target.GetComponent<UnitManager>().previousY);
            distanceCheckY = distanceRadY * distanceRadY * FInt._10;
            // Projectile reach ignores the target's artRadius, while melee reach adds it before
            // squaring.
            if (shootsProjectile)
            {
                attackRangeCheck = thisUnitStats.attackRange * thisUnitStats.attackRange;
            }
            else
            {
                attackRangeCheck = (thisUnitStats.attackRange + targetUnitStats.artRadius) * (thisUnitStats.attackRange + targetUnitStats.artRadius);
            }

            // Each axis moves only while it is out of range, so the unit can stop rotating while
            // it is still adjusting its radius.
            if (distanceCheckZ > attackRangeCheck)
            {
                RotationDirection();
            }

            if (distanceCheckY > attackRangeCheck)
            {
                RadiusChange();
            }

            if (distanceCheckZ < attackRangeCheck && distanceCheckY < attackRangeCheck)
            {
                CombatStateAndAnimations(Enums.CombatState.Attacking);
            }
        }
        else
        {
            CombatStateAndAnimations(Enums.CombatState.Marching);
        }
    }

    /// <summary>
    /// Steps y toward the target's previous radius by lateralChargeSpeed times UNIT_MOVE_SPEED. The
    /// step is not clamped, so y can pass the target value by up to one step.
    /// </summary>
    private void RadiusChange()
    {
        if (y < target.GetComponent<UnitManager>().previousY)
        {
            y += lateralChargeSpeed * UNIT_MOVE_SPEED;
        }
        else if (y > target.GetComponent<UnitManager>().previousY)
        {
            y -= lateralChargeSpeed * UNIT_MOVE_SPEED;
        }
    }

    /// <summary>
    /// Repeats the Charging distance test after each swing. When either axis is out of range,
    /// commanders and sentries return to Defending and others to Charging, and the current target
    /// is kept, so a charger resumes chasing it.
    /// </summary>
    private void AttackDistanceCheck()
    {
        CheckTargetZ();
        distanceAngleZ = z - targetAngleZ;
        distanceCheckZ = (distanceAngleZ) * (distanceAngleZ);
        distanceRadY = y - target.GetComponent<UnitManager>().previousY;
        distanceCheckY = distanceRadY * distanceRadY * FInt._10;
        if (shootsProjectile)
        {
            attackRangeCheck = thisUnitStats.attackRange * thisUnitStats.attackRange;
        }
        else
        {
            attackRangeCheck = (thisUnitStats.attackRange + targetUnitStats.artRadius) * (thisUnitStats.attackRange + targetUnitStats.artRadius);
        }

        if (distanceCheckZ > attackRangeCheck || distanceCheckY > attackRangeCheck)
        {
            if (thisUnitStats.isCommander || thisUnitStats.isSentry)
            {
                CombatStateAndAnimations(Enums.CombatState.Defending);
            }
            else
            {
                CombatStateAndAnimations(Enums.CombatState.Charging);
            }
        }
    }

    /// <summary>
    /// Runs the attack cycle: resolves any armed special effect, registers the swing's damage on
    /// the target once per cycle, and counts actionTimer up to timeBetweenAttacks before calling
    /// Attack and then rechecking range.
    /// </summary>
    private void Attacking()   //Attack a target
    {
        // Because && binds tighter than ||, the unit gives up when the target is dead, or when it
        // is going to die and this unit has no swing registered on it. A unit in the middle of a
        // swing still completes it against a target that is only going to die.
        if (targetUnitStats.isDead || targetUnitStats.GetGoingToDie() && !outGoingAttack)    //if target is dead, return to marching
        {
            SetDefaultState();
        }
        else
        {
            if (specialAttack)
            {
                // Units 6, 106 and 206 deal an extra hit of base damage plus upgrade bonus at
                // once, and unit 101 stuns for half a time unit per upgrade level. Each case
                // clears specialAttack, so the effect fires once per charge.
                switch (thisUnitStats.unitId)
                {
                    case 6:
                        targetUnitStats.TakeDamage(thisUnitStats.attackDamage + thisUnitStats.customUpgradeLevel * thisUnitStats.attackUpgradeAmount, unitTag);
                        specialAttack = false;
                        break;
                    case 101:
                        targetUnitStats.SetStunned(FInt.Create(thisUnitStats.customUpgradeLevel) * FInt._0p5);
                        specialAttack = false;
                        break;
                    case 106:
                        targetUnitStats.TakeDamage(thisUnitStats.attackDamage + thisUnitStats.customUpgradeLevel * thisUnitStats.attackUpgradeAmount, unitTag);
                        specialAttack = false;
                        break;
                    case 206:
                        targetUnitStats.TakeDamage(thisUnitStats.attackDamage + thisUnitStats.customUpgradeLevel * thisUnitStats.attackUpgradeAmount, unitTag);
                        specialAttack = false;
                        break;
                }
            }
            if (!outGoingAttack)
            {
                // Damage is computed once when a swing starts and added to the target's incoming
                // total; outGoingAttack keeps the following ticks from adding it again.
                attackDamageVs = targetUnitStats.DamageMods(this, thisUnitStats);
                outGoingAttack = true;
                targetUnitStats.IncreaseIncomingDamage(attackDamageVs);
            }
            actionTimer += UNIT_ACTION_SPEED;
            if (actionTimer >= timeBetweenAttacks)
            {
                // Attack resets actionTimer, so the next swing needs the full interval again.
                Attack();
                AttackDistanceCheck();
            }
        }
    }

    /// <summary>
    /// Delivers the registered swing. Units 1 and 201 add leaf or spark when specialAttack is set
    /// and their upgrade level is above zero. A target with no health left receives nothing.
    /// Projectile units spawn a pooled projectile carrying attackDamageVs; melee units apply the
    /// damage directly, take it off the target's incoming total and receive any thorns recoil.
    /// </summary>
    private void Attack()
    {
        actionTimer = FInt._0;
        if (specialAttack)
        {
            switch (thisUnitStats.unitId)
            {
                case 1:
                    if (thisUnitStats.customUpgradeLevel > 0)
                    {
                        targetUnitStats.SetLeafed(thisUnitStats.customUpgradeLevel);
                    }
                    break;
                case 201:
                    if (thisUnitStats.customUpgradeLevel > 0)
                    {
                        targetUnitStats.SetSparked(thisUnitStats.customUpgradeLevel);
                    }
                    break;
            }
        }
        if (targetUnitStats.currentHealth > 0)
        {
            if (shootsProjectile)
            {
                FInt tempProjZ;
                // Clockwise subtracts projZ and anticlockwise adds it, so the spawn point sits on
                // the side toward which the unit rotates.
                if (clockwise)
                {
                    tempProjZ = z - projZ;
                }
                else
                {
                    tempProjZ = z + projZ;
                }
                PoolManager.instance.SpawnProjectileFromPool(thisUnitStats, projectile, y + projY, tempProjZ, target, targetUnitStats, attackDamageVs);
                // Cleared as soon as the projectile leaves, so the next cycle computes and
                // registers fresh damage.
                outGoingAttack = false;
                switch (unitTag)
                {
                    case Enums.Tag.Green:
                        audioManager.UnitSound(z, "projectile", 0);
                        break;
                    case Enums.Tag.Blue:
                        audioManager.UnitSound(z, "projectile", 1);
                        break;
                    case Enums.Tag.Red:
                        audioManager.UnitSound(z, "projectile", 2);
                        break;
                }
            }
            else  //Melee Units with only melee for now
            {
                targetUnitStats.TakeDamage(attackDamageVs, unitTag);
                targetUnitStats.DecreaseIncomingDamage(attackDamageVs);
                outGoingAttack = false;
                
                // Recoil is the target's thorns level times this unit's attackUpgradeAmount,
                // tagged Green: level 2 with an upgrade amount of 10 returns 20 damage.
                if (targetUnitStats.thornsLevel > 0)
                {
                    thisUnitStats.TakeDamage(targetUnitStats.thornsLevel * thisUnitStats.attackUpgradeAmount, Enums.Tag.Green);
                }
                
                switch (unitTag)
                {
                    case Enums.Tag.Green:
                        audioManager.UnitSound(z, "melee", 0);
                        break;
                    case Enums.Tag.Blue:
                        audioManager.UnitSound(z, "melee", 1);
                        break;
                    case Enums.Tag.Red:
                        audioManager.UnitSound(z, "melee", 2);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Drops the target, any pending swing and the action timer, then returns to the role's idle
    /// state: Defending for commanders and sentries, Marching for everyone else.
    /// </summary>
    private void SetDefaultState()
    {
        enemyInRange = false;
        outGoingAttack = false;
        target = null;
        targetUnitStats = null;
        actionTimer = FInt._0;
        if (thisUnitStats.isCommander || thisUnitStats.isSentry)
        {
            CombatStateAndAnimations(Enums.CombatState.Defending);
        }
        else
        {
            CombatStateAndAnimations(Enums.CombatState.Marching);
        }
    }

    /// <summary>
    /// Like SetDefaultState, but returns a support unit to Supporting instead of its idle state, so
    /// it keeps watching for enemies and allies to buff.
    /// </summary>
    private void ResetSupportState()
    {
        actionTimer = FInt._0;
        target = null;
        targetUnitStats = null;
        enemyInRange = false;
        CombatStateAndAnimations(Enums.CombatState.Supporting);
    }

    /// <summary>
    /// Loads the target's previous angle into targetAngleZ with the same 30/330 shift as the scans,
    /// so z - targetAngleZ measures the short way round near 0 degrees.
    /// </summary>
    private void CheckTargetZ()
    {
        targetAngleZ = target.GetComponent<UnitManager>().previousZ;
        if (z < FInt._30 && targetAngleZ > FInt._330)
        {
            targetAngleZ = targetAngleZ - FInt._360;
        }
        else if (z > FInt._330 && targetAngleZ < FInt._30)
        {
            targetAngleZ = targetAngleZ + FInt._360;
        }
    }

    /// <summary>
    /// Rotates only in Marching and Charging. Marching turns at rotationSpeed in the unit's own
    /// direction. Charging turns at rotationSpeedMod toward targetAngleZ, which CheckTargetZ must
    /// have refreshed this tick: above target + 0.1 it turns clockwise, strictly inside ±0.1 it
    /// holds still without changing facing, and otherwise it turns anticlockwise. With targetAngleZ
    /// 100, z = 100.05 holds and z = 99 turns anticlockwise.
    /// </summary>
    private void RotationDirection()
    {
        if (combatState.Equals(Enums.CombatState.Marching))
        {
            if (clockwise)
            {
                rotateUnitClockwise(rotationSpeed, true);
            }
            else
            {
                rotateUnitCounterClockwise(rotationSpeed, true);
            }
        }
        else if (combatState.Equals(Enums.CombatState.Charging))
        {
            if (z > (targetAngleZ + targetAngleZVariance))
            {
                //rotate clockwise
                rotateUnitClockwise(rotationSpeedMod, true);
            }
            else if (z < (targetAngleZ + targetAngleZVariance) && z > (targetAngleZ - targetAngleZVariance))
            {
                //stay still
                rotateUnitClockwise(FInt._0, false);
            }
            else
            {
                //rotate counterclockwise
                rotateUnitCounterClockwise(rotationSpeedMod, true);
            }
        }
    }

    /// <summary>
    /// Decreases z by UNIT_MOVE_SPEED × speed and, when flip is set, shows the sprite and first
    /// overlay unflipped. A result below 0 is replaced by 360 rather than wrapped by the remainder,
    /// so z = 0.1 with a step of 0.3 becomes 360, not 359.8.
    /// </summary>
    private void rotateUnitClockwise(FInt speed, bool flip)
    {
        if (flip)
        {
            sr.flipX = false;
            if (childSpellSr != null)
            {
                childSpellSr.flipX = false;
            }
        }
        z -= UNIT_MOVE_SPEED * speed;
        if (z < FInt._0)
        {
            z = FInt._360;
        }
    }

    /// <summary>
    /// Mirror of the clockwise helper: increases z, flips the sprites when asked, and replaces any
    /// value above 360 with 0, so z = 359.9 plus a step of 0.3 becomes 0.
    /// </summary>
    private void rotateUnitCounterClockwise(FInt speed, bool flip)
    {
        if (flip)
        {
            sr.flipX = true;
            if (childSpellSr != null)
            {
                childSpellSr.flipX = true;
            }
        }
        z += UNIT_MOVE_SPEED * speed;
        if (z > FInt._360)
        {
            z = FInt._0;
        }
    }

    /// <summary>
    /// Per-tick effect pass in a fixed order: expire timers, refresh the terrain flags on
    /// UnitStats, set this tick's move and action steps, and then apply healing and damage over
    /// time every half time unit. SpeedBuffs has to run before the state handler in GameUpdate
    /// because the handlers step by UNIT_MOVE_SPEED and UNIT_ACTION_SPEED.
    /// </summary>
    private void Buffs()
    {
        BuffTimers();
        DamageReduction();
        AttackHitChance();
        TerrainBuff();
        SpeedBuffs();
        // The heal-and-damage clock advances by the raw TIME_STEP, so stun and terrain slowdowns
        // do not delay its ticks.
        hotDotTimer += FInt.TIME_STEP;
        if (hotDotTimer > hotDotTimerTickRate)
        {
            HpOverTime();
            hotDotTimer = FInt._0;
        }
    }

    /// <summary>
    /// Each status timer counts down by TIME_STEP while positive; on a tick when it is at or below
    /// zero and UnitStats still shows the effect, the effect is removed. A timer can end slightly
    /// below zero, which still counts as expired. Expiry of the smolder cheat-death timer kills the
    /// unit with smolderKiller's tag, and a unit flagged as going to die is killed with the Yellow
    /// tag once goingToDieTimer is used up.
    /// </summary>
    private void BuffTimers()
    {
        if (stunTimer > FInt._0)
        {
            stunTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.stunned)
        {
            thisUnitStats.RemoveStun();
        }

        if (sparkTimer > FInt._0)
        {
            sparkTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.sparkedLevel > 0)
        {
            thisUnitStats.RemoveSparked();
        }

        if (leafTimer > FInt._0)
        {
            leafTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.leafedLevel > 0)
        {
            thisUnitStats.RemoveLeafed();
        }

        if (thornsTimer > FInt._0)
        {
            thornsTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.thornsLevel > 0)
        {
            thisUnitStats.RemoveThorns();
        }

        if (smolderBuffTimer > FInt._0)
        {
            smolderBuffTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.smolderLevel > 0)
        {
            thisUnitStats.RemoveSmolder();
        }

        if (smolderCheatdeathTimer > FInt._0)
        {
            smolderCheatdeathTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.smolderCheatdeath)
        {
            thisUnitStats.Death(smolderKiller);
        }

        if (poisonTimer > FInt._0)
        {
            poisonTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.poisonLevel > 0)
        {
            thisUnitStats.RemovePoison();
        }

        if (shatterTimer > FInt._0)
        {
            shatterTimer -= FInt.TIME_STEP;
        }
        else if (thisUnitStats.shatterLevel > 0)
        {
            thisUnitStats.RemoveShatter();
        }

        //If the thing is going to die, do what you're supposed to do (save someone, increment counters, etc.)
        if (thisUnitStats.GetGoingToDie())
        {
            if (goingToDieTimer > FInt._0)
            {
                goingToDieTimer -= FInt.TIME_STEP;
            }
            else
            {
                thisUnitStats.Death(Enums.Tag.Yellow);
            }
        }
    }

    /// <summary>
    /// Reports blizzard to UnitStats from the current section: Blue gets the first flag, Red the
    /// second, and outside blizzard both are cleared. A Green unit in a blizzard section gets no
    /// call, so its flags stay as last set.
    /// </summary>
    private void DamageReduction()
    {
        if (terrainManager.terrain_Blizzard[unitSecLoc] == true)
        {
            switch (unitTag)
            {
                case Enums.Tag.Blue:
                    thisUnitStats.SetBlizzard(true, false);
                    break;
                case Enums.Tag.Red:
                    thisUnitStats.SetBlizzard(false, true);
                    break;
                default:
                    break;
            }
        }
        else
        {
            thisUnitStats.SetBlizzard(false, false);
        }
    }

    /// <summary>
    /// Smoke screen is set only for Red units in a smoke section and cleared outside smoke; non-Red
    /// units standing in smoke get no call. Sandstorm is set for every colour in a sandstorm
    /// section and cleared outside it.
    /// </summary>
    private void AttackHitChance()
    {
        if (terrainManager.terrain_SmokeScreen[unitSecLoc] == true)
        {
            switch (unitTag)
            {
                case Enums.Tag.Red:
                    thisUnitStats.SetSmokeScreen(true);
                    break;
            }
        }
        else
        {
            thisUnitStats.SetSmokeScreen(false);
        }

        if (terrainManager.terrain_SandStorm[unitSecLoc] == true)
        {
            thisUnitStats.SetSandStorm(true);
        }
        else
        {
            thisUnitStats.SetSandStorm(false);
        }
    }

    /// <summary>
    /// A unit is terrain-buffed while the section's tag equals its own colour.
    /// </summary>
    private void TerrainBuff()
    {
        terrainBuffCheck = terrainManager.terrainSectionTag[unitSecLoc];
        if (unitTag.Equals(terrainBuffCheck))
        {
            thisUnitStats.SetTerrainBuffed(true);
        }
        else
        {
            thisUnitStats.SetTerrainBuffed(false);
        }
    }

    /// <summary>
    /// Sets this tick's move and action steps and the animator speed. The first matching case wins,
    /// in the order dead, stunned, quicksand, flourish, chill, blaze, plain ground, so overlapping
    /// terrain effects do not stack. Charging animations run at rotationChargeSpeed times the
    /// terrain multiplier, and Defending stays at 1 except for Red in blaze.
    /// </summary>
    private void SpeedBuffs()
    {

        if (thisUnitStats.isDead)
        {
            // A dead unit only has its animator reset to normal speed; the step values keep their
            // last setting.
            anim.speed = 1;
        }
        else if (thisUnitStats.stunned)
        {
            // Stun zeroes both steps, which freezes rotation, radius changes and action timers.
            // chargeTimer and the status timers keep running because they add TIME_STEP directly.
            UNIT_MOVE_SPEED = FInt._0;
            UNIT_ACTION_SPEED = FInt._0;
            anim.speed = 0;
        }
        else if (terrainManager.terrain_Quicksand[unitSecLoc] == true)
        {
            // Quicksand halves movement for every colour but leaves action speed unchanged.
            UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._0p5;
            UNIT_ACTION_SPEED = FInt.TIME_STEP;
            switch (combatState)
            {
                case Enums.CombatState.Attacking:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Charging:
                    anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 0.5f;
                    break;
                case Enums.CombatState.Marching:
                    anim.speed = 0.5f;
                    break;
                case Enums.CombatState.Defending:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Casting:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Supporting:
                    anim.speed = 1f;
                    break;
            }
        }
        else if (terrainManager.terrain_Flourish[unitSecLoc] == true)
        {
            // Flourish makes Green move and act at 1.25 times normal speed, and Blue and Red at
            // 0.75 times.
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._1p25;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP * FInt._1p25;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 1.25f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 1.25f;
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 1.25f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 1.25f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 1.25f;
                            break;
                    }
                    break;
                case Enums.Tag.Blue:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._0p75;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP * FInt._0p75;
                    anim.speed = 0.75f;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 0.75f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 0.75f;
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 0.75f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 0.75f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 0.75f;
                            break;
                    }
                    break;
                case Enums.Tag.Red:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._0p75;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP * FInt._0p75;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 0.75f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 0.75f;
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 0.75f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 0.75f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 0.75f;
                            break;
                    }
                    break;
            }
        }
        else if (terrainManager.terrain_Chill[unitSecLoc] == true)
        {
            // Chill halves Green and Red; Blue keeps normal speed.
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._0p5;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP * FInt._0p5;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 0.5f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 0.5f;
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 0.5f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 0.5f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 0.5f;
                            break;
                    }
                    break;
                case Enums.Tag.Blue:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble();
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 1f;
                            break;
                    }
                    break;
                case Enums.Tag.Red:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._0p5;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP * FInt._0p5;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 0.5f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 0.5f;
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 0.5f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 0.5f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 0.5f;
                            break;
                    }
                    break;
            }
        }
        else if (terrainManager.terrain_Blaze[unitSecLoc] == true)
        {
            // Blaze speeds Red to 1.5 times normal; Green and Blue stay at normal speed.
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble();
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 1f;
                            break;
                    }
                    break;
                case Enums.Tag.Blue:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble();
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 1f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 1f;
                            break;
                    }
                    break;
                case Enums.Tag.Red:
                    UNIT_MOVE_SPEED = FInt.TIME_STEP * FInt._1p5;
                    UNIT_ACTION_SPEED = FInt.TIME_STEP * FInt._1p5;
                    switch (combatState)
                    {
                        case Enums.CombatState.Attacking:
                            anim.speed = 1.5f;
                            break;
                        case Enums.CombatState.Charging:
                            anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble() * 1.5f;
                            break;
                        case Enums.CombatState.Marching:
                            anim.speed = 1.5f;
                            break;
                        case Enums.CombatState.Defending:
                            anim.speed = 1.5f;
                            break;
                        case Enums.CombatState.Casting:
                            anim.speed = 1.5f;
                            break;
                        case Enums.CombatState.Supporting:
                            anim.speed = 1.5f;
                            break;
                    }
                    break;
            }
        }
        else
        {
            // Plain ground restores the normal steps, undoing any terrain change from an earlier
            // tick.
            UNIT_MOVE_SPEED = FInt.TIME_STEP;
            UNIT_ACTION_SPEED = FInt.TIME_STEP;
            switch (combatState)
            {
                case Enums.CombatState.Attacking:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Charging:
                    anim.speed = (float)thisUnitStats.rotationChargeSpeed.ToDouble();
                    break;
                case Enums.CombatState.Marching:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Defending:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Casting:
                    anim.speed = 1f;
                    break;
                case Enums.CombatState.Supporting:
                    anim.speed = 1f;
                    break;
            }
        }

    }

    /// <summary>
    /// Applies every matching heal and damage source in one pass, so several can stack on the same
    /// tick. Bloom heals Green 30. Freezing Rain hurts Green and Red by 15 with the Blue tag and
    /// heals Blue 15. Wildfire hurts Green and Blue by 30 with the Red tag, and Tornado hurts every
    /// colour by 15 with the Yellow tag. A defending sentry heals 5 per sentry upgrade of its
    /// colour, unit 2 heals 5 per upgrade level, and spark and poison deal 3 and 5 per level.
    /// </summary>
    private void HpOverTime()
    {
        if (terrainManager.terrain_Bloom[unitSecLoc] == true)
        {
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    thisUnitStats.Heal(30);
                    break;
            }
        }

        if (terrainManager.terrain_FreezingRain[unitSecLoc] == true)
        {
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    thisUnitStats.TakeDamage(15, Enums.Tag.Blue);
                    break;
                case Enums.Tag.Blue:
                    thisUnitStats.Heal(15);
                    break;
                case Enums.Tag.Red:
                    thisUnitStats.TakeDamage(15, Enums.Tag.Blue);
                    break;
            }
        }

        if (terrainManager.terrain_Wildfire[unitSecLoc] == true)
        {
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    thisUnitStats.TakeDamage(30, Enums.Tag.Red);
                    break;
                case Enums.Tag.Blue:
                    thisUnitStats.TakeDamage(30, Enums.Tag.Red);
                    break;
            }
        }

        if (terrainManager.terrain_Tornado[unitSecLoc] == true)
        {
            thisUnitStats.TakeDamage(15, Enums.Tag.Yellow);
        }

        // Sentry regeneration applies only while defending, so a sentry in the Attacking state
        // does not heal from it.
        if (thisUnitStats.isSentry && combatState.Equals(Enums.CombatState.Defending))
        {
            switch (unitTag)
            {
                case Enums.Tag.Green:
                    thisUnitStats.Heal(upgradeTracker.greenSentryUp * 5);
                    break;
                case Enums.Tag.Blue:
                    thisUnitStats.Heal(upgradeTracker.blueSentryUp * 5);
                    break;
                case Enums.Tag.Red:
                    thisUnitStats.Heal(upgradeTracker.redSentryUp * 5);
                    break;
            }
        }

        if (thisUnitStats.unitId.Equals(2))
        {
            thisUnitStats.Heal(thisUnitStats.customUpgradeLevel * 5);
        }

        if (thisUnitStats.sparkedLevel > 0)
        {
            thisUnitStats.TakeDamage(thisUnitStats.sparkedLevel * 3, Enums.Tag.Red);
        }

        if (thisUnitStats.poisonLevel > 0)
        {
            thisUnitStats.TakeDamage(thisUnitStats.poisonLevel * 5, Enums.Tag.Green);
        }
    }

    /// <summary>
    /// Prepares a unit at a spawn radius and angle. marchingPoint and y both start at the spawn
    /// radius, so the unit marches along the line it appeared on. rotationSpeedMod and the speeds
    /// are read from thisUnitStats, so UnitStats must already hold this unit's values, while radar
    /// range and the rotationChargeSpeed field come from sObj.
    /// </summary>
    public void SetupUnitValues(Unit sObj, int pmSpawnPos, bool pmClockwise, int pmInitialRot)
    {
        //This method needs to reset ALL Values
        clockwise = pmClockwise;
        //Position and movement variables
        marchingPoint = FInt.Create(pmSpawnPos);               //Low = Furthest from Mothership (Check for all enemy type)
        y = FInt.Create(pmSpawnPos);                                 //Current radius
        z = FInt.Create(pmInitialRot);                                 //Current angle
        previousY = FInt.Create(pmSpawnPos);
        previousZ = FInt.Create(pmInitialRot);
        rotationSpeedOriginal = FInt._4;
        rotationSpeed = FInt._4;
        // Charging turns at four times the unit's charge speed multiplier: a multiplier of 1.5
        // gives 6.
        rotationSpeedMod = FInt._4 * thisUnitStats.rotationChargeSpeed;
        target = null;
        targetUnitStats = null;
        radarRange = FInt.Create(sObj.radarRange);
        radarRangeCheck = FInt.Create(sObj.radarRange) * FInt.Create(sObj.radarRange);

        //Combat States
        combatState = Enums.CombatState.Marching;
        attackDamageVs = 0;
        outGoingAttack = false;
        chargeTimer = FInt._0;
        actionTimer = FInt._0;
        stunTimer = FInt._0;
        sparkTimer = FInt._0;
        smolderCheatdeathTimer = FInt._0;
        hotDotTimer = FInt._0;
        terrainBuffCheck = Enums.Tag.Yellow;

        //Stats
        lateralChargeSpeed = thisUnitStats.lateralChargeSpeed;    //How fast a unit will transition to the Y of their target in charging state 
        rotationChargeSpeed = FInt.Create(sObj.rotationChargeSpeed);   //Multiplier of Rotation Speed, how fast a unit will transition to the
        lateralMarchingSpeed = thisUnitStats.lateralMarchingSpeed;
        timeBetweenAttacks = thisUnitStats.timeBetweenAttacks;
        attackRange = thisUnitStats.attackRange;
    }

    /// <summary>
    /// Places a commander at its spawn radius and angle, takes attack timing, reach and radar from
    /// the commander data, and sets Defending directly.
    /// </summary>
    public void SetupCommanderValues(Commander sObj, int pmSpawnPos, int pmInitialRot)
    {
        //Position and movement variables
        marchingPoint = FInt.Create(pmSpawnPos);               //Low = Furthest from Mothership (Check for all enemy type)
        y = FInt.Create(pmSpawnPos);                                 //Current radius
        z = FInt.Create(pmInitialRot);                                 //Current angle
        timeBetweenAttacks = FInt.Create(sObj.timeBetweenAttacks);
        attackRange = FInt.Create(sObj.attackRange);
        radarRange = FInt.Create(sObj.radarRange);
        radarRangeCheck = FInt.Create(sObj.radarRange) * FInt.Create(sObj.radarRange);

        //Combat States
        combatState = Enums.CombatState.Defending;
    }

    /// <summary>
    /// Like the commander setup, but the sentry sits 0.3 inside its spawn radius, so a spawn of 36
    /// puts both its radius and its march line at about 35.7.
    /// </summary>
    public void SetupSentryValues(Unit sObj, int pmSpawnPos, int pmInitialRot)
    {
        //Position and movement variables
        FInt tempPeg = FInt.Create(0.3);
        marchingPoint = (FInt.Create(pmSpawnPos) - tempPeg);               //Low = Furthest from Mothership (Check for all enemy type)
        y = (FInt.Create(pmSpawnPos) - tempPeg);                                 //Current radius
        z = FInt.Create(pmInitialRot);                                 //Current angle
        timeBetweenAttacks = FInt.Create(sObj.timeBetweenAttacks);
        attackRange = FInt.Create(sObj.attackRange);
        radarRange = FInt.Create(sObj.radarRange);
        radarRangeCheck = FInt.Create(sObj.radarRange) * FInt.Create(sObj.radarRange);

        //Combat States
        combatState = Enums.CombatState.Defending;
    }

    /// <summary>
    /// Arms the smolder cheat-death: once cheatDeathTimer runs down in BuffTimers while
    /// UnitStats.smolderCheatdeath is set, the unit dies and tag is passed to Death.
    /// </summary>
    public void SetupSmolder(Enums.Tag tag, FInt cheatDeathTimer)
    {
        smolderKiller = tag;
        smolderCheatdeathTimer = cheatDeathTimer;
    }

}
