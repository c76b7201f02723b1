/*
 * Plain data record pairing an Enums.Tag value with secNum.
 */
using UnityEngine;

public class GameTurnTerrain
{
    public Enums.Tag tagCheck;

    public int secNum;
}
