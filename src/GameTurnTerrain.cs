using UnityEngine;

public class GameTurnTerrain
{
    public Enums.Tag check;

    public int num;
}
