/*
 * Static fields hold menu choices (mode, difficulty, commander, spells, passives and tutorial
 * state) and keep them across scene loads, because statics live for the whole run. The FInt fields
 * hold fixed factors for passives, and the byte constants are the distinct codes 1 to 3.
 */
using System.Collections.Generic;

public static class CrossSceneStaticInfo {
    public static bool singlePlayer;
    public static int singlePlayerDifficulty;
    public static bool fullAiBattle = false;
    public static int CommanderSelection;
    public static List<Spell> CommanderSpells;
    public static List<Passive> CommanderPassives;
    public static bool tutorialInProgress = false;

    public static FInt upgradeCostPassive = FInt.Create(0.9);
    public static FInt unitCostPassive = FInt.Create(0.9);
    public static FInt spellCooldownPassive = FInt.Create(0.75);
    public static FInt upgradeSpeedPassive = FInt.Create(0.2);

    public const byte LOCKSTEPTURN = 1;
    public const byte EVENT_CONFIRM = 2;
    public const byte UPGRADE_PASSIVE = 3;
}
