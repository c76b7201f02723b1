/*
 * A homing projectile steered in polar form, with z as an angle in degrees and y as a radius, both
 * fixed-point. ProjectileSetup must run first to set the target, the stats and the damage, and to
 * arm the projectile. Each GameUpdate then turns z toward the target's previousZ and moves y
 * toward its previousY. When both are close, or the timer runs out, it applies damage and any
 * thorns return, then deactivates the parent. DisplayUpdate maps z to the parent's rotation and y
 * to this object's local offset, so the parent works as a pivot.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    FInt projectileSpeedZ = FInt.Create(12);

    FInt projectileSpeedYslow = FInt.Create(3);

    FInt projectileSpeedYfast = FInt._10;

    FInt targetAngleZVariance = FInt._0p1;

    FInt targetYVariance = FInt.Create(0.02);

    /// <summary>
    /// Compared with squared distances, so a hit needs each error under about 0.45 (the square root
    /// of 0.2).
    /// </summary>
    FInt collisionCheck = FInt._0p2;

    Transform target;

    UnitManager attackerManager;

    UnitStats attackerStats;

    UnitStats targetStats;

    int attackDamage;

    bool clockwise;

    FInt z;

    FInt y;

    FInt targetAngleZ;

    FInt distanceAngleZ;

    FInt distanceCheckZ;

    FInt distanceRadY;

    FInt distanceCheckY;

    bool ready;

    Enums.Tag projectileTag;

    FInt timer;

    /// <summary>
    /// The timer starts at 2 and drops by TIME_STEP each update; once it is below zero the hit
    /// lands whatever the distance.
    /// </summary>
    FInt maxDuration = FInt._2;

    void Awake()
    { 
        // Any other tag leaves projectileTag at its default value.
        if(tag == "GreenUnit")
        {
            projectileTag = Enums.Tag.Green;
        }
        else if(tag == "BlueUnit")
        {
            projectileTag = Enums.Tag.Blue;
        }
        else if(tag == "RedUnit")
        {
            projectileTag = Enums.Tag.Red;
        }
    }

    

    public void GameUpdate()
    {
        // Stays false until ProjectileSetup runs, so an unarmed projectile does nothing.
        if (!ready)
        {
            return;
        }
        if(target != null)
        {
            timer -= FInt.TIME_STEP;
            // Runs before the distance is taken, so targetAngleZ sits on the same side of the
            // 0/360 seam as z.
            CheckTargetZ();

            // Check to see if Z is close to target's Z

            distanceAngleZ = z - (targetAngleZ);
            distanceCheckZ = distanceAngleZ * distanceAngleZ;

            // Check to see if Y is close to target's Y

            distanceRadY = y - (target.GetComponent<UnitManager>().previousY);
            distanceCheckY = distanceRadY * distanceRadY;

            // Update Z and Y

            if (distanceCheckZ > collisionCheck)
            {
                RotationDirection();
            }
            if (distanceCheckY > collisionCheck)
            {
                // If the squared angle error is more than twice the squared radius error, the
                // radius moves at speed 3 instead of 10, so it does not arrive long before the
                // angle.
                if(distanceCheckZ > distanceCheckY * 2)
                {
                    RadiusChange(projectileSpeedYslow);
                }
            else
                {
                    RadiusChange(projectileSpeedYfast);
                }
            }

            // Check to see if the attack hits and also apply damage

            if ((distanceCheckZ < collisionCheck && distanceCheckY < collisionCheck)||timer < FInt._0)
            {
                targetStats.TakeDamage(attackDamage, projectileTag);
                targetStats.DecreaseIncomingDamage(attackDamage);
                if (targetStats.thornsLevel > 0 && !targetStats.isDead && !attackerStats.isDead)
                {
                    // Thorns damage is thornsLevel times the attacker's attackUpgradeAmount, and
                    // it is only applied while both units are alive.
                    attackerStats.TakeDamage(targetStats.thornsLevel * attackerStats.attackUpgradeAmount, Enums.Tag.Green);
                }
                transform.parent.gameObject.SetActive(false);
            }

        }
        else
        {
            // A destroyed target compares equal to null in Unity, so the projectile just vanishes.
            transform.parent.gameObject.SetActive(false);
        }
        
    }

    public void DisplayUpdate()
    {
        transform.parent.localRotation = Quaternion.Euler(0, 0, (float)z.ToDouble());
        transform.localPosition = new Vector2(0, (float)y.ToDouble());
    }

    // Sets the Y value toward the target

    void RadiusChange(FInt speed)
    {
        // The ±0.02 dead band stops y from jittering around the target radius.
        if (y < target.GetComponent<UnitManager>().previousY - targetYVariance)
        {
            y += (FInt.TIME_STEP * speed);
        }

        else if (y > target.GetComponent<UnitManager>().previousY + targetYVariance)
        {
            y -= (FInt.TIME_STEP * speed);
        }
    }

    void CheckTargetZ()
    {
        targetAngleZ = target.GetComponent<UnitManager>().previousZ;

        // If our Z angle is within 30 degrees of 0/360 and target over 330 and less than 30

        if (z < FInt._30 && (targetAngleZ > FInt._330))
        {
            // For example, z = 10 and a target at 350 gives -10, a gap of 20 rather than 340, so z
            // turns clockwise.
            targetAngleZ -= FInt._360;
        }
        else if(z > FInt._330 && targetAngleZ < FInt._30)
        {
            targetAngleZ += FInt._360;
        }

    }

    void RotationDirection()
    {
        if (z > targetAngleZ + targetAngleZVariance)
        {
            rotateUnitClockwise(projectileSpeedZ, true);
        }
        else if (z < targetAngleZ + targetAngleZVariance && z > targetAngleZ - targetAngleZVariance)
        {
            // Inside the ±0.1 band, speed zero leaves z unchanged and leaves the sprite flip as it
            // is.
            rotateUnitClockwise(FInt._0, false);

        }
        else
        {
            rotateUnitCounterClockwise(projectileSpeedZ, true);
        }
    }

    void rotateUnitClockwise(FInt speed, bool flip)
    {
        if (flip)
        {
            transform.GetComponent<SpriteRenderer>().flipX = false;
        }
        z -= FInt.TIME_STEP * speed;
        if (z < FInt._0)
        {
            // Wraps straight to 360 rather than to 360 plus the negative amount.
            z = FInt._360;
        }
    }

    void rotateUnitCounterClockwise(FInt speed, bool flip)
    {
        if (flip)
        {
            transform.GetComponent<SpriteRenderer>().flipX = true;
        }
        z += FInt.TIME_STEP * speed;
        if (z > FInt._360)
        {
            z = FInt._0;
        }
    }

    void OnDisable()
    {
        CancelInvoke();
    }

    public void ProjectileSetup(UnitStats attackerUnitStats, FInt newY, FInt newZ, Transform newTarget, UnitStats newTargetStats, int newAttackDamage)
    {
        attackerStats = attackerUnitStats;
        y = newY;
        z = newZ;
        target = newTarget;
        targetStats = newTargetStats;
        attackDamage = newAttackDamage;
        transform.localPosition = new Vector2(0, (float)newY.ToDouble());
        transform.parent.localRotation = Quaternion.Euler(0, 0, (float)newZ.ToDouble());
        // Resetting here gives a reused projectile its full lifetime again.
        timer = maxDuration;
        ready = true;
    }
}
