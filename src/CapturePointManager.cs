/*
 * Refreshes the three capture point displays in a fixed order whenever another component calls
 * DisplayUpdate.
 */
using UnityEngine;

public class CapturePointManager : MonoBehaviour {
    [SerializeField] private CapturePointBar capturePoint1;
    [SerializeField] private CapturePointBar capturePoint2;
    [SerializeField] private CapturePointBar capturePoint3;

    public void DisplayUpdate() {
        capturePoint1.CapturePointDisplayChange();
        capturePoint2.CapturePointDisplayChange();
        capturePoint3.CapturePointDisplayChange();
    }
}
