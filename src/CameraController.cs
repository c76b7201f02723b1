/*
 * Drives the rotating, zooming game camera and reports its state to other systems. A caller
 * invokes DisplayUpdate each frame, which first pushes the current angle and a zoom-based hearing
 * radius to AudioManager. Unless the chat input has focus, it then handles mouse-drag rotation
 * with release inertia, fixed-angle key binds and stepped zoom. Rotation is applied to the parent
 * transform around z, and the field z mirrors that angle in degrees within [0, 360). Zoom runs as
 * coroutines that step orthographicSize and local y together, and the zooming flag lets only one
 * run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;

public class CameraController : MonoBehaviour {
    [SerializeField] private AudioManager audioManager;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private TutorialManager tutorialManager;
    [SerializeField] private ChatManager chatManager;
    public new Camera camera;
    public bool disableAnimations;

    /// <summary>
    /// The camera's local z is always set to this value, and origin uses it too, so the drag
    /// vectors below are measured from (0, 0, this value).
    /// </summary>
    private float cameraClippingZoom = -10f;
    /// <summary>
    /// Orthographic sizes of the seven zoom levels from closest to farthest. Each zoom step moves
    /// between neighbouring levels.
    /// </summary>
    private float zoom0 = 5f;
    private float zoom1 = 6f;
    private float zoom2 = 7f;
    private float zoom3 = 10f;
    private float zoom4 = 15f;
    private float zoom5 = 20f;
    private float zoom6 = 60f;

    /// <summary>
    /// Camera local y for each zoom level, indexed in the same order as zoom0 to zoom6.
    /// </summary>
    private float[] yPosition = new float[] { 36f, 36.5f, 37f, 38f, 38.5f, 35f, 0 };

    private float zoomSpeed = 0.2f;
    private float rotateSpeed = 10f;
    private float zoomVar; // The displayed values are too big, multiple by (zoomVar) to get the correct speed
    private bool zooming;

    private Vector3 origin;
    private Vector3 startPos;
    private Vector3 currentPos;
    private bool acceptFirstPos;
    private float z;
    private float angle;
    private Vector2 distA;
    private Vector2 distB;
    private float tempAngle;
    private float smoothDamp;

    private PointerEventData pointer;
    private List<RaycastResult> raycastResults;
    private bool allowDrag;
    // Start is called before the first frame update
    void Start() {
        origin = new Vector3(0, 0, cameraClippingZoom);
        pointer = new PointerEventData(EventSystem.current);
        raycastResults = new List<RaycastResult>();
        zoomVar = 1f / zoomSpeed;
        acceptFirstPos = true;
        allowDrag = true;
    }

    public void DisplayUpdate() {
        // Runs before this frame's input is handled, so the audio window uses the angle from the
        // previous frame.
        SetAudioArea();
        // While the chat field has focus, typing must not rotate or zoom the camera, so all input
        // handling is skipped.
        if (!chatManager.chatInput.isFocused) {
            RotateCamera();
            MoveCameraBinds();
            ZoomCamera();
        }
        if (CrossSceneStaticInfo.tutorialInProgress) {
            // Tutorial step 7 reports progress once orthographicSize drops below zoom6. Step 8
            // starts the tutorial's finishing coroutine.
            if (tutorialManager.tutorialStep.Equals(7)) {
                if (camera.orthographicSize < zoom6) {
                    tutorialManager.CameraZoomed();
                }
            } else if (tutorialManager.tutorialStep.Equals(8)) {
                if (z > 300 || z < 300) {
                    StartCoroutine(tutorialManager.FinishedTutorial());
                }
            }
        }
    }

    public void SetAudioArea() {
        // Closer zoom gives a narrower hearing window. Size 12 reaches the zoom4 branch and sends
        // FInt._31, while at zoom6 or beyond it sends FInt._0, which silences all positional
        // sounds. Animations are flagged off above zoom5.
        float zoomValue = camera.orthographicSize;
        if (zoomValue > zoom5) {
            disableAnimations = true;
        } else {
            disableAnimations = false;
        }
        if (zoomValue < zoom1) {
            audioManager.SetAudioArea(FInt.Create(z), FInt._18);
        } else if (zoomValue < zoom2) {
            audioManager.SetAudioArea(FInt.Create(z), FInt._21);
        } else if (zoomValue < zoom3) {
            audioManager.SetAudioArea(FInt.Create(z), FInt._23);
        } else if (zoomValue < zoom4) {
            audioManager.SetAudioArea(FInt.Create(z), FInt._31);
        } else if (zoomValue < zoom5) {
            audioManager.SetAudioArea(FInt.Create(z), FInt._46);
        } else if (zoomValue < zoom6) {
            audioManager.SetAudioArea(FInt.Create(z), FInt._65);
        } else {
            audioManager.SetAudioArea(FInt.Create(z), FInt._0);
        }
    }

    /// <summary>
    /// Runs only at the start of a drag. It raycasts the UI at the cursor, and a hit on any object
    /// whose name contains Panel blocks the whole drag until the button is released.
    /// </summary>
    void CheckFirstClick() {
        if (acceptFirstPos) {
            pointer.position = Input.mousePosition;
            EventSystem.current.RaycastAll(pointer, raycastResults);
            if (raycastResults.Count > 0) {
                foreach (var x in raycastResults) {
                    if (x.gameObject.name.Contains("Panel")) {
                        allowDrag = false;
                        acceptFirstPos = true;
                    }
                }
            }
        }
    }

    void RotateCamera() {
        // Holding the left button turns the camera at a rate proportional to the angle swept since
        // the press, rather than following the cursor directly.
        if (Input.GetMouseButton(0)) {
            CheckFirstClick();
            if (!allowDrag) {
                return;
            }
            // On the first held frame the press point is stored and z is reseeded from the
            // parent's actual rotation, so angles set by key binds are picked up.
            if (acceptFirstPos) {
                startPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                acceptFirstPos = false;
                z = transform.parent.localEulerAngles.z;
            }
            currentPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            distA = origin - startPos;
            distB = origin - currentPos;

            // Signed angle from the current cursor vector to the press vector, with z dropped by
            // the Vector2 conversion. A 30 degree sweep with rotateSpeed 10 turns the camera about
            // 300 degrees per second.
            angle = Vector2.SignedAngle(distB, distA);
            z += Time.deltaTime * angle * rotateSpeed;
            // Repeat keeps z within [0, 360), the range that AudioManager's seam checks expect.
            z = Mathf.Repeat(z, 360);
            transform.parent.localRotation = Quaternion.Euler(0, 0, z);
        }
        // On release the last angle is kept in tempAngle to start an inertial glide. The drag
        // state is reset so the next press raycasts again.
        if (Input.GetMouseButtonUp(0)) {
            tempAngle = angle;
            angle = 0;
            acceptFirstPos = true;
            allowDrag = true;
        }
        // The glide continues while tempAngle stays outside ±1. tempAngle is both the current
        // value and SmoothDamp's velocity reference, so each call overwrites it with the damped
        // velocity.
        if (tempAngle < -1 || tempAngle > 1) {
            smoothDamp = Mathf.SmoothDamp(tempAngle, 0, ref tempAngle, 1, 20);

            z += Time.deltaTime * smoothDamp * rotateSpeed;
            z = Mathf.Repeat(z, 360);
            transform.parent.localRotation = Quaternion.Euler(0, 0, z);
        }
    }

    void MoveCameraBinds() {
        // Each commander gets the same six 60 degree presets, shifted per commander: Top is 0 for
        // commander 0, 240 for 1 and 120 for 2. Keys are checked in order, so if several are held
        // the last match wins. Setting z too keeps audio and the glide in step, and any other
        // selection ignores the keys.
        switch (CrossSceneStaticInfo.CommanderSelection) {
            case 0: {
                    if (Input.GetKey(gameManager.keys["Top"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 0);
                        z = 0;
                    }
                    if (Input.GetKey(gameManager.keys["TopRight"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 300);
                        z = 300;
                    }
                    if (Input.GetKey(gameManager.keys["BotRight"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 240);
                        z = 240;
                    }
                    if (Input.GetKey(gameManager.keys["Bot"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 180);
                        z = 180;
                    }
                    if (Input.GetKey(gameManager.keys["BotLeft"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 120);
                        z = 120;
                    }
                    if (Input.GetKey(gameManager.keys["TopLeft"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 60);
                        z = 60;
                    }
                    break;
                }
            case 1: {
                    if (Input.GetKey(gameManager.keys["Top"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 240);
                        z = 240;
                    }
                    if (Input.GetKey(gameManager.keys["TopRight"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 180);
                        z = 180;
                    }
                    if (Input.GetKey(gameManager.keys["BotRight"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 120);
                        z = 120;
                    }
                    if (Input.GetKey(gameManager.keys["Bot"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 60);
                        z = 60;
                    }
                    if (Input.GetKey(gameManager.keys["BotLeft"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 0);
                        z = 0;
                    }
                    if (Input.GetKey(gameManager.keys["TopLeft"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 300);
                        z = 300;
                    }
                    break;
                }
            case 2: {
                    if (Input.GetKey(gameManager.keys["Top"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 120);
                        z = 120;
                    }
                    if (Input.GetKey(gameManager.keys["TopRight"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 60);
                        z = 60;
                    }
                    if (Input.GetKey(gameManager.keys["BotRight"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 0);
                        z = 0;
                    }
                    if (Input.GetKey(gameManager.keys["Bot"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 300);
                        z = 300;
                    }
                    if (Input.GetKey(gameManager.keys["BotLeft"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 240);
                        z = 240;
                    }
                    if (Input.GetKey(gameManager.keys["TopLeft"])) {
                        transform.parent.localRotation = Quaternion.Euler(0, 0, 180);
                        z = 180;
                    }
                    break;
                }
        }
    }

    void ZoomCamera() {
        // New zoom requests are ignored while a zoom coroutine runs, so each scroll tick or +/-
        // key release moves one level.
        if (!zooming) {
            if (Input.GetAxis("Mouse ScrollWheel") > 0f || Input.GetKeyUp("+") || Input.GetKeyUp("=") || Input.GetKeyUp("[+]")) {
                ZoomIn();
            } else if (Input.GetAxis("Mouse ScrollWheel") < 0f || Input.GetKeyUp("_") || Input.GetKeyUp("-") || Input.GetKeyUp("[-]")) {
                ZoomOut();
            }
        }
    }

    void ZoomIn() {
        // Picks the next smaller level below the current size. For size 12 that is
        // DoTheZoomIn(zoom3, 5, yPosition[4], yPosition[3]), and at zoom0 or below nothing starts.
        float zoomValue = camera.orthographicSize;
        if (zoomValue > zoom5) {
            StartCoroutine(DoTheZoomIn(zoom5, 40, yPosition[6], yPosition[5]));
        } else if (zoomValue > zoom4) {
            StartCoroutine(DoTheZoomIn(zoom4, 5, yPosition[5], yPosition[4]));
        } else if (zoomValue > zoom3) {
            StartCoroutine(DoTheZoomIn(zoom3, 5, yPosition[4], yPosition[3]));
        } else if (zoomValue > zoom2) {
            StartCoroutine(DoTheZoomIn(zoom2, 3, yPosition[3], yPosition[2]));
        } else if (zoomValue > zoom1) {
            StartCoroutine(DoTheZoomIn(zoom1, 1, yPosition[2], yPosition[1]));
        } else if (zoomValue > zoom0) {
            StartCoroutine(DoTheZoomIn(zoom0, 1, yPosition[1], yPosition[0]));
        }
    }

    void ZoomOut() {
        // Uses >= so a size sitting exactly on a level moves to the next larger one. At zoom5 or
        // above the target is zoom6 over up to 40 steps.
        float zoomValue = camera.orthographicSize;
        if (zoomValue >= zoom5) {
            StartCoroutine(DoTheZoomOut(zoom6, 40, yPosition[5], yPosition[6]));
        } else if (zoomValue >= zoom4) {
            StartCoroutine(DoTheZoomOut(zoom5, 5, yPosition[4], yPosition[5]));
        } else if (zoomValue >= zoom3) {
            StartCoroutine(DoTheZoomOut(zoom4, 5, yPosition[3], yPosition[4]));
        } else if (zoomValue >= zoom2) {
            StartCoroutine(DoTheZoomOut(zoom3, 3, yPosition[2], yPosition[3]));
        } else if (zoomValue >= zoom1) {
            StartCoroutine(DoTheZoomOut(zoom2, 1, yPosition[1], yPosition[2]));
        } else if (zoomValue >= zoom0) {
            StartCoroutine(DoTheZoomOut(zoom1, 1, yPosition[0], yPosition[1]));
        }
    }

    private IEnumerator DoTheZoomIn(float minValue, int sizeChange, float yPosStart, float yPosEnd) {
        // zSpeed works out to 1 (0.2 times 1/0.2). Each step therefore changes orthographicSize by
        // one and y by an even share of the gap between the two levels' y values.
        float zSpeed = zoomSpeed * zoomVar;
        zooming = true;
        float yInterval = (yPosStart - yPosEnd) / sizeChange;
        for (int i = 0; i < sizeChange; i++) {
            // Snaps to the target size and its exact y one step early, which absorbs accumulated
            // drift. From 20 toward zoom4 the size goes 19, 18, 17, then 17-1 <= 15+1 snaps it to
            // 15 with y at yPosition[4].
            if (camera.orthographicSize - zSpeed <= minValue + zSpeed) {
                transform.localPosition = new Vector3(0f, yPosEnd, cameraClippingZoom);
                camera.orthographicSize = minValue;
                break;
            } else {
                transform.localPosition = new Vector3(0f, transform.localPosition.y - yInterval, cameraClippingZoom);
                camera.orthographicSize -= zSpeed;
            }
            // Transitions of 30 or more steps wait 0.01 s per step and the rest 0.02 s, so the
            // long zoom6 move does not take twice as long.
            if (sizeChange < 30) {
                yield return new WaitForSeconds(0.02f);
            } else {
                yield return new WaitForSeconds(0.01f);
            }

        }
        // Cleared after the loop or the snap, which lets ZoomCamera accept input again.
        zooming = false;
    }

    private IEnumerator DoTheZoomOut(float maxValue, int sizeChange, float yPosStart, float yPosEnd) {
        float zSpeed = zoomSpeed * zoomVar;
        zooming = true;
        float yInterval = (yPosStart - yPosEnd) / sizeChange;
        for (int i = 0; i < sizeChange; i++) {
            // Mirrors the zoom-in snap. From 15 toward zoom5 the size goes 16, 17, 18, then 18+1
            // >= 20-1 snaps it to 20.
            if (camera.orthographicSize + zSpeed >= maxValue - zSpeed) {
                transform.localPosition = new Vector3(0f, yPosEnd, cameraClippingZoom);
                camera.orthographicSize = maxValue;
                break;
            } else {
                transform.localPosition = new Vector3(0f, transform.localPosition.y - yInterval, cameraClippingZoom);
                camera.orthographicSize += zSpeed;
            }
            if (sizeChange < 30) {
                yield return new WaitForSeconds(0.02f);
            } else {
                yield return new WaitForSeconds(0.01f);
            }
        }
        zooming = false;

    }

    public Camera GetCamera() {
        return camera;
    }

    /// <summary>
    /// Updates only the stored angle used by audio and the inertial glide. A new drag reseeds z
    /// from the parent's rotation.
    /// </summary>
    public void SetCameraZ(float newZ) {
        z = newZ;
    }
}
