/*
 * Holds the combat state of one unit (base and upgraded stats, status-effect levels, weather
 * flags) and resolves the hits, heals and death that land on it. DamageMods is called on the
 * defending unit with the attacker's UnitManager and UnitStats, and returns the final hit size.
 * TakeDamage and Heal then change currentHealth and drive the health bar. Death clears effects the
 * unit had committed to its current target, notifies GameManager and the terrain section for
 * commanders and sentries, then deactivates the parent object. IncreaseIncomingDamage and
 * DecreaseIncomingDamage track damage already on its way and set goingToDie, which also arms or
 * clears a timer on UnitManager. SetupUnitValues must run before SetUnitUpgrades, because the
 * upgrades are added to the original values that setup writes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitStats : MonoBehaviour
{
    /// <summary>
    /// These four references are filled in Awake. GameObject.Find returns null when a named root
    /// object is absent, so the GetComponent call after it would then throw.
    /// </summary>
    private GameManager gameManager;
    private UnitManager unitManager;
    private AudioManager audioManager;
    private TerrainManager terrainManager;

    [SerializeField] public BuffDisplay buffDisplay = null;

    [SerializeField] private GameObject healthBar = null;
    private HealthBar healthBarScript;
    /// <summary>
    /// Set through SetHeathBarSortOrder and passed to the bar on every refresh in ShowHealthBar.
    /// </summary>
    private int healthBarSortingOrder;

    [SerializeField] private Animator anim = null;
    [SerializeField] private AnimationClip deathClip;
    /// <summary>
    /// Length in seconds of deathClip. DespawnUnit waits this long; it stays 0 when no clip is
    /// assigned.
    /// </summary>
    private float deathTimer;


    /// <summary>
    /// Encodes the team in the id: Green is unitNumber, Blue is unitNumber + 100, Red is unitNumber
    /// + 200, assigned in SetupUnitValues.
    /// </summary>
    public int unitId;
    public int customUpgradeLevel;
    public FInt lateralMarchingSpeed;
    public FInt lateralChargeSpeed;
    public FInt rotationChargeSpeed;
    public int attackDamage;
    public FInt timeBetweenAttacks;
    public FInt artRadius;
    public FInt attackRange;
    public FInt radarRange;
    public int attackUpgradeAmount;
    public int healthUpgradeAmount;

    /// <summary>
    /// originalAttackDamage and originalHealth come from the data asset. startingHealth is the
    /// maximum after upgrades, and currentHealth never exceeds it through Heal.
    /// </summary>
    public int originalAttackDamage;
    public int originalHealth;
    public int startingHealth;
    public int currentHealth;
    private float percentHealth;
    public bool isDead;
    private bool goingToDie;
    /// <summary>
    /// Damage already committed against this unit but not yet applied. It is compared with
    /// currentHealth to decide goingToDie.
    /// </summary>
    public int incomingDmg;

    public GameObject projectile;
    public bool shootsProjectile = false;
    public bool isSentry = false;
    public bool isCommander = false;
    private int commanderNum;

    /// <summary>
    /// These counters live on the target and count pending casts. Death decrements the target's
    /// counter when a caster dies mid-cast.
    /// </summary>
    public int incomingSupportBuff;
    public int incomingPoison;
    public int incomingShatter;
    public int incomingStun;
    /// <summary>
    /// DamageMods reads this flag twice: the attacker's copy raises damage and the defender's own
    /// copy lowers it.
    /// </summary>
    public bool terrainBuffed = false;
    public bool stunned;
    public int leafedLevel;
    public int thornsLevel;
    public int poisonLevel;
    public int shatterLevel;
    public int sparkedLevel;
    public int smolderLevel;
    /// <summary>
    /// Once set, every later TakeDamage call pins currentHealth at 1.
    /// </summary>
    public bool smolderCheatdeath;
    private bool smokeScreen;
    public bool sandstorm;
    private bool blizzardDamageTakenReduced;
    public bool blizzardDmgDealt;


    void Awake()
    {
        gameManager = GameObject.Find("/GameManager").GetComponent<GameManager>();
        unitManager = gameObject.GetComponent<UnitManager>();
        healthBarScript = healthBar.GetComponentInChildren<HealthBar>();
        audioManager = GameObject.Find("/Audio").GetComponent<AudioManager>();
        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();
    }

    void Start()
    {
        // Keeps animator parameters and state when the parent object is deactivated by Death.
        anim.keepAnimatorControllerStateOnDisable = true;
        if (deathClip != null)
        {
            deathTimer = deathClip.length;
        }
        incomingDmg = 0;
    }


    /// <summary>
    /// Stages run in a fixed order: additive bonuses first, then reductions, then the percentage
    /// cut for id 102, then random zeroing, then a clamp at 0, and finally the elite override.
    /// Example: a Green attacker with 10 damage and upgrade 2 hitting Blue gives 10 + 2 = 12. If
    /// that attacker is Red and terrain-buffed instead, the terrain stage adds 2 more.
    /// </summary>
    public int DamageMods(UnitManager attackerUnitManager, UnitStats attackerUnitStats)
    {
        int originalDmgAmount = attackerUnitStats.attackDamage;
        int upgradeAmount = attackerUnitStats.attackUpgradeAmount;
        bool terrainBuff = attackerUnitStats.terrainBuffed;
        bool blizzardDmg = attackerUnitStats.blizzardDmgDealt;
        bool sand = attackerUnitStats.sandstorm;
        int leafed = attackerUnitStats.leafedLevel;
        Enums.Tag aTag = attackerUnitManager.unitTag;
        bool elite = attackerUnitManager.eliteUnit;
        int damage = originalDmgAmount;

        // Green beats Blue, Blue beats Red, Red beats Green. The favoured attacker adds one
        // attackUpgradeAmount.
        if (aTag.Equals(Enums.Tag.Green) && unitManager.unitTag.Equals(Enums.Tag.Blue))
        {
            damage += upgradeAmount;
        }
        else if (aTag.Equals(Enums.Tag.Blue) && unitManager.unitTag.Equals(Enums.Tag.Red))
        {
            damage += upgradeAmount;
        }
        else if (aTag.Equals(Enums.Tag.Red) && unitManager.unitTag.Equals(Enums.Tag.Green))
        {
            damage += upgradeAmount;
        }


        // Uses the attacker's terrain flag. A terrain-buffed Blue attacker gains nothing here.
        if (terrainBuff)
        {
            switch (aTag)
            {
                case Enums.Tag.Green:
                    damage += (FInt.Create(upgradeAmount) * FInt._0p5).ToInt();
                    break;
                case Enums.Tag.Red:
                    damage += upgradeAmount;
                    break;
            }
        }
        // shatterLevel belongs to the defender. Each level adds one of the attacker's upgrade
        // amounts; for example, level 2 with upgrade 3 adds 6.
        if (shatterLevel > 0)
        {
            damage += shatterLevel * upgradeAmount;
        }

        int numberOfUnits;

        // For ids 7, 107 and 207, the bonus counts same-team units in the attacker's terrain
        // section minus one, capped at 2 × customUpgradeLevel + 2. Example: 6 Green units at level
        // 1 gives 5, which the cap of 4 reduces to 4, so the bonus is 4 × upgrade.
        if (attackerUnitStats.unitId.Equals(7))
        {
            numberOfUnits = terrainManager.terrainSections[attackerUnitManager.unitSecLoc].greenUnits.Count;
            numberOfUnits -= 1;
            if (numberOfUnits > (attackerUnitStats.customUpgradeLevel*2) + 2)
            {
                numberOfUnits = (attackerUnitStats.customUpgradeLevel*2) + 2;
            }
            damage += numberOfUnits * upgradeAmount;
        }
        else if (attackerUnitStats.unitId.Equals(107))
        {
            numberOfUnits = terrainManager.terrainSections[attackerUnitManager.unitSecLoc].blueUnits.Count;
            numberOfUnits -= 1;
            if (numberOfUnits > (attackerUnitStats.customUpgradeLevel * 2) + 2)
            {
                numberOfUnits = (attackerUnitStats.customUpgradeLevel * 2) + 2;
            }
            damage += numberOfUnits * upgradeAmount;
        }
        else if (attackerUnitStats.unitId.Equals(207))
        {
            numberOfUnits = terrainManager.terrainSections[attackerUnitManager.unitSecLoc].redUnits.Count;
            numberOfUnits -= 1;
            if (numberOfUnits > (attackerUnitStats.customUpgradeLevel * 2) + 2)
            {
                numberOfUnits = (attackerUnitStats.customUpgradeLevel * 2) + 2;
            }
            damage += numberOfUnits * upgradeAmount;
        }

        // Uses the defender's own terrain flag. A Green defender removes half an upgrade amount
        // and a Blue defender removes a full one; a Red defender removes nothing.
        if (terrainBuffed)
        {
            switch (unitManager.unitTag)
            {
                case Enums.Tag.Green:
                    damage -= (FInt.Create(upgradeAmount) * FInt._0p5).ToInt();
                    break;
                case Enums.Tag.Blue:
                    damage -= upgradeAmount;
                    break;
            }
        }
        // A Blue defender under blizzard takes three upgrade amounts less. The next check
        // separately cuts three from a Red attacker that has blizzardDmgDealt set.
        if (blizzardDamageTakenReduced)
        {
            switch (unitManager.unitTag)
            {
                case Enums.Tag.Blue:
                    damage -= upgradeAmount * 3;
                    break;
            }
        }
        if (blizzardDmg && aTag.Equals(Enums.Tag.Red))
        {
            damage -= upgradeAmount * 3;
        }

        // Unit 102 takes customUpgradeLevel × 10% less, applied to the damage computed so far.
        // Example: 20 damage at level 3 removes 20 × 3 × 0.1 = 6, leaving 14.
        if (unitId.Equals(102) && customUpgradeLevel > 0)
        {
            damage -= (FInt.Create(damage) * FInt.Create(customUpgradeLevel) * FInt._0p1).ToInt();
        }

        // Random.Range(0, 10) with integer arguments yields 0–9, so "< 8" zeroes the hit 80% of
        // the time when the attacker is in a sandstorm.
        if (sand && (UnityEngine.Random.Range(0, 10) < 8))
        {
            damage = 0;
        }

        // Smoke screen only protects a Red defender, again with an 80% chance.
        if (smokeScreen)
        {
            switch (unitManager.unitTag)
            {
                case Enums.Tag.Red:
                    if (UnityEngine.Random.Range(0, 10) < 8)
                    {
                        damage = 0;
                    }
                    break;
            }
        }

        // Unit 202 dodges with chance customUpgradeLevel in 10; for example, level 3 gives 30%.
        if (unitId.Equals(202) && customUpgradeLevel > 0)
        {
            if (UnityEngine.Random.Range(0, 10) < customUpgradeLevel)
            {
                damage = 0;
            }
        }

        // leafed is the attacker's level. Each level adds a 15% chance that its hit does nothing:
        // level 2 gives 30%, and level 7 or higher always zeroes it.
        if (leafed > 0)
        {
            if (UnityEngine.Random.Range(0, 100) < leafed * 15)
            {
                damage = 0;
            }
        }

        // The reductions above can push damage below zero, so the result is clamped before it is
        // returned.
        if (damage < 0)
        {
            damage = 0;
        }

        // An elite attacker gets its raw attackDamage and ignores every stage above. The random
        // draws are still made before this point.
        if (elite)
        {
            return originalDmgAmount;
        }
        else
        {
            return damage;
        }
    }

    /// <summary>
    /// Calls on a dead unit are ignored. With smolder active, a lethal hit turns into cheat-death:
    /// health becomes 1, goingToDie is set, and UnitManager.SetupSmolder receives the killer's tag
    /// and a time of smolderLevel × 0.5 (level 4 gives 2). Once cheat-death is active, every later
    /// hit simply re-pins health at 1.
    /// </summary>
    public void TakeDamage(int amount, Enums.Tag damageTag)
    {
        if (isDead == true) { return; }

        currentHealth -= amount;

        if (smolderCheatdeath.Equals(true))
        {
            currentHealth = 1;
            SetGoingToDie(true);
        }
        else if (smolderLevel > 0 && currentHealth <= 0)
        {
            FInt time = FInt.Create(smolderLevel) * FInt._0p5;
            smolderCheatdeath = true;
            buffDisplay.CheatDeath(true);
            currentHealth = 1;
            SetGoingToDie(true);
            unitManager.SetupSmolder(damageTag, time);
        }

        ShowHealthBar();

        // Only reached with health at or below zero when neither smolder branch ran.
        if (currentHealth <= 0)
        {
            Death(damageTag);
        }
    }

    /// <summary>
    /// Heals up to startingHealth and lowers incomingDmg by the amount actually restored. Example:
    /// 8 of 10 health healed by 5 restores only 2, so incomingDmg drops by 2. A unit already at
    /// full health changes nothing and keeps its bar hidden.
    /// </summary>
    public void Heal(int amount)
    {
        if (isDead == true) { return; }

        if (currentHealth < startingHealth)
        {
            if (currentHealth + amount > startingHealth)
            {
                int healed = startingHealth - currentHealth;

                currentHealth = startingHealth;
                DecreaseIncomingDamage(healed);
            }
            else
            {
                currentHealth += amount;
                ShowHealthBar();
                DecreaseIncomingDamage(amount);
            }
        }

        // Reaching full health hides the bar, which is why the capped branch above does not call
        // ShowHealthBar.
        if (currentHealth.Equals(startingHealth))
        {
            HideHealthBar();
        }

    }

    public void Death(Enums.Tag damageTag)
    {
        // Set first so TakeDamage and Heal ignore the unit from here on.
        isDead = true;

        HideHealthBar();
        buffDisplay.HideBuffs();
        anim.speed = 1;

        // A caster that dies mid-cast withdraws its pending effect from the target's counter: ids
        // 4/104/204 support, 5 poison, 105 shatter, 205 stun.
        if (unitManager.combatState.Equals(Enums.CombatState.Casting))
        {
            switch (unitId)
            {
                case 4:
                case 104:
                case 204:
                    unitManager.targetUnitStats.incomingSupportBuff -= 1;
                    break;
                case 5:
                    unitManager.targetUnitStats.incomingPoison -= 1;
                    break;
                case 105:
                    unitManager.targetUnitStats.incomingShatter -= 1;
                    break;
                case 205:
                    unitManager.targetUnitStats.incomingStun -= 1;
                    break;
            }
        }

        // An attacker that dies mid-attack returns its committed attackDamageVs, so the target's
        // goingToDie is recomputed.
        if (unitManager.combatState.Equals(Enums.CombatState.Attacking))
        {
            unitManager.targetUnitStats.DecreaseIncomingDamage(unitManager.attackDamageVs);
        }

        // The last argument selects the team's sound set: 0 Green, 1 Blue, 2 Red.
        switch (unitManager.unitTag)
        {
            case Enums.Tag.Green:
                audioManager.UnitSound(unitManager.z, "dying", 0);
                break;
            case Enums.Tag.Blue:
                audioManager.UnitSound(unitManager.z, "dying", 1);
                break;
            case Enums.Tag.Red:
                audioManager.UnitSound(unitManager.z, "dying", 2);
                break;
        }

        // Commanders and sentries report an elite death to their terrain section using this
        // object's Unity tag. A sentry also grants a kill reward to the team given by damageTag.
        if (isCommander)
        {
            gameManager.CommanderDeath(commanderNum);
            terrainManager.terrainSections[unitManager.unitSecLoc].eliteDeath(gameObject.tag);
        }

        if (isSentry)
        {
            gameManager.KillReward(damageTag);
            terrainManager.terrainSections[unitManager.unitSecLoc].eliteDeath(gameObject.tag);
        }

        // With an animator, the Dead parameter plays the death animation and the parent is
        // disabled after deathTimer; otherwise the parent is disabled at once.
        if (anim != null)
        {
            anim.SetBool("Dead", true);
            StartCoroutine(DespawnUnit());
        }
        else
        {
            transform.parent.gameObject.SetActive(false);
        }
    }

    IEnumerator DespawnUnit()
    {
        yield return new WaitForSeconds(deathTimer);
        transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// goingToDie becomes true once committed damage reaches current health, or while cheat-death
    /// is active. Example: 10 health with 6 incoming, then 4 more, gives 10 ≥ 10, so it is true.
    /// </summary>
    public void IncreaseIncomingDamage(int incDmg)
    {
        incomingDmg += incDmg;
        if (incomingDmg >= currentHealth || smolderCheatdeath)
        {
            SetGoingToDie(true);
        }
        else
        {
            SetGoingToDie(false);
        }
    }

    /// <summary>
    /// Subtracts with a floor of 0. When nothing was incoming, goingToDie is left unchanged.
    /// </summary>
    public void DecreaseIncomingDamage(int amount)
    {
        if (incomingDmg > 0)
        {
            incomingDmg = Mathf.Max(incomingDmg - amount, 0);
            if (incomingDmg >= currentHealth || smolderCheatdeath)
            {
                SetGoingToDie(true);
            }
            else
            {
                SetGoingToDie(false);
            }
        }
        else
        {
            incomingDmg = 0;
        }
    }

    /// <summary>
    /// Shown only while the setting is on, the unit is damaged and alive, and the object is active.
    /// Example: 30 of 40 health passes 0.75 to the bar.
    /// </summary>
    public void ShowHealthBar()
    {
        if (gameManager.showHealthBars == true && currentHealth < startingHealth
            && isDead != true && gameObject.activeInHierarchy)
        {
            if (!healthBar.activeSelf)
            {
                healthBar.SetActive(true);
            }
            if (healthBar.activeSelf)
            {
                percentHealth = ((float)currentHealth / (float)startingHealth);
                healthBarScript.UpdateHealthBar(percentHealth, healthBarSortingOrder);
            }
        }
    }

    public void HideHealthBar()
    {
        if (healthBar.activeSelf)
        {
            healthBar.SetActive(false);
        }
    }

    public void SetCommanderNum(int value)
    {
        commanderNum = value;
    }

    public void SetTerrainBuffed(bool value)
    {
        terrainBuffed = value;
    }

    /// <summary>
    /// Commanders and sentries are immune. A stun only replaces the current one when it is longer,
    /// so a shorter stun never cuts an existing one short.
    /// </summary>
    public void SetStunned(FInt time)
    {
        if (isSentry || isCommander) { return; }

        if (unitManager.stunTimer < time)
        {
            unitManager.stunTimer = time;
            stunned = true;
            buffDisplay.Stun(true);
        }
    }

    public void RemoveStun()
    {
        unitManager.stunTimer = FInt._0;
        stunned = false;
        buffDisplay.Stun(false);
    }
    
    /// <summary>
    /// Refreshes the timer to 4 only while it is below 4; the level is replaced in that case, not
    /// added to.
    /// </summary>
    public void SetSparked(int level)
    {
        if (isSentry || isCommander) { return; }

        if (unitManager.sparkTimer < FInt._4)
        {
            unitManager.sparkTimer = FInt._4;
            sparkedLevel = level;
            buffDisplay.Sparked(true);
        }
    }
    public void RemoveSparked()
    {
        unitManager.sparkTimer = FInt._0;
        sparkedLevel = 0;
        buffDisplay.Sparked(false);   
    }

    /// <summary>
    /// Same rule as SetSparked, with a duration of 6.
    /// </summary>
    public void SetLeafed(int level)
    {
        if (isSentry || isCommander) { return; }

        if (unitManager.leafTimer < FInt._6)
        {
            unitManager.leafTimer = FInt._6;
            leafedLevel = level;
            buffDisplay.Leafed(true);
        }
    }

    public void RemoveLeafed()
    {
        unitManager.leafTimer = FInt._0;
        leafedLevel = 0;
        buffDisplay.Leafed(false);
    }
    
    /// <summary>
    /// Unlike stun, spark and leaf, this has no immunity check and always resets the timer to 10.
    /// </summary>
    public void SetThorns(int level)
    {
        //NOTE: thorns gives time always
        unitManager.thornsTimer = FInt._10;
            thornsLevel = level;
            buffDisplay.Thorns(true);
    }
    public void RemoveThorns()
    {
        unitManager.thornsTimer = FInt._0;
        thornsLevel = 0;
        buffDisplay.Thorns(false);
    }

    /// <summary>
    /// Smolder, poison and shatter follow the same pattern: the timer is set to 10 unconditionally
    /// and the level is overwritten.
    /// </summary>
    public void SetSmolder(int level)
    {
        unitManager.smolderBuffTimer = FInt._10;
        smolderLevel = level;
        buffDisplay.Smolder(true);
    }

    public void RemoveSmolder()
    {
        unitManager.smolderBuffTimer = FInt._0;
        smolderLevel = 0;
        buffDisplay.Smolder(false);
    }

    public void SetPoison(int level)
    {
        unitManager.poisonTimer = FInt._10;
        poisonLevel = level;
        buffDisplay.Poison(true);
    }
    public void RemovePoison()
    {
        unitManager.poisonTimer = FInt._0;
        poisonLevel = 0;
        buffDisplay.Poison(false);
    }

    public void SetShatter(int level)
    {
        unitManager.shatterTimer = FInt._10;
        shatterLevel = level;
        buffDisplay.Shatter(true);
    }

    public void RemoveShatter()
    {
        unitManager.shatterTimer = FInt._0;
        shatterLevel = 0;
        buffDisplay.Shatter(false);
    }

    public void SetSmokeScreen(bool value)
    {
        smokeScreen = value;
    }

    public void SetSandStorm(bool value)
    {
        sandstorm = value;
    }

    /// <summary>
    /// taken protects a Blue defender; dealt weakens a Red attacker, as DamageMods reads them.
    /// </summary>
    public void SetBlizzard(bool taken, bool dealt)
    {
        blizzardDamageTakenReduced = taken;
        blizzardDmgDealt = dealt;
    }


    /// <summary>
    /// Clears the animator parameters that match the unit's role flags on UnitManager.
    /// </summary>
    public void SetAnimationDefaults()
    {
        anim.SetBool("Dead", false);
        if (unitManager.supportUnit == true)
        {
            anim.SetBool("Supporting", false);
            anim.SetBool("Casting", false);
        }
        else if (unitManager.spellCasterUnit == true)
        {
            anim.SetBool("Casting", false);
        }
        else
        {
            anim.SetBool("Attacking", false);
        }
    }

    public void SetHeathBarSortOrder(int value) {
        healthBarSortingOrder = value;
    }

    /// <summary>
    /// Example: unitNumber 3 on Blue gives unitId 103. The method then copies asset stats, resets
    /// every effect, and applies the per-unit custom upgrade.
    /// </summary>
    public void SetupUnitValues(Unit sObj, UpgradeTracker upgradeTracker)
    {
        //NOTE: UnitId is so we have 300 unique units
        //  0   15    30    45    60    75
        //  |---|-----|-----|-----|-----| GREEN
        //  100       115   130   145   160
        //  |---------|-----|-----|-----| BLUE
        //  200       215   230   245   260
        //  |---------|-----|-----|-----| RED

        switch (unitManager.unitTag)
        {
            case Enums.Tag.Green:
                unitId = sObj.unitNumber;
                break;
            case Enums.Tag.Blue:
                unitId = sObj.unitNumber + 100;
                break;
            case Enums.Tag.Red:
                unitId = sObj.unitNumber + 200;
                break;
        }

        originalAttackDamage = sObj.attackDamage;
        originalHealth = sObj.startingHealth;

        artRadius = FInt.Create(sObj.artRadius);
        radarRange = FInt.Create(sObj.radarRange);
        timeBetweenAttacks = FInt.Create(sObj.timeBetweenAttacks);
        attackRange = FInt.Create(sObj.attackRange);
        lateralChargeSpeed = FInt.Create(sObj.lateralChargeSpeed);
        rotationChargeSpeed = FInt.Create(sObj.rotationChargeSpeed);

        attackUpgradeAmount = sObj.attackUpgradeAmount;
        healthUpgradeAmount = sObj.healthUpgradeAmount;

        // Marching speed is fixed at 2 rather than taken from the asset.
        lateralMarchingSpeed = FInt._2;

        //NOTE: reset anims
        SetAnimationDefaults();

        //NOTE: reset stats
        isDead = false;
        incomingDmg = 0;
        SetGoingToDie(false);
        terrainBuffed = false;
        SetSmokeScreen(false);
        SetSandStorm(false);
        SetBlizzard(false, false);
        incomingStun = 0;
        incomingSupportBuff = 0;
        incomingPoison = 0;
        incomingShatter = 0;

        // Each Remove call also zeroes the matching UnitManager timer and clears the buff icon.
        RemoveStun();
        RemoveSparked();
        RemoveLeafed();
        RemoveThorns();
        RemoveSmolder();
        // RemoveSmolder does not clear cheat-death, so it is reset here.
        smolderCheatdeath = false;
        RemovePoison();
        RemoveShatter();

        buffDisplay.ResetBuffs();
        // Cleared before the switch so that only ids 1, 101 and 201 end up with a special attack.
        unitManager.specialAttack = false;

        switch (unitId)
        {
            //NOTE: Green Array
            case 1:
                customUpgradeLevel = upgradeTracker.greenUnit1Up;
                unitManager.specialAttack = true;
                break;
            case 2:
                customUpgradeLevel = upgradeTracker.greenUnit2Up;
                break;
            case 3:
                customUpgradeLevel = upgradeTracker.greenUnit3Up;
                // For ids 3, 103 and 203, each custom level adds 1 to attackRange.
                attackRange = attackRange + FInt.Create(customUpgradeLevel);
                break;
            case 4:
                customUpgradeLevel = upgradeTracker.greenUnit4Up;
                unitManager.supportUnit = true;
                break;
            case 5:
                customUpgradeLevel = upgradeTracker.greenUnit5Up;
                unitManager.spellCasterUnit = true;
                break;
            case 6:
                customUpgradeLevel = upgradeTracker.greenUnit6Up;
                unitManager.assassinUnit = true;
                break;
            case 7:
                customUpgradeLevel = upgradeTracker.greenUnit7Up;
                break;

            //NOTE: Blue Array
            case 101:
                customUpgradeLevel = upgradeTracker.blueUnit1Up;
                // Example: level 2 adds 0.4 to rotation speed and 0.1 to lateral charge speed.
                rotationChargeSpeed = rotationChargeSpeed + (FInt.Create(customUpgradeLevel) * FInt._0p2);
                lateralChargeSpeed = lateralChargeSpeed + (FInt.Create(customUpgradeLevel) * FInt._0p05);
                unitManager.specialAttack = true;
                break;
            case 102:
                customUpgradeLevel = upgradeTracker.blueUnit2Up;
                break;
            case 103:
                customUpgradeLevel = upgradeTracker.blueUnit3Up;
                attackRange = attackRange + FInt.Create(customUpgradeLevel);
                break;
            case 104:
                customUpgradeLevel = upgradeTracker.blueUnit4Up;
                unitManager.supportUnit = true;
                break;
            case 105:
                customUpgradeLevel = upgradeTracker.blueUnit5Up;
                unitManager.spellCasterUnit = true;
                break;
            case 106:
                customUpgradeLevel = upgradeTracker.blueUnit6Up;
                unitManager.assassinUnit = true;
                break;
            case 107:
                customUpgradeLevel = upgradeTracker.blueUnit7Up;
                break;

            //NOTE: Red Array
            case 201:
                customUpgradeLevel = upgradeTracker.redUnit1Up;
                unitManager.specialAttack = true;
                break;
            case 202:
                customUpgradeLevel = upgradeTracker.redUnit2Up;
                break;
            case 203:
                customUpgradeLevel = upgradeTracker.redUnit3Up;
                attackRange = attackRange + FInt.Create(customUpgradeLevel);
                break;
            case 204:
                customUpgradeLevel = upgradeTracker.redUnit4Up;
                unitManager.supportUnit = true;
                break;
            case 205:
                customUpgradeLevel = upgradeTracker.redUnit5Up;
                unitManager.spellCasterUnit = true;
                break;
            case 206:
                customUpgradeLevel = upgradeTracker.redUnit6Up;
                unitManager.assassinUnit = true;
                break;
            case 207:
                customUpgradeLevel = upgradeTracker.redUnit7Up;
                break;
        }
    }

    /// <summary>
    /// Example: attackUp 2 with an upgrade amount of 3 on an original 10 gives 16. Health is
    /// refilled to the new maximum.
    /// </summary>
    public void SetUnitUpgrades(int attackUp, int healthUp)
    {
        attackDamage = (attackUp * attackUpgradeAmount) + originalAttackDamage;
        startingHealth = (healthUp * healthUpgradeAmount) + originalHealth;
        currentHealth = startingHealth;
    }

    /// <summary>
    /// Commander stats come straight from the asset, with no upgrades. isCommander makes stun,
    /// spark and leaf no-ops and routes Death to CommanderDeath.
    /// </summary>
    public void SetupCommanderValues(Commander sObj, int commanderSelection)
    {
        originalAttackDamage = sObj.attackDamage;
        originalHealth = sObj.startingHealth;

        artRadius = FInt.Create(sObj.artRadius);
        radarRange = FInt.Create(sObj.radarRange);
        timeBetweenAttacks = FInt.Create(sObj.timeBetweenAttacks);
        attackRange = FInt.Create(sObj.attackRange);

        attackDamage = sObj.attackDamage;
        startingHealth = sObj.startingHealth;
        currentHealth = sObj.startingHealth;

        isCommander = true;

        SetCommanderNum(commanderSelection);
    }

    /// <summary>
    /// Sentry stats are copied directly as well. isSentry is not set by this method.
    /// </summary>
    public void SetupSentryValues(Unit sObj)
    {
        originalAttackDamage = sObj.attackDamage;
        originalHealth = sObj.startingHealth;

        artRadius = FInt.Create(sObj.artRadius);
        radarRange = FInt.Create(sObj.radarRange);
        timeBetweenAttacks = FInt.Create(sObj.timeBetweenAttacks);
        attackRange = FInt.Create(sObj.attackRange);

        attackDamage = sObj.attackDamage;
        startingHealth = sObj.startingHealth;
        currentHealth = sObj.startingHealth;
    }


    /// <summary>
    /// True arms UnitManager.goingToDieTimer at 7; false zeroes it.
    /// </summary>
    public void SetGoingToDie(bool value)
    {
        goingToDie = value;
        if (value == true)
        {
            unitManager.goingToDieTimer = FInt._7;
        }
        else
        {
            unitManager.goingToDieTimer = FInt._0;
        }
    }

    public bool GetGoingToDie()
    {
        return goingToDie;
    }
}
