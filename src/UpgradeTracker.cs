/*
 * Tracks upgrade levels and passive flags for three teams, where the leading digit of every code
 * string means 0 green, 1 blue and 2 red. An upgrade code is applied either at once through
 * SetUpgrade or queued in pendingUpgrades, which GameUpdate applies when the turn matches. Each
 * applied upgrade raises one counter, copies income levels into ResourceTracker, and then redraws
 * the base and upgrade sprites by using those counters as array indices. Passives set boolean
 * flags that the per-commander getters read back.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeTracker : MonoBehaviour
{
    /// <summary>
    /// Receives copies of the income levels and capture-point boost flags; only those two kinds of
    /// state are pushed to it from here.
    /// </summary>
    [SerializeField] private ResourceTracker resourceTracker;
	[SerializeField] private AudioManager audioManager;
	/// <summary>
	/// These arrays are shared by all three teams, and each must hold one more sprite than the
	/// highest level its counter can reach, because level 0 uses index 0.
	/// </summary>
	[SerializeField] private Sprite[] incomeImages;
	[SerializeField] private Sprite[] attackImages;
	[SerializeField] private Sprite[] healthImages;

	/// <summary>
	/// Each era counter indexes the matching base image array, so greenEra = 2 shows
	/// greenBaseImages[2].
	/// </summary>
	public int greenEra = 0;
	public int blueEra = 0;
	public int redEra = 0;
	[SerializeField] private Sprite[] greenBaseImages;
	[SerializeField] private Sprite[] blueBaseImages;
	[SerializeField] private Sprite[] redBaseImages;
	[SerializeField] private SpriteRenderer greenBase;
	[SerializeField] private SpriteRenderer blueBase;
	[SerializeField] private SpriteRenderer redBase;
	[SerializeField] private SpriteRenderer greenIncomeImage;
	[SerializeField] private SpriteRenderer greenAttackImage;
	[SerializeField] private SpriteRenderer greenHealthImage;
	public int greenIncomeUp = 0;
	public int greenAttackUp = 0;
	public int greenHealthUp = 0;
	/// <summary>
	/// Unlike income, attack and health, the defense, sentry and unit counters have no sprite in
	/// UpdateUpgradeImage, so raising them changes no image.
	/// </summary>
	public int greenDefenseUp = 0;
	public int greenSentryUp = 0;
	public int greenUnit1Up = 0;
	public int greenUnit2Up = 0;
	public int greenUnit3Up = 0;
	public int greenUnit4Up = 0;
	public int greenUnit5Up = 0;
	public int greenUnit6Up = 0;
	public int greenUnit7Up = 0;
	[SerializeField] private SpriteRenderer blueIncomeImage;
	[SerializeField] private SpriteRenderer blueAttackImage;
	[SerializeField] private SpriteRenderer blueHealthImage;
	public int blueIncomeUp = 0;
	public int blueAttackUp = 0;
	public int blueHealthUp = 0;
	public int blueDefenseUp = 0;
	public int blueSentryUp = 0;
	public int blueUnit1Up = 0;
	public int blueUnit2Up = 0;
	public int blueUnit3Up = 0;
	public int blueUnit4Up = 0;
	public int blueUnit5Up = 0;
	public int blueUnit6Up = 0;
	public int blueUnit7Up = 0;
	[SerializeField] private SpriteRenderer redIncomeImage;
	[SerializeField] private SpriteRenderer redAttackImage;
	[SerializeField] private SpriteRenderer redHealthImage;
	public int redIncomeUp = 0;
	public int redAttackUp = 0;
	public int redHealthUp = 0;
	public int redDefenseUp = 0;
	public int redSentryUp = 0;
	public int redUnit1Up = 0;
	public int redUnit2Up = 0;
	public int redUnit3Up = 0;
	public int redUnit4Up = 0;
	public int redUnit5Up = 0;
	public int redUnit6Up = 0;
	public int redUnit7Up = 0;
	/// <summary>
	/// Passive flags start false and SetPassive only ever sets them to true, so a granted passive
	/// stays for the life of this object.
	/// </summary>
	public bool greenSpellCooldown = false;
	public bool greenCapturePointBoost = false;
	public bool greenUpgradeCost = false;
	public bool greenUnitCost = false;
	public bool greenUpgradeSpeed = false;
	public bool greenUnitRefund = false;
	public bool blueSpellCooldown = false;
	public bool blueCapturePointBoost = false;
	public bool blueUpgradeCost = false;
	public bool blueUnitCost = false;
	public bool blueUpgradeSpeed = false;
	public bool blueUnitRefund = false;
	public bool redSpellCooldown = false;
	public bool redCapturePointBoost = false;
	public bool redUpgradeCost = false;
	public bool redUnitCost = false;
	public bool redUpgradeSpeed = false;
	public bool redUnitRefund = false;
	void Start()
    {
		// The counters are all zero here, so this shows index 0 of every sprite array.
		UpdateUpgradeImage();
    }
	/// <summary>
	/// Each entry pairs the game turn on which it applies with an upgrade code for SetUpgrade.
	/// </summary>
	public List<System.Tuple<long, string>> pendingUpgrades = new List<System.Tuple<long, string>>();
	public void GameUpdate(long gameTurn)
	{
		// Only entries whose turn equals gameTurn exactly are applied here; entries for any other
		// turn stay in the list.
		for (int i = 0; i < pendingUpgrades.Count; i++)
		{
			if (pendingUpgrades[i].Item1 == gameTurn)
			{
				SetUpgrade(pendingUpgrades[i].Item2);
				// Removing an entry shifts the later ones left by one, so i steps back to recheck
				// the same index; for example, two entries due on turn 5 at indices 0 and 1 are
				// both applied in one call.
				pendingUpgrades.Remove(pendingUpgrades[i]);
				i--;
			}
		}
	}
    /// <summary>
    /// The first digit picks the team, and the rest picks the upgrade: 0 era, 100 attack, 200
    /// defense, 300 health, 400 income, 500 sentry, and 1 to 7 a unit. Each call adds exactly one
    /// level, and an unknown code changes no counter but still redraws the sprites.
    /// </summary>
    public void SetUpgrade(string upgradeCode)
    {
        switch (upgradeCode)
        {
			case "0_0":
				greenEra = greenEra + 1;
				// An era advance also plays an era sound, with the team index passed as its
				// argument.
				audioManager.EraSound(0);
				break;
			case "1_0":
				blueEra = blueEra + 1;
				audioManager.EraSound(1);
				break;
			case "2_0":
				redEra = redEra + 1;
				audioManager.EraSound(2);
				break;
			case "0_100":
				greenAttackUp = greenAttackUp + 1;
				break;
			case "1_100":
				blueAttackUp = blueAttackUp + 1;
				break;
			case "2_100":
				redAttackUp = redAttackUp + 1;
				break;
			case "0_200":
				greenDefenseUp = greenDefenseUp + 1;
				break;
			case "1_200":
				blueDefenseUp = blueDefenseUp + 1;
				break;
			case "2_200":
				redDefenseUp = redDefenseUp + 1;
				break;
			case "0_300":
				greenHealthUp = greenHealthUp + 1;
				break;
			case "1_300":
				blueHealthUp = blueHealthUp + 1;
				break;
			case "2_300":
				redHealthUp = redHealthUp + 1;
				break;
			case "0_400":
				greenIncomeUp = greenIncomeUp + 1;
				// ResourceTracker is given the new level rather than an increment, so after this
				// assignment its copy equals this counter.
				resourceTracker.greenIncomeUp = greenIncomeUp;
				break;
			case "1_400":
				blueIncomeUp = blueIncomeUp + 1;
				resourceTracker.blueIncomeUp = blueIncomeUp;
				break;
			case "2_400":
				redIncomeUp = redIncomeUp + 1;
				resourceTracker.redIncomeUp = redIncomeUp;
				break;
			case "0_500":
				greenSentryUp = greenSentryUp + 1;
				break;
			case "1_500":
				blueSentryUp = blueSentryUp + 1;
				break;
			case "2_500":
				redSentryUp = redSentryUp + 1;
				break;
			case "0_1":
				greenUnit1Up = greenUnit1Up + 1;
				break;
			case "0_2":
				greenUnit2Up = greenUnit2Up + 1;
				break;
			case "0_3":
				greenUnit3Up = greenUnit3Up + 1;
				break;
			case "0_4":
				greenUnit4Up = greenUnit4Up + 1;
				break;
			case "0_5":
				greenUnit5Up = greenUnit5Up + 1;
				break;
			case "0_6":
				greenUnit6Up = greenUnit6Up + 1;
				break;
			case "0_7":
				greenUnit7Up = greenUnit7Up + 1;
				break;
			case "1_1":
				blueUnit1Up = blueUnit1Up + 1;
				break;
			case "1_2":
				blueUnit2Up = blueUnit2Up + 1;
				break;
			case "1_3":
				blueUnit3Up = blueUnit3Up + 1;
				break;
			case "1_4":
				blueUnit4Up = blueUnit4Up + 1;
				break;
			case "1_5":
				blueUnit5Up = blueUnit5Up + 1;
				break;
			case "1_6":
				blueUnit6Up = blueUnit6Up + 1;
				break;
			case "1_7":
				blueUnit7Up = blueUnit7Up + 1;
				break;
			case "2_1":
				redUnit1Up = redUnit1Up + 1;
				break;
			case "2_2":
				redUnit2Up = redUnit2Up + 1;
				break;
			case "2_3":
				redUnit3Up = redUnit3Up + 1;
				break;
			case "2_4":
				redUnit4Up = redUnit4Up + 1;
				break;
			case "2_5":
				redUnit5Up = redUnit5Up + 1;
				break;
			case "2_6":
				redUnit6Up = redUnit6Up + 1;
				break;
			case "2_7":
				redUnit7Up = redUnit7Up + 1;
				break;
		}
		// This runs for every code, so a counter pushed past the length of its sprite array throws
		// here, after it has already been incremented.
		UpdateUpgradeImage();
	}

	/// <summary>
	/// All twelve renderers are reassigned on each call, not just the one that changed, so the
	/// result does not depend on which upgrade came before.
	/// </summary>
	void UpdateUpgradeImage()
    {
		greenBase.sprite = greenBaseImages[greenEra];
		blueBase.sprite = blueBaseImages[blueEra];
		redBase.sprite = redBaseImages[redEra];

		greenIncomeImage.sprite = incomeImages[greenIncomeUp];
		greenAttackImage.sprite = attackImages[greenAttackUp];
		greenHealthImage.sprite = healthImages[greenHealthUp];

		blueIncomeImage.sprite = incomeImages[blueIncomeUp];
		blueAttackImage.sprite = attackImages[blueAttackUp];
		blueHealthImage.sprite = healthImages[blueHealthUp];

		redIncomeImage.sprite = incomeImages[redIncomeUp];
		redAttackImage.sprite = attackImages[redAttackUp];
		redHealthImage.sprite = healthImages[redHealthUp];
	}

	/// <summary>
	/// A code is a team digit, an underscore and a passive name; unknown codes are ignored, and no
	/// sprites are redrawn because passives have no image.
	/// </summary>
	public void SetPassive(string passiveCode)
    {
		switch (passiveCode)
        {
			case "0_spellCooldown":
				greenSpellCooldown = true;
				break;
			case "1_spellCooldown":
				blueSpellCooldown = true;
				break;
			case "2_spellCooldown":
				redSpellCooldown = true;
				break;
			case "0_capturePointBoost":
				greenCapturePointBoost = true;
				// Only the capture-point boost is copied into ResourceTracker; the other passives
				// exist only as this class's flags.
				resourceTracker.greenCapturePointBoost = true;
				break;
			case "1_capturePointBoost":
				blueCapturePointBoost = true;
				resourceTracker.blueCapturePointBoost = true;
				break;
			case "2_capturePointBoost":
				redCapturePointBoost = true;
				resourceTracker.redCapturePointBoost = true;
				break;
			case "0_upgradeCost":
				greenUpgradeCost = true;
				break;
			case "1_upgradeCost":
				blueUpgradeCost = true;
				break;
			case "2_upgradeCost":
				redUpgradeCost = true;
				break;
			case "0_unitCost":
				greenUnitCost = true;
				break;
			case "1_unitCost":
				blueUnitCost = true;
				break;
			case "2_unitCost":
				redUnitCost = true;
				break;
			case "0_upgradeSpeed":
				greenUpgradeSpeed = true;
				break;
			case "1_upgradeSpeed":
				blueUpgradeSpeed = true;
				break;
			case "2_upgradeSpeed":
				redUpgradeSpeed = true;
				break;
			case "0_unitRefund":
				greenUnitRefund = true;
				break;
			case "1_unitRefund":
				blueUnitRefund = true;
				break;
			case "2_unitRefund":
				redUnitRefund = true;
				break;
		}
	}
	/// <summary>
	/// Maps commander 0, 1 and 2 to green, blue and red and returns that team's flag; any other
	/// index, including negatives, returns false.
	/// </summary>
	public bool GetSpellCooldownPassive(int commander)
	{
		switch (commander)
        {
			case 0:
				if (greenSpellCooldown)
					return true;
				return false;
			case 1:
				if (blueSpellCooldown)
					return true;
				return false;
			case 2:
				if (redSpellCooldown)
					return true;
				return false;
			default:
				return false;
        }
	}
	/// <summary>
	/// This uses the same commander mapping as GetSpellCooldownPassive, and out-of-range indices
	/// return false.
	/// </summary>
	public bool GetUpgradeCostPassive(int commander)
	{
		switch (commander)
		{
			case 0:
				if (greenUpgradeCost)
					return true;
				return false;
			case 1:
				if (blueUpgradeCost)
					return true;
				return false;
			case 2:
				if (redUpgradeCost)
					return true;
				return false;
			default:
				return false;
		}
	}
	/// <summary>
	/// This uses the same commander mapping, returning the unit-cost flag, with false for any index
	/// other than 0, 1 or 2.
	/// </summary>
	public bool GetUnitCostPassive(int commander)
	{
		switch (commander)
		{
			case 0:
				if (greenUnitCost)
					return true;
				return false;
			case 1:
				if (blueUnitCost)
					return true;
				return false;
			case 2:
				if (redUnitCost)
					return true;
				return false;
			default:
				return false;
		}
	}
	/// <summary>
	/// This uses the same commander mapping, returning the upgrade-speed flag, with false for any
	/// index other than 0, 1 or 2.
	/// </summary>
	public bool GetUpgradeSpeedPassive(int commander)
	{
		switch (commander)
		{
			case 0:
				if (greenUpgradeSpeed)
					return true;
				return false;
			case 1:
				if (blueUpgradeSpeed)
					return true;
				return false;
			case 2:
				if (redUpgradeSpeed)
					return true;
				return false;
			default:
				return false;
		}
	}
}
