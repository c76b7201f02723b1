/*
 * Holds six counters, one for each ordered pair of the three commanders confirming another. Total
 * returns their sum widened to long.
 */
using UnityEngine;
using Photon.Pun;

public class GameTurnConfirmation : MonoBehaviour
{
    public int greenConfirmsBlue;
    public int greenConfirmsRed;

    public int blueConfirmsGreen;
    public int blueConfirmsRed;

    public int redConfirmsGreen;
    public int redConfirmsBlue;

    public long Total()
    {
        long total = greenConfirmsBlue + greenConfirmsRed + blueConfirmsGreen + blueConfirmsRed + redConfirmsGreen + redConfirmsBlue;
        return total;
    }
}
