/*
 * Keeps each of the three commanders' resources as FInt values, pays income once per
 * resourceTimerTick of simulated time, and shows the local commander's figures and capture-point
 * ownership in the UI. GameUpdate advances the simulation and DisplayUpdate only writes text, so
 * amounts change only through GameUpdate, AddResources and RemoveResourceAmount. Commanders are
 * indexed 0, 1 and 2 for green, blue and red, matching CrossSceneStaticInfo.CommanderSelection;
 * any other index is ignored or yields FInt._0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceTracker : MonoBehaviour
{
    [SerializeField]
    private Text resourceText;
    [SerializeField]
    private Text incomeText;
    public Text spawnTimerText;
    public Text roundCountText;

    [SerializeField]
    private Image cap4Image;
    [SerializeField]
    private Image cap12Image;
    [SerializeField]
    private Image cap20Image;

    public FInt greenResourceAmount;
    public FInt blueResourceAmount;
    public FInt redResourceAmount;

    private FInt resourceTimer = FInt._0;
    private FInt resourceTimerTick = FInt._1;

    public int greenIncomeUp;
    public int blueIncomeUp;
    public int redIncomeUp;

    /// <summary>
    /// Owners of the capture points numbered 4, 12 and 20 as used by SetCapturePointOwner; all
    /// start unowned.
    /// </summary>
    private CapturePointOwner capPoint4 = CapturePointOwner.Noone;
    private CapturePointOwner capPoint12 = CapturePointOwner.Noone;
    private CapturePointOwner capPoint20 = CapturePointOwner.Noone;

    private FInt capturePointValue = FInt._1;

    /// <summary>
    /// When set, each capture point that commander holds pays capturePointValue times FInt._1p5
    /// instead of times FInt._1.
    /// </summary>
    public bool greenCapturePointBoost;
    public bool blueCapturePointBoost;
    public bool redCapturePointBoost;

    private FInt baseIncome;

    /// <summary>
    /// Income paid at the last tick, kept for display and for GetIncomeAmount; it is not assigned
    /// until the first tick.
    /// </summary>
    private FInt greenIncome;
    private FInt blueIncome;
    private FInt redIncome;

    private Color faded = new Color(1, 1, 1, 0.2f);
    private Color normal = new Color(1, 1, 1, 1f);

    void Start()
    {
        resourceText.text = "ResourceText";
        spawnTimerText.text = "SpawnTimeText";
        greenResourceAmount = FInt.Create(400);
        blueResourceAmount = FInt.Create(400);
        redResourceAmount = FInt.Create(400);
        baseIncome = FInt.Create(7);
    }

    public void GameUpdate()
    {
        CapturePointUI();
        // The timer gains FInt.TIME_STEP per call, and income pays only once the timer strictly
        // exceeds the tick. Resetting to zero discards any overshoot rather than carrying it over.
        resourceTimer += FInt.TIME_STEP;

        if (resourceTimer > resourceTimerTick)
        {
            Income();
            resourceTimer = FInt._0;
        }
    }

    private void Income()
    {
        greenIncome = GetIncome(FInt.Create(greenIncomeUp), CapturePointOwner.Green, greenCapturePointBoost);
        greenResourceAmount += greenIncome;
        blueIncome = GetIncome(FInt.Create(blueIncomeUp), CapturePointOwner.Blue, blueCapturePointBoost);
        blueResourceAmount += blueIncome;
        redIncome = GetIncome(FInt.Create(redIncomeUp), CapturePointOwner.Red, redCapturePointBoost);
        redResourceAmount += redIncome;
    }

    private FInt GetIncome(FInt upgradeIncome, CapturePointOwner owner, bool boost)
    {
        // Income is baseIncome plus upgradeIncome times FInt._0p5, plus capturePointValue times
        // the modifier for each of the three points the owner holds. For example, a commander
        // holding two points with the boost gains 2 × capturePointValue × FInt._1p5 on top of the
        // base part.
        FInt temp_resourcePool = FInt._0;

        temp_resourcePool += baseIncome;
        temp_resourcePool += upgradeIncome * FInt._0p5;

        FInt modifier = FInt._1;
        if (boost)
            modifier = FInt._1p5;

        if (capPoint4.Equals(owner))
            temp_resourcePool += capturePointValue * modifier;
        if (capPoint12.Equals(owner))
            temp_resourcePool += capturePointValue * modifier;
        if (capPoint20.Equals(owner))
            temp_resourcePool += capturePointValue * modifier;
        return temp_resourcePool;
    }

    private void CapturePointUI()
    {
        // Only the local commander's view is drawn; a selection outside 0 to 2 leaves the images
        // unchanged.
        switch (CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                ChangeCapImages(CapturePointOwner.Green);
                break;
            case 1:
                ChangeCapImages(CapturePointOwner.Blue);
                break;
            case 2:
                ChangeCapImages(CapturePointOwner.Red);
                break;
        }
    }

    /// <summary>
    /// Points held by the given owner show at full opacity; all others are faded to 0.2 alpha.
    /// </summary>
    private void ChangeCapImages(CapturePointOwner owner)
    {
        if (capPoint4.Equals(owner))
            cap4Image.color = normal;
        else
            cap4Image.color = faded;

        if (capPoint12.Equals(owner))
            cap12Image.color = normal;
        else
            cap12Image.color = faded;

        if (capPoint20.Equals(owner))
            cap20Image.color = normal;
        else
            cap20Image.color = faded;
    }

    public void DisplayUpdate(long spawnTimer, long spawnRound)
    {
        switch (CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                // Resources show as an integer through ToInt, while income shows its double value.
                resourceText.text = greenResourceAmount.ToInt().ToString();
                incomeText.text = greenIncome.ToDouble().ToString();
                break;
            case 1:
                resourceText.text = blueResourceAmount.ToInt().ToString();
                incomeText.text = blueIncome.ToDouble().ToString();
                break;
            case 2:
                resourceText.text = redResourceAmount.ToInt().ToString();
                incomeText.text = redIncome.ToDouble().ToString();
                break;
        }
        // Integer arithmetic: a spawnTimer of 250 shows as 500 / 100 = 5, dropping the remainder.
        spawnTimerText.text = (((spawnTimer * 2) / 100)).ToString();
        roundCountText.text = (spawnRound).ToString();
    }

    public FInt GetResourceAmount(int commander)
    {
        switch (commander)
        {
            case 0:
                return greenResourceAmount;
            case 1:
                return blueResourceAmount;
            case 2:
                return redResourceAmount;
        }
        return FInt._0;
    }

    public FInt GetIncomeAmount(int commander)
    {
        switch (commander)
        {
            case 0:
                return greenIncome;
            case 1:
                return blueIncome;
            case 2:
                return redIncome;
        }
        return FInt._0;
    }

    /// <summary>
    /// Neither this method nor RemoveResourceAmount checks the balance or the sign of amount.
    /// </summary>
    public void AddResources(int commander, FInt amount)
    {
        switch (commander)
        {
            case 0:
                greenResourceAmount += amount;
                break;
            case 1:
                blueResourceAmount += amount;
                break;
            case 2:
                redResourceAmount += amount;
                break;
        }
    }

    public void RemoveResourceAmount(int commander, FInt amount)
    {
        switch (commander)
        {
            case 0:
                greenResourceAmount -= amount;
                break;
            case 1:
                blueResourceAmount -= amount;
                break;
            case 2:
                redResourceAmount -= amount;
                break;
        }
    }

    /// <summary>
    /// Only points 4, 12 and 20 are tracked; other numbers are ignored.
    /// </summary>
    public void SetCapturePointOwner(int capturePoint, CapturePointOwner owner)
    {
        switch (capturePoint)
        {
            case 4:
                capPoint4 = owner;
                break;
            case 12:
                capPoint12 = owner;
                break;
            case 20:
                capPoint20 = owner;
                break;
        }
    }
}
