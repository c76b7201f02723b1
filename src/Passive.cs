using UnityEngine;

public class Passive : ScriptableObject
{
    public string passiveName;
    public string description;
    public Sprite artwork;
    public string code;                 // spellCooldown, capturePointBoost, upgradeCost, unitCost, upgradeSpeed, unitRefund
}
