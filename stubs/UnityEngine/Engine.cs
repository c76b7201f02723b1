// Stand-in for the Unity engine (part 9: Engine): STAND-IN ONLY. Unity has no such class. These are the controls
// with which a host program or a test plays the part of the Unity editor, the player loop and the player's hands.
//
// Usage:
//   Engine.Reset();                                   // before each test: drops everything (see Reset)
//   Engine.RegisterScene("Main Menu", () => {         // build index = order of registration
//       var go = new GameObject("MainMenu");          // objects made while building belong to the scene
//       var menu = go.AddComponent<MainMenu>();       // no Awake yet while building
//       Engine.SetField(menu, "someButton", button);  // set serialized (also private) fields, as the editor would
//   });                                               // after the build: Awake on all active, then OnEnable
//   var prefab = Engine.NewPrefab("Unit");            // outside any scene: never found, never updated
//   var body = Engine.NewPrefab("Body", prefab);      // a child part of that prefab (or new GameObject + SetParent
//   body.AddComponent<SpriteRenderer>();              //   before adding components: AddComponent on a scene
//   Engine.RegisterResource("PhotonPlayer", prefab);  //   object runs Awake at once)
//   SceneManager.LoadScene(0); Engine.Frame();        // the load happens at the start of that frame
//   Engine.RunSeconds(10);                            // 500 frames of 0.02 s: one FixedUpdate each
//   Engine.PointerClick(GameObject.Find("/Canvas/StartButton"));
//
// A frame: BeforeFrame handlers (the Photon stand-in dispatches there), Start for components enabled since the
// last frame, FixedUpdate for each 0.02 s step that has come due, Update, LateUpdate, coroutines and Invoke, the
// Destroy calls that are due, then a scene load asked for during the frame.
// Instantiate copies the serialized fields (public or [SerializeField]; lists and arrays are copied, references
// into the copied hierarchy point at the copies); other fields keep what the constructor and initializers give.
// Exceptions thrown by scripts are caught, as Unity does, and kept with Debug.LogError messages in Errors.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        // ---------- scenes, prefabs, assets ----------

        // Adds a scene; its build index is the number of scenes registered before it.
        public static void RegisterScene(string name, Action build) => Runtime.scenes.Add((name, build));

        // Makes an asset loadable with Resources.Load(path).
        public static void RegisterResource(string path, Object asset) => Runtime.resources[path] = asset;

        // A prefab root (parent null) or a part of a prefab under parent; it lives outside every scene.
        public static GameObject NewPrefab(string name, GameObject parent = null) => Runtime.NewPrefab(name, parent);

        // Sets a field (any visibility, searched up the base classes) as Unity's serializer does. Lists given for an
        // array field and numbers of another type are converted.
        public static void SetField(object target, string fieldName, object value) => Runtime.SetField(target, fieldName, value);

        public static string CurrentSceneName => SceneManagement.SceneManager.GetActiveScene().name;
        public static int CurrentSceneIndex => Runtime.sceneIndex;

        // ---------- the player loop ----------

        // Runs before the scripts in every frame.
        public static event Action BeforeFrame { add => Runtime.beforeFrame += value; remove => Runtime.beforeFrame -= value; }

        // One frame of Time.fixedDeltaTime (0.02 s: exactly one FixedUpdate).
        public static void Frame() => Runtime.Frame(Runtime.fixedDeltaTime);
        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        // Frames until that much game time has passed.
        public static void RunSeconds(float seconds)
        {
            double end = Runtime.time + seconds - Runtime.fixedDeltaTime / 2.0;
            while (Runtime.time < end) Frame();
        }

        // Debug.LogError messages and the exceptions that scripts threw (caught, as Unity does).
        public static List<string> Errors => Runtime.errors;

        public static bool QuitCalled => Runtime.quitCalled;

        // Drops every scene, object (they then compare equal to null), prefab, resource, PlayerPrefs, input state,
        // time, coroutine, Random state (seed 0), the quit flag, the errors and the BeforeFrame handlers.
        public static void Reset() => Runtime.Reset();

        // ---------- keyboard and mouse ----------

        // GetKey holds from now on; GetKeyDown (GetKeyUp after ReleaseKey) is true during the next frame only.
        public static void PressKey(KeyCode key) => Input.SetKey(key, true);
        public static void ReleaseKey(KeyCode key) => Input.SetKey(key, false);
        public static void SetMouseButton(int button, bool down) => Input.SetMouseButton(button, down);
        public static void SetMousePosition(Vector3 screenPosition) => Input.SetMousePosition(screenPosition);
        // Stays until set again (e.g. "Mouse ScrollWheel": set 0.1, run a frame, set 0).
        public static void SetAxis(string axisName, float value) => Input.SetAxis(axisName, value);

        // ---------- the pointer over the UI ----------

        // What EventSystem.RaycastAll answers from now on, topmost first (only the active ones count).
        public static void SetObjectsUnderPointer(params GameObject[] objects) => Runtime.pointerObjects = objects ?? Array.Empty<GameObject>();

        // Each sends its event to every active, enabled component of the object that handles it and returns
        // whether there was one. data defaults to a left-button event at Input.mousePosition.
        public static bool PointerEnter(GameObject target, PointerEventData data = null)
        {
            data = Data(data); data.pointerEnter = target;
            return Dispatch.Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
        }

        public static bool PointerExit(GameObject target, PointerEventData data = null)
        {
            data = Data(data);
            return Dispatch.Execute<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }

        // Down, up and click, each to the nearest object from target upwards that handles it, as Unity's
        // EventSystem does (so a Button's onClick runs when the button is active and interactable).
        public static bool PointerClick(GameObject target, PointerEventData data = null)
        {
            data = Data(data);
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            data.pointerPress = Dispatch.ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Dispatch.ExecuteHierarchy<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            data.clickCount = 1;
            GameObject clicked = Dispatch.ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return clicked is not null;
        }

        // Drag events go to data.pointerDrag: the nearest object from target upwards with an IDragHandler, as in
        // Unity (an object without IDragHandler cannot be dragged). Returns false when there is none.
        public static bool BeginDrag(GameObject target, PointerEventData data = null)
        {
            data = DragData(target, data);
            if (data.pointerDrag is null) return false;
            data.dragging = true; data.eligibleForClick = false;
            Dispatch.Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
            return true;
        }

        public static bool Drag(GameObject target, PointerEventData data = null)
        {
            data = DragData(target, data);
            return data.pointerDrag is not null && Dispatch.Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }

        // To the nearest object from target upwards with an IDropHandler; data.pointerDrag is what is dropped.
        public static bool Drop(GameObject target, PointerEventData data = null)
        {
            data = Data(data);
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            data.pointerEnter = target;
            return Dispatch.ExecuteHierarchy<IDropHandler>(target, h => h.OnDrop(data)) is not null;
        }

        public static bool EndDrag(GameObject target, PointerEventData data = null)
        {
            data = DragData(target, data);
            if (data.pointerDrag is null) return false;
            data.dragging = false;
            return Dispatch.Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
        }

        // A whole drag as Unity's EventSystem runs it: BeginDrag and Drag on from, Drop on to, EndDrag on from,
        // all with one event (pointerDrag = the dragged object). Returns false when from cannot be dragged.
        public static bool DragAndDrop(GameObject from, GameObject to, PointerEventData data = null)
        {
            data = Data(data);
            if (!BeginDrag(from, data)) return false;
            Drag(from, data);
            Drop(to, data);
            EndDrag(from, data);
            return true;
        }

        static PointerEventData Data(PointerEventData data) =>
            data ?? new PointerEventData(EventSystem.current) { position = Input.mousePosition, eligibleForClick = true };

        static PointerEventData DragData(GameObject target, PointerEventData data)
        {
            data = Data(data);
            data.pointerDrag ??= Dispatch.HandlerOf<IDragHandler>(target);
            // What the pointer is over now, as Unity's EventSystem fills it on every drag event
            GameObject over = Array.Find(Runtime.pointerObjects, go => Object.Alive(go) && go.activeInHierarchy);
            if (over is not null) data.pointerCurrentRaycast = new RaycastResult { gameObject = over };
            return data;
        }
    }
}
