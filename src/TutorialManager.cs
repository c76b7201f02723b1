/*
 * Walks the player through numbered tutorial steps. Each step rewrites a hint text, moves and
 * rotates arrow markers, and sometimes moves the camera. Start sets step 1. Outside code calls one
 * method per player action to move to the next step. After the upgrade step, two chained
 * coroutines move to steps 6 and 7 at five-second intervals. FinishedTutorial must be started as a
 * coroutine; it clears the tutorial flag and then hides this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    [SerializeField] private Text tutorialText;
    [SerializeField] private GameObject tutorialArrowA;
    [SerializeField] private GameObject tutorialArrowB;
    [SerializeField] private GameObject doubleArrow;
    [SerializeField] private Camera camera;

    /// <summary>
    /// No method checks this before advancing; each one sets its own step number whatever the
    /// current value is.
    /// </summary>
    public int tutorialStep;

    private void Start()
    {
        tutorialText.text = "Unlock new units, spells and upgrades by advancing to the next Era.";
        tutorialArrowA.SetActive(true);
        // Arrow positions are local coordinates under the arrow's parent, and the z rotation sets
        // the direction it points.
        tutorialArrowA.transform.localPosition = new Vector2(-130, -240);
        tutorialArrowA.transform.localRotation = Quaternion.Euler(0, 0, 180);
        tutorialStep = 1;
    }

    public void EraButtonClicked()
    {
        tutorialText.text = "Send out waves of units by dragging them to the left and right grids.";
        tutorialArrowA.transform.localPosition = new Vector2(0, -200);
        tutorialArrowA.transform.localRotation = Quaternion.Euler(0, 0, 180);
        doubleArrow.SetActive(true);
        tutorialStep = 2;
    }

    public void UnitPurchased()
    {
        doubleArrow.SetActive(false);
        tutorialText.text = "Spread terrain. Click and drag the spell to the planet starting at your Commander.";
        tutorialArrowA.transform.localPosition = new Vector2(-150, 270);
        tutorialArrowA.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tutorialStep = 3;
    }

    public void TerrainPlaced()
    {
        tutorialText.text = "Buy unique upgrades for your units, spells and base.";
        tutorialArrowA.transform.localPosition = new Vector2(270, -375);
        tutorialArrowA.transform.localRotation = Quaternion.Euler(0, 0, 90);
        tutorialStep = 4;
    }

    public void UpgradePurchased()
    {
        tutorialText.text = "Control capture points to increase income.";
        tutorialArrowA.transform.localPosition = new Vector2(0, 0);
        tutorialArrowA.transform.localRotation = Quaternion.Euler(0, 0, 180);
        // Zooms in to size 10 and rotates the camera's parent to 300 degrees, passing the same 300
        // to the CameraController.
        camera.orthographicSize = 10;
        camera.transform.localPosition = new Vector3(0, 38, -10);
        camera.transform.parent.localRotation = Quaternion.Euler(0, 0, 300);
        camera.GetComponent<CameraController>().SetCameraZ(300);
        tutorialStep = 5;
        // Steps 6 and 7 then follow on timers with no further player action, provided this object
        // stays active so its coroutines keep running.
        StartCoroutine(SentryReward());
    }

    private IEnumerator SentryReward()
    {
        // WaitForSeconds uses scaled time, so setting timeScale to 0 also pauses this sequence.
        yield return new WaitForSeconds(5f);
        tutorialText.text = "Sentries reward bonus resources when destroyed.";
        tutorialArrowA.transform.localPosition = new Vector2(-570, -200);
        tutorialArrowA.transform.localRotation = Quaternion.Euler(0, 0, 120);
        tutorialArrowB.SetActive(true);
        tutorialArrowB.transform.localPosition = new Vector2(570, -200);
        tutorialArrowB.transform.localRotation = Quaternion.Euler(0, 0, 240);
        camera.orthographicSize = 15;
        camera.transform.localPosition = new Vector3(0, 38, -10);
        camera.transform.parent.localRotation = Quaternion.Euler(0, 0, 300);
        camera.GetComponent<CameraController>().SetCameraZ(300);
        tutorialStep = 6;
        StartCoroutine(Victory());
    }

    private IEnumerator Victory()
    {
        yield return new WaitForSeconds(5f);
        tutorialArrowA.SetActive(false);
        tutorialArrowB.SetActive(false);
        tutorialText.text = "Last commander alive wins. Zoom with the mouse scroll wheel or +/-.";
        // Widens the view from 15 to 60 and moves the camera back to the origin before the zoom
        // step.
        camera.orthographicSize = 60;
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.transform.parent.localRotation = Quaternion.Euler(0, 0, 300);
        camera.GetComponent<CameraController>().SetCameraZ(300);
        tutorialStep = 7;
    }

    public void CameraZoomed()
    {
        tutorialText.text = "Left click and drag to rotate the planet.";
        // Only the text and step change here; the arrows were already hidden at step 7.
        tutorialStep = 8;
    }

    public IEnumerator FinishedTutorial()
    {
        tutorialText.text = "Congratulations you have finished the tutorial steps.";
        // The message stays up for five seconds before the tutorial flag is cleared and the object
        // is hidden.
        yield return new WaitForSeconds(5f);
        CrossSceneStaticInfo.tutorialInProgress = false;
        gameObject.SetActive(false);
    }
}
