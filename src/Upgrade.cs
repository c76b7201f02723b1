using UnityEngine;

public class Upgrade : ScriptableObject
{
    public string upgradeName;
    public string description;
    public Sprite artwork;
    public int upgradeId;               // sent in the turn event: 0 era, 100 attack, 200 defense, 300 health, 400 income, 500 sentry, 1-7 that unit
    public int unlockLevel;
    public int upgradeCost;
    public float upgradeTime;
    public Upgrade chainUpgrade;
}
