/*
 * Redraws one capture point's progress bar and flag from its TerrainSection each time
 * CapturePointDisplayChange is called. Start must run first to cache the two sprite renderers.
 */
using UnityEngine;

public class CapturePointBar : MonoBehaviour {
    [SerializeField] private Transform captureBar;
    [SerializeField] private Transform captureFlag;
    [SerializeField] private TerrainSection captureSection;
    private SpriteRenderer barSR;
    private SpriteRenderer flagSR;
    private Color darkGreen = new Color(0.14f, 0.35f, 0.06f); // 36, 88, 15
    private Color darkRed = new Color(0.53f, 0f, 0.1f); // 135, 0, 27,
    private Color darkBlue = new Color(0.24f, 0.29f, 0.8f); // 61, 74, 203
    private float percent;

    // Start is called before the first frame update
    void Start() {
        barSR = captureBar.GetComponentInChildren<SpriteRenderer>();
        flagSR = captureFlag.GetComponentInChildren<SpriteRenderer>();
    }

    public void CapturePointDisplayChange() {
        // capturePercent on a 0-100 scale becomes the bar's x scale, so 40 gives a width of 0.4.
        percent = captureSection.capturePercent / 100f;
        captureBar.localScale = new Vector3(percent, 1, 1);
        // Bar colour follows newOnPoint in bright colours. Noone has no case here, so the bar
        // keeps its previous colour.
        switch (captureSection.newOnPoint) {
            case CapturePointOwner.Green:
                barSR.color = Color.green;
                break;
            case CapturePointOwner.Blue:
                barSR.color = Color.blue;
                break;
            case CapturePointOwner.Red:
                barSR.color = Color.red;
                break;
            case CapturePointOwner.Start:
                barSR.color = Color.white;
                break;
        }
        // Flag colour follows owner in the darker shades, and both Start and Noone show grey.
        switch (captureSection.owner) {
            case CapturePointOwner.Green:
                flagSR.color = darkGreen;
                break;
            case CapturePointOwner.Blue:
                flagSR.color = darkBlue;
                break;
            case CapturePointOwner.Red:
                flagSR.color = darkRed;
                break;
            case CapturePointOwner.Start:
                flagSR.color = Color.grey;
                break;
            case CapturePointOwner.Noone:
                flagSR.color = Color.grey;
                break;
        }
    }
}
