/*
 * Plain data record pairing a spell prefab name with secNum and a commander.
 */
using UnityEngine;

public class GameTurnSpell
{
    public string spellPrefabName;

    public int secNum;

    public int commander;
}
