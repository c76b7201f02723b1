/*
 * Adds unlock and cooldown state to a skill slot. The timer drops by one game step per game
 * update, and the display pass shows the overlay as full while locked, scaled to the time left
 * while cooling, and hidden when ready.
 */
using UnityEngine;

public class SpellSlot : SkillSlot
{
    [SerializeField] private GameObject cooldown;

    public bool unlocked;

    private FInt cooldownTime = FInt._0;
    private FInt cooldownTimer = FInt._0;

    public bool IsReady()
    {
        return spell != null && unlocked && cooldownTimer <= FInt._0;
    }

    public void SetCooldown(FInt time)
    {
        cooldownTime = time;
        cooldownTimer = time;
    }

    public void CooldownGameUpdate()
    {
        if (cooldownTimer > FInt._0)
        {
            cooldownTimer -= FInt.TIME_STEP;
        }
    }

    public void CooldownDisplayUpdate()
    {
        if (spell == null || IsReady())
        {
            cooldown.SetActive(false);
        }
        else if (!unlocked)
        {
            cooldown.SetActive(true);
            cooldown.transform.localScale = Vector3.one;
        }
        else
        {
            cooldown.SetActive(true);
            // The overlay height is the remaining fraction, so 2 s left of a 4 s cooldown gives
            // 0.5.
            cooldown.transform.localScale = new Vector3(1f, (float)(cooldownTimer / cooldownTime).ToDouble(), 1f);
        }
    }
}
