// The host's part (not the game's code): the two scenes that the Unity editor would hold, "Main Menu" (build
// index 0) and "Game" (build index 1): their objects at the paths the scripts Find, their serialized fields and
// the buttons' onClick listeners, set as the editor's inspector would.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the objects of both scenes in code, at the paths that the game's scripts and HostGame
/// look up. Register hands BuildMainMenu and BuildGame to Engine under the scene names.
/// HostGame.Setup calls Register only after HostAssets.Build and HostPrefabs.Build, and the
/// builders read the sprites, clips and commanders those calls made.
/// </summary>
public static class HostScenes
{
    /// <summary>
    /// These strings are the keys the builders are registered under. HostGame.LoadMainMenu loads
    /// MainMenuScene by this name, so renaming one side breaks the lookup.
    /// </summary>
    public const string MainMenuScene = "Main Menu";
    public const string GameScene = "Game";

    // The mixer asset that both scenes' audio settings use
    public static AudioMixer Mixer;

    /// <summary>
    /// Setup calls this on every run, so each run gets a new mixer. The mixer is made before the
    /// builders are registered, so either scene finds it set whenever it is built.
    /// </summary>
    public static void Register()
    {
        Mixer = new AudioMixer();
        Mixer.name = "Master Mixer";
        Engine.RegisterScene(MainMenuScene, BuildMainMenu);
        Engine.RegisterScene(GameScene, BuildGame);
    }

    // ---------- helpers: objects as the editor makes them ----------

    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        // The parent is set with worldPositionStays false, so any localPosition or localRotation
        // set later is relative to that parent.
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // Deactivation comes after parenting, so the object starts inactive under its parent.
        // GameObject.Find skips inactive objects, so a path under such an object only resolves
        // once it has been activated.
        if (!active) go.SetActive(false);
        return go;
    }

    static GameObject UI(string name, GameObject parent, bool active = true)
    {
        // The RectTransform is passed to the constructor, so UI objects have it from the start and
        // never carry a plain Transform.
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Serialized fields are named by string here. A field renamed in the game's scripts needs the
    /// same string changed in every Set call that names it.
    /// </summary>
    static void Set(object target, string field, object value) => Engine.SetField(target, field, value);

    static Text Label(string name, GameObject parent, string text = "", bool active = true)
    {
        // The Text sits on its own new UI object. An empty string is the default, so a label with
        // no text argument shows nothing until a script writes to it.
        Text t = UI(name, parent, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Image Img(string name, GameObject parent, bool active = true)
    {
        Image image = UI(name, parent, active).AddComponent<Image>();
        // Each image gets a new sprite named after its object, so no two images share a sprite
        // instance.
        image.sprite = HostAssets.NewSprite(name);
        return image;
    }

    /// <summary>
    /// The button's own Image is its targetGraphic. A null onClick leaves the listener list empty,
    /// which UpgradeSlot relies on.
    /// </summary>
    static Button Btn(string name, GameObject parent, UnityAction onClick, string label = null, bool active = true)
    {
        Image image = Img(name, parent, active);
        Button button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        if (onClick != null) button.onClick.AddListener(onClick);
        // The child is always named "Text". Only a null label falls back to the object's name. An
        // empty string, as UpgradeSlot passes, stays an empty caption.
        Label("Text", image.gameObject, label ?? name);
        return button;
    }

    static Slider NewSlider(string name, GameObject parent, float min, float max, float value)
    {
        Slider slider = UI(name, parent).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        // The start value is set without notifying anyone. No onValueChanged listener runs while
        // the scene is built, even if one were already attached.
        slider.SetValueWithoutNotify(value);
        return slider;
    }

    // The volume, resolution and fullscreen settings (the main menu's options and the game's settings menu)
    static void AddOptionsMenu(GameObject panel)
    {
        // This is used twice, for the main menu's options panel and for the game's settings menu.
        // Each call adds a separate OptionsMenu, and every control is bound to that instance's
        // methods.
        OptionsMenu options = panel.AddComponent<OptionsMenu>();
        options.audioMixer = Mixer;
        // The dropdown is built with no options (the params list is empty); only its
        // onValueChanged goes to SetResolution.
        options.resolutionDropdown = NewDropdown("ResolutionDropdown", panel);
        options.resolutionDropdown.onValueChanged.AddListener(options.SetResolution);
        options.fullscreenToggle = UI("FullscreenToggle", panel).AddComponent<Toggle>();
        options.fullscreenToggle.onValueChanged.AddListener(options.SetFullscreen);
        Slider master = NewSlider("MasterSlider", panel, 0.0001f, 1f, 1f);
        master.onValueChanged.AddListener(options.SetMasterVolume);
        Slider music = NewSlider("MusicSlider", panel, 0.0001f, 1f, 1f);
        music.onValueChanged.AddListener(options.SetMusicVolume);
        Slider sfx = NewSlider("SfxSlider", panel, 0.0001f, 1f, 1f);
        sfx.onValueChanged.AddListener(options.SetSfxVolume);
        // The sliders are stored in private fields through Set, while the dropdown and toggle go
        // into public fields directly.
        Set(options, "masterSlider", master);
        Set(options, "musicSlider", music);
        Set(options, "sfxSlider", sfx);
        Btn("ApplyButton", panel, options.ApplyResolution, "Apply");
        // The lambda captures this panel, so Back hides only the panel it sits on, not its parent.
        Btn("BackButton", panel, () => panel.SetActive(false), "Back");
    }

    static Dropdown NewDropdown(string name, GameObject parent, params string[] options)
    {
        // The dropdown needs an Image on its object and a caption Text child named "Label". With
        // no option strings, AddOptions gets an empty list.
        GameObject go = UI(name, parent);
        go.AddComponent<Image>();
        Dropdown dropdown = go.AddComponent<Dropdown>();
        dropdown.captionText = Label("Label", go);
        dropdown.AddOptions(new List<string>(options));
        return dropdown;
    }

    static AudioSource Audio(string name, GameObject parent)
    {
        // The clip is named after the object. playOnAwake is false, so the source is silent until
        // something calls Play on it.
        AudioSource source = Obj(name, parent).AddComponent<AudioSource>();
        source.clip = HostAssets.NewClip(name);
        source.playOnAwake = false;
        return source;
    }

    static void EventSystemObject()
    {
        // There is one EventSystem per scene. HostGame.SellUnit builds its PointerEventData from
        // EventSystem.current, so the game scene must have one.
        Obj("EventSystem").AddComponent<EventSystem>();
    }

    static Camera CameraObject(string name, GameObject parent, Vector3 position, float size)
    {
        GameObject go = Obj(name, parent);
        // The MainCamera tag is what Unity's Camera.main looks for.
        go.tag = "MainCamera";
        go.transform.localPosition = position;
        Camera camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = size;
        return camera;
    }

    /// <summary>
    /// Slots are named by index: "SpellSlot" with a count of 6 gives SpellSlot0 to SpellSlot5. Each
    /// slot's private image field gets the Image on its own object.
    /// </summary>
    static SkillSlot[] SkillSlots(GameObject panel, string name, int count)
    {
        SkillSlot[] slots = new SkillSlot[count];
        for (int i = 0; i < count; i++)
        {
            Image image = Img(name + i, panel);
            slots[i] = image.gameObject.AddComponent<SkillSlot>();
            Set(slots[i], "image", image);
        }
        return slots;
    }

    static SkillInventory Inventory(string name, GameObject parent, string slotName, int count)
    {
        GameObject panel = UI(name, parent);
        panel.AddComponent<Image>();
        SkillInventory inventory = panel.AddComponent<SkillInventory>();
        // The panel is its own skillsParent, so the slots built just below are its children.
        Set(inventory, "skillsParent", panel.transform);
        inventory.skillSlots = SkillSlots(panel, slotName, count);
        return inventory;
    }

    // ---------- Main Menu (build index 0) ----------

    static void BuildMainMenu()
    {
        // An orthographic camera at z -10, looking at the origin with a half-height of 5.
        CameraObject("Main Camera", null, new Vector3(0, 0, -10), 5);
        EventSystemObject();

        AudioSetup audioSetup = Obj("AudioSetup").AddComponent<AudioSetup>();
        Set(audioSetup, "audioMixer", Mixer);
        AudioSource music = Obj("Music").AddComponent<AudioSource>();
        music.clip = HostAssets.NewClip("Menu Music");
        music.loop = true;
        // The menu music loops and starts on its own. Only this source in the main menu has
        // playOnAwake set.
        music.playOnAwake = true;

        for (int i = 0; i < 3; i++)
        {
            GameObject cloud = Obj("MainMenuCloud" + i);
            // The clouds are spread by index: i=0 at (-10, 3), i=1 at (0, 2) and i=2 at (10, 1).
            cloud.transform.localPosition = new Vector3(-10 + 10 * i, 3 - i, 0);
            cloud.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite("Cloud");
            cloud.AddComponent<MainMenuCloud>();
        }

        GameObject menuObject = Obj("MainMenu");
        MainMenu mainMenu = menuObject.AddComponent<MainMenu>();
        GameObject networkObject = Obj("NetworkController");
        NetworkController network = networkObject.AddComponent<NetworkController>();
        QuickStartLobbyController lobby = Obj("QuickStartLobbyController").AddComponent<QuickStartLobbyController>();
        GameObject roomObject = Obj("QuickStartRoomController");
        PhotonView roomView = roomObject.AddComponent<PhotonView>();
        // A fixed view ID on a scene object. The game scene's GameSetup gets 2, so the two scene
        // views never share an ID.
        roomView.ViewID = 1;
        QuickStartRoomController room = roomObject.AddComponent<QuickStartRoomController>();

        // The root object "Canvas" is the start of every path HostGame clicks, such as
        // "/Canvas/MainPanel/SinglePlayerButton".
        GameObject canvas = UI("Canvas", null);
        Label("Title", canvas, "Three Commanders");

        // Commander, mode and start
        GameObject mainPanel = UI("MainPanel", canvas);
        mainPanel.AddComponent<Image>();
        // These names and their order must match HostGame.CommanderButtons. StartSinglePlayer(c)
        // clicks CommanderButtons[c], so c=1 clicks FrostButton, which calls SelectCommander(1).
        Btn("NatureButton", mainPanel, () => mainMenu.SelectCommander(0), "Nature");
        Btn("FrostButton", mainPanel, () => mainMenu.SelectCommander(1), "Frost");
        Btn("FireButton", mainPanel, () => mainMenu.SelectCommander(2), "Fire");
        // The options are indexed 0 Easy, 1 Normal, 2 Hard. HostGame.StartSinglePlayer writes its
        // difficulty argument (default 1) straight into this dropdown's value.
        Dropdown difficulty = NewDropdown("DifficultyDropdown", mainPanel, "Easy", "Normal", "Hard");
        difficulty.onValueChanged.AddListener(mainMenu.SetDifficulty);
        // HostGame clicks this last, after the commander and the difficulty are set.
        Btn("SinglePlayerButton", mainPanel, mainMenu.StartSinglePlayer, "Single Player");
        Btn("TutorialButton", mainPanel, mainMenu.StartTutorial, "Tutorial");

        // Quick-start matchmaking: shown once connected to the master server
        GameObject multiplayerPanel = UI("MultiplayerPanel", canvas);
        multiplayerPanel.AddComponent<Image>();
        // Quick Start, Cancel and Change Server all start inactive, unlike the text labels on this
        // panel.
        Button quickStart = Btn("QuickStartButton", multiplayerPanel, mainMenu.StartQuickStart, "Quick Start", false);
        Button quickCancel = Btn("QuickCancelButton", multiplayerPanel, lobby.QuickCancel, "Cancel", false);
        Dropdown serverDropdown = NewDropdown("ServerDropdown", multiplayerPanel);
        // NewDropdown has no active flag, so the server dropdown is switched off here after it is
        // built.
        serverDropdown.gameObject.SetActive(false);
        Button serverButton = Btn("ServerButton", multiplayerPanel, network.ChangeServer, "Change Server", false);
        Text connectedServer = Label("ConnectedServerText", multiplayerPanel, "Connecting...");
        Text ping = Label("PingText", multiplayerPanel);

        // Waiting room
        GameObject waitingRoom = UI("WaitingRoomPanel", canvas, false);
        waitingRoom.AddComponent<Image>();
        Image greenImage = Img("GreenImage", waitingRoom);
        Image blueImage = Img("BlueImage", waitingRoom);
        Image redImage = Img("RedImage", waitingRoom);
        Text roomName = Label("RoomNameText", waitingRoom);
        Text countdown = Label("CountdownText", waitingRoom, "...");
        Btn("LeaveButton", waitingRoom, room.LeaveRoom, "Leave");

        // Loadout: the commander's spells and passives, and the optional ones to drag in
        GameObject loadout = UI("LoadoutPanel", canvas);
        loadout.AddComponent<Image>();
        // Slot names repeat across these panels (SpellSlot0 is under both spell panels), but their
        // full paths differ. This SpellSelectionPanel is under LoadoutPanel, so it is not the game
        // scene's "/Canvas/SpellSelectionPanel" that HostGame.CastSpell uses.
        SkillInventory spellLoadout = Inventory("SpellLoadoutPanel", loadout, "SpellSlot", 6);
        SkillInventory spellSelection = Inventory("SpellSelectionPanel", loadout, "SpellSlot", 3);
        SkillInventory passiveLoadout = Inventory("PassiveLoadoutPanel", loadout, "PassiveSlot", 4);
        SkillInventory passiveSelection = Inventory("PassiveSelectionPanel", loadout, "PassiveSlot", 3);

        // Options
        GameObject optionsPanel = UI("OptionsMenu", canvas, false);
        optionsPanel.AddComponent<Image>();
        AddOptionsMenu(optionsPanel);
        // This button is made after optionsPanel exists because its lambda captures that variable.
        // It still goes on mainPanel, next to the commander buttons.
        Btn("OptionsButton", mainPanel, () => optionsPanel.SetActive(true), "Options");
        Btn("QuitButton", mainPanel, mainMenu.QuitGame, "Quit");

        // The wiring comes after every object is built, because each reference set here must
        // already exist.
        Set(mainMenu, "commanders", HostAssets.Commanders);
        Set(mainMenu, "quickStartLobbyController", lobby);
        Set(mainMenu, "spellLoadout", spellLoadout);
        Set(mainMenu, "spellSelection", spellSelection);
        Set(mainMenu, "passiveLoadout", passiveLoadout);
        Set(mainMenu, "passiveSelection", passiveSelection);
        Set(mainMenu, "difficultyDropdown", difficulty);

        Set(network, "connectedServer", connectedServer);
        Set(network, "ping", ping);
        Set(network, "serverDropdown", serverDropdown);

        Set(lobby, "quickStartButton", quickStart.gameObject);
        Set(lobby, "quickCancelButton", quickCancel.gameObject);
        Set(lobby, "quickStartRoomController", room);
        Set(lobby, "serverDropdown", serverDropdown.gameObject);
        Set(lobby, "serverButton", serverButton.gameObject);

        Set(room, "quickStartLobbyController", lobby);
        // Index 1 refers to the Game scene, as the header of this file gives it.
        Set(room, "multiplayerSceneIndex", 1);
        Set(room, "waitingRoomPanel", waitingRoom);
        Set(room, "multiplayerPanel", multiplayerPanel);
        Set(room, "greenImage", greenImage);
        Set(room, "blueImage", blueImage);
        Set(room, "redImage", redImage);
        Set(room, "roomName", roomName);
        Set(room, "countdown", countdown);
        // The lobby and the room controller hold the same server dropdown and server button
        // objects. Both get them from the same locals.
        Set(room, "serverDropdown", serverDropdown.gameObject);
        Set(room, "serverButton", serverButton.gameObject);
    }

    // ---------- Game (build index 1) ----------

    static void BuildGame()
    {
        // The game scene's roots below use the names HostGame looks for, such as "/GameManager",
        // "/PoolManager", "/Upgrades" and "/TerrainManager".
        EventSystemObject();

        // Managers
        GameManager gameManager = Obj("GameManager").AddComponent<GameManager>();
        GameObject setupObject = Obj("GameSetup");
        PhotonView setupView = setupObject.AddComponent<PhotonView>();
        // A fixed ID, kept apart from the main menu's room controller, which has 1.
        setupView.ViewID = 2;
        GameSetupController gameSetup = setupObject.AddComponent<GameSetupController>();
        // HostGame.LivingUnits and CommanderHealth find the pool at "/PoolManager". Status reads
        // the eras from "/Upgrades".
        Obj("PoolManager").AddComponent<PoolManager>();
        UpgradeTracker upgradeTracker = Obj("Upgrades").AddComponent<UpgradeTracker>();
        Obj("SpellOrganizer").AddComponent<SpellTracker>();
        Obj("UnitOrganizer");

        // The planet: 24 sections of 15 degrees, all desert at the start
        GameObject terrain = Obj("TerrainManager");
        terrain.AddComponent<TerrainManager>();
        // The sections are kept in a local array only so the capture point bars below can refer to
        // sections 4, 12 and 20.
        TerrainSection[] sections = new TerrainSection[24];
        for (int i = 0; i < 24; i++)
        {
            GameObject section = Obj("TerrainSection" + i, terrain);
            section.tag = "Terrain";
            // Each section turns 15 degrees further than the one before: section 0 at 0, section 4
            // at 60 and section 23 at 345. The 24 sections make a full 360.
            section.transform.localRotation = Quaternion.Euler(0, 0, 15 * i);
            section.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite("Terrain Section");
            sections[i] = section.AddComponent<TerrainSection>();
        }

        // Audio
        GameObject audioObject = Obj("Audio");
        AudioManager audioManager = audioObject.AddComponent<AudioManager>();
        // Index 0, 1 and 2 are Green, Blue and Red, the same order as the commander indices
        // HostGame uses.
        string[] colours = { "Green", "Blue", "Red" };
        AudioSource[] eraSfx = new AudioSource[3], meleeSfx = new AudioSource[3], projSfx = new AudioSource[3], dyingSfx = new AudioSource[3];
        AudioClip[] meleeClips = new AudioClip[3], projClips = new AudioClip[3], dyingClips = new AudioClip[3];
        for (int c = 0; c < 3; c++)
        {
            eraSfx[c] = Audio(colours[c] + "EraSfx", audioObject);
            meleeSfx[c] = Audio(colours[c] + "MeleeSfx", audioObject);
            projSfx[c] = Audio(colours[c] + "ProjectileSfx", audioObject);
            dyingSfx[c] = Audio(colours[c] + "DyingSfx", audioObject);
            // The clips are named colour plus kind, for example "Blue Melee". They are separate
            // from the AudioSources, whose own clips are named after the object.
            meleeClips[c] = HostAssets.NewClip(colours[c] + " Melee");
            projClips[c] = HostAssets.NewClip(colours[c] + " Projectile");
            dyingClips[c] = HostAssets.NewClip(colours[c] + " Dying");
        }
        Set(audioManager, "terrainSfx", Audio("TerrainSfx", audioObject));
        Set(audioManager, "eraSfx", eraSfx);
        Set(audioManager, "unitMeleeSfx", meleeSfx);
        Set(audioManager, "unitProjSfx", projSfx);
        Set(audioManager, "unitDyingSfx", dyingSfx);
        Set(audioManager, "meleeClips", meleeClips);
        Set(audioManager, "projClips", projClips);
        Set(audioManager, "dyingClips", dyingClips);
        // The game scene's AudioSetup uses the same Mixer instance as the main menu's.
        AudioSetup audioSetup = audioObject.AddComponent<AudioSetup>();
        Set(audioSetup, "audioMixer", Mixer);

        // Camera: the pivot turns round the planet's centre, the camera sits above the rim
        GameObject pivot = Obj("CameraPivot");
        // The camera is a child of the pivot, 38 units up its local y axis. Turning the pivot
        // keeps the camera 38 units from the centre.
        Camera camera = CameraObject("Main Camera", pivot, new Vector3(0, 38, -10), 10);
        CameraController cameraController = camera.gameObject.AddComponent<CameraController>();
        // The camera reference is a public field set directly; the controller's other links are
        // set through Set at the end.
        cameraController.camera = camera;

        // World: bases with their upgrade images, capture point bars, sky and clouds
        GameObject world = Obj("World");
        GameObject structures = Obj("StructureLayer", world);
        GameObject bases = Obj("Bases", structures);
        SpriteRenderer[] baseSr = new SpriteRenderer[3], incomeSr = new SpriteRenderer[3], attackSr = new SpriteRenderer[3], healthSr = new SpriteRenderer[3];
        for (int c = 0; c < 3; c++)
        {
            GameObject basePivot = Obj(colours[c] + "BasePivot", bases);
            // Each colour's pivot is turned to HostAssets.Rotations[c]. The base sits on the
            // pivot's local y axis, 2 units short of CommanderPosition, so it stands below its
            // commander's radius.
            basePivot.transform.localRotation = Quaternion.Euler(0, 0, HostAssets.Rotations[c]);
            GameObject baseObject = Obj(colours[c] + "Base", basePivot);
            baseObject.transform.localPosition = new Vector3(0, HostAssets.CommanderPosition - 2, 0);
            baseSr[c] = baseObject.AddComponent<SpriteRenderer>();
            // The income, attack and health images are children of the base and get no sprite
            // here. UpgradeTracker receives them through the fields below.
            incomeSr[c] = Obj(colours[c] + "IncomeImage", baseObject).AddComponent<SpriteRenderer>();
            attackSr[c] = Obj(colours[c] + "AttackImage", baseObject).AddComponent<SpriteRenderer>();
            healthSr[c] = Obj(colours[c] + "HealthImage", baseObject).AddComponent<SpriteRenderer>();
        }
        Set(upgradeTracker, "audioManager", audioManager);
        // Each upgrade image set and base set has four sprites from HostAssets.Sprites.
        Set(upgradeTracker, "incomeImages", HostAssets.Sprites("Income", 4));
        Set(upgradeTracker, "attackImages", HostAssets.Sprites("Attack", 4));
        Set(upgradeTracker, "healthImages", HostAssets.Sprites("Health", 4));
        Set(upgradeTracker, "greenBaseImages", HostAssets.Sprites("Nature Base", 4));
        Set(upgradeTracker, "blueBaseImages", HostAssets.Sprites("Frost Base", 4));
        Set(upgradeTracker, "redBaseImages", HostAssets.Sprites("Fire Base", 4));
        // Array slot 0 goes to the green fields, 1 to blue and 2 to red, matching the colour order
        // of the loop above.
        Set(upgradeTracker, "greenBase", baseSr[0]);
        Set(upgradeTracker, "blueBase", baseSr[1]);
        Set(upgradeTracker, "redBase", baseSr[2]);
        Set(upgradeTracker, "greenIncomeImage", incomeSr[0]);
        Set(upgradeTracker, "greenAttackImage", attackSr[0]);
        Set(upgradeTracker, "greenHealthImage", healthSr[0]);
        Set(upgradeTracker, "blueIncomeImage", incomeSr[1]);
        Set(upgradeTracker, "blueAttackImage", attackSr[1]);
        Set(upgradeTracker, "blueHealthImage", healthSr[1]);
        Set(upgradeTracker, "redIncomeImage", incomeSr[2]);
        Set(upgradeTracker, "redAttackImage", attackSr[2]);
        Set(upgradeTracker, "redHealthImage", healthSr[2]);

        GameObject capturePoints = Obj("CapturePoints", structures);
        CapturePointManager capturePointManager = capturePoints.AddComponent<CapturePointManager>();
        // These are the same three sections that HostGame.Status reports as capture points.
        int[] pointSections = { 4, 12, 20 };
        for (int p = 0; p < 3; p++)
        {
            GameObject pointPivot = Obj("CapturePoint" + pointSections[p], capturePoints);
            // The pivot turns 7.5 degrees past its section's own rotation, half of one 15-degree
            // step: 4 gives 67.5, 12 gives 187.5 and 20 gives 307.5.
            pointPivot.transform.localRotation = Quaternion.Euler(0, 0, 15 * pointSections[p] + 7.5f);
            CapturePointBar bar = pointPivot.AddComponent<CapturePointBar>();
            GameObject barObject = Obj("CaptureBar", pointPivot);
            // The bar sits 3 units and the flag 2 units beyond CommanderPosition along the pivot's
            // local y axis.
            barObject.transform.localPosition = new Vector3(0, HostAssets.CommanderPosition + 3, 0);
            barObject.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite("Capture Bar");
            GameObject flag = Obj("CaptureFlag", pointPivot);
            flag.transform.localPosition = new Vector3(0, HostAssets.CommanderPosition + 2, 0);
            flag.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite("Capture Flag");
            Set(bar, "captureBar", barObject.transform);
            Set(bar, "captureFlag", flag.transform);
            Set(bar, "captureSection", sections[pointSections[p]]);
            // The manager's fields are numbered from 1: p=0 (section 4) goes to capturePoint1, and
            // section 20 goes to capturePoint3.
            Set(capturePointManager, "capturePoint" + (p + 1), bar);
        }

        GameObject background = Obj("BackgroundLayers", world);
        SkyManager skyManager = background.AddComponent<SkyManager>();
        GameObject sky = Obj("Sky", background);
        sky.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite("Sky");
        Set(skyManager, "sky", sky.AddComponent<SkyRotation>());
        // There are six clouds, each under its own pivot. The array is a public field of
        // SkyManager, set directly.
        Clouds[] clouds = new Clouds[6];
        for (int i = 0; i < clouds.Length; i++)
        {
            GameObject cloudPivot = Obj("CloudPivot" + i, background);
            GameObject cloud = Obj("Cloud", cloudPivot);
            cloud.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite("Cloud");
            clouds[i] = cloud.AddComponent<Clouds>();
        }
        skyManager.clouds = clouds;

        // ---- Canvas ----
        GameObject canvas = UI("Canvas", null);
        MenuManager menuManager = canvas.AddComponent<MenuManager>();

        // Resources, income, spawn timer, round, turn, capture points
        GameObject resourcePanel = UI("ResourcePanel", canvas);
        resourcePanel.AddComponent<Image>();
        // HostGame.Resources finds this tracker at "/Canvas/ResourcePanel".
        ResourceTracker resourceTracker = resourcePanel.AddComponent<ResourceTracker>();
        Set(resourceTracker, "resourceText", Label("ResourceText", resourcePanel));
        Set(resourceTracker, "incomeText", Label("IncomeText", resourcePanel));
        // The spawn timer and round texts are public fields; resourceText, incomeText and the
        // capture images are private and go through Set.
        resourceTracker.spawnTimerText = Label("SpawnTimerText", resourcePanel);
        resourceTracker.roundCountText = Label("RoundCountText", resourcePanel);
        Set(resourceTracker, "cap4Image", Img("Cap4Image", resourcePanel));
        Set(resourceTracker, "cap12Image", Img("Cap12Image", resourcePanel));
        Set(resourceTracker, "cap20Image", Img("Cap20Image", resourcePanel));
        // GameManager's turn text is placed in the resource panel, although GameManager itself
        // sits on a root object.
        Set(gameManager, "gameTurnText", Label("GameTurnText", resourcePanel));
        Set(upgradeTracker, "resourceTracker", resourceTracker);

        // Inventory: era, upgrades, units
        GameObject inventory = UI("InventoryPanel", canvas);
        inventory.AddComponent<Image>();
        inventory.AddComponent<UnitInventoryManager>();

        GameObject tooltipObject = UI("UpgradeTooltipPanel", inventory);
        tooltipObject.AddComponent<Image>();
        // One tooltip is shared by the era button and every upgrade slot, because UpgradeSlot
        // gives each of them this instance.
        UpgradeTooltip upgradeTooltip = tooltipObject.AddComponent<UpgradeTooltip>();
        Set(upgradeTooltip, "upgradeNameText", Label("UpgradeNameText", tooltipObject));
        Set(upgradeTooltip, "upgradeDescriptionText", Label("UpgradeDescriptionText", tooltipObject));

        GameObject eraHolder = UI("EraHolder", inventory);
        Image eraCooldown = Img("EraCooldown", eraHolder);
        eraCooldown.color = new Color(0, 0, 0, 0.5f);
        // The half-transparent black overlay starts at zero height, because its y scale is 0.
        eraCooldown.transform.localScale = new Vector3(1, 0, 1);
        // HostGame.ClickEra clicks "/Canvas/InventoryPanel/EraHolder/EraButton".
        UpgradeSlot("EraButton", eraHolder, upgradeTooltip); // PhotonPlayerEra adds its onClick listener

        // The general panel has Upgrade0 to Upgrade4 and the units panel has Upgrade0 to Upgrade6,
        // the ranges HostGame.ClickUpgrade takes.
        UpgradePanel("UpgradesPanelGeneral", inventory, upgradeTooltip, 5);
        UpgradePanel("UpgradesPanelUnits", inventory, upgradeTooltip, 7);

        GameObject selection = UI("UnitSelectionPanel", inventory);
        selection.AddComponent<Image>();
        selection.AddComponent<UnitInventory>();
        // UnitSlot0 to UnitSlot6 here. HostGame.BuyUnit maps unit numbers 1 to 7 onto these by
        // subtracting 1.
        UnitSlots(selection, 7);
        // UnitSlots returns the panel, so the Image is added after the 15 slots, UnitSlot0 to
        // UnitSlot14. GetComponentsInChildren returns them in that order, so BuyUnit fills
        // UnitSlot0 first.
        UnitSlots(UI("UnitDeploymentPanelLeft", inventory), 15).AddComponent<Image>();
        UnitSlots(UI("UnitDeploymentPanelRight", inventory), 15).AddComponent<Image>();
        // HostGame.SellUnit drops onto the left panel only. Both panels share the same resource
        // and upgrade trackers.
        SellPanel("UnitSellPanelLeft", inventory, resourceTracker, upgradeTracker);
        SellPanel("UnitSellPanelRight", inventory, resourceTracker, upgradeTracker);

        // Spells (dragged onto the planet) and passives
        GameObject spellPanel = UI("SpellSelectionPanel", canvas);
        spellPanel.AddComponent<Image>();
        spellPanel.AddComponent<SpellManager>();
        // SpellSlot0 to SpellSlot5 are the slot indices HostGame.CastSpell takes.
        for (int i = 0; i < 6; i++)
        {
            Image image = Img("SpellSlot" + i, spellPanel);
            SpellSlot slot = image.gameObject.AddComponent<SpellSlot>();
            Set(slot, "image", image);
            // Each slot's cooldown overlay starts inactive, as a child of that slot's image.
            Image cooldown = Img("Cooldown", image.gameObject, false);
            cooldown.color = new Color(0, 0, 0, 0.5f);
            Set(slot, "cooldown", cooldown.gameObject);
        }

        GameObject passivesPanel = UI("PassivesPanel", canvas);
        passivesPanel.AddComponent<Image>();
        PassivesManager passivesManager = passivesPanel.AddComponent<PassivesManager>();
        GameObject passivesTooltipObject = UI("PassivesTooltipPanel", canvas, false);
        passivesTooltipObject.AddComponent<Image>();
        PassivesTooltip passivesTooltip = passivesTooltipObject.AddComponent<PassivesTooltip>();
        Set(passivesTooltip, "passiveNameText", Label("PassiveNameText", passivesTooltipObject));
        Set(passivesTooltip, "passiveDescriptionText", Label("PassiveDescriptionText", passivesTooltipObject));
        // The passives start with an empty list, not null.
        Set(passivesManager, "startingPassives", new List<Passive>());
        Set(passivesManager, "passivesParent", passivesPanel.transform);
        Set(passivesManager, "passiveSlots", SkillSlots(passivesPanel, "PassiveSlot", 4));
        Set(passivesManager, "passivesTooltip", passivesTooltip);

        // The draggable spell image is a direct, active child of the canvas.
        Image draggable = Img("DraggableSpell", canvas);
        draggable.gameObject.AddComponent<DraggableSpell>();

        // Tutorial
        GameObject tutorialPanel = UI("TutorialPanel", canvas);
        tutorialPanel.AddComponent<Image>();
        TutorialManager tutorial = tutorialPanel.AddComponent<TutorialManager>();
        Set(tutorial, "tutorialText", Label("TutorialText", tutorialPanel));
        // The tutorial arrows start inactive; only the text label is visible at first.
        Set(tutorial, "tutorialArrowA", Img("TutorialArrowA", tutorialPanel, false).gameObject);
        Set(tutorial, "tutorialArrowB", Img("TutorialArrowB", tutorialPanel, false).gameObject);
        Set(tutorial, "doubleArrow", Img("DoubleArrow", tutorialPanel, false).gameObject);
        Set(tutorial, "camera", camera);

        // Chat (hidden in single player)
        GameObject chatObject = UI("Chat", canvas);
        ChatManager chat = chatObject.AddComponent<ChatManager>();
        GameObject chatPanel = UI("ChatPanel", chatObject);
        chatPanel.AddComponent<Image>();
        GameObject scroll = UI("ChatScrollView", chatPanel);
        ScrollRect scrollRect = scroll.AddComponent<ScrollRect>();
        Text chatDisplay = Label("ChatDisplay", scroll);
        // The scroll view's content is the chat display's own RectTransform.
        scrollRect.content = chatDisplay.rectTransform;
        GameObject inputObject = UI("ChatInput", chatPanel);
        inputObject.AddComponent<Image>();
        InputField chatInput = inputObject.AddComponent<InputField>();
        chatInput.textComponent = Label("Text", inputObject);
        chat.chatInput = chatInput;
        Set(chat, "chatPanel", chatPanel);
        Set(chat, "scrollbar", scrollRect);
        Set(chat, "chatDisplay", chatDisplay);

        // Debug overlay: resources and income of all three, frames per second, ping
        GameObject debugPanel = UI("DebugPanel", canvas);
        DebugStuff debug = debugPanel.AddComponent<DebugStuff>();
        Set(debug, "resourceTracker", resourceTracker);
        foreach (string field in new[] { "resourceTextGreen", "resourceTextBlue", "resourceTextRed", "incomeGreen", "incomeBlue", "incomeRed", "framesPerSecond", "ping" })
        {
            // The label name is the field name with its first letter raised: "resourceTextGreen"
            // becomes "ResourceTextGreen" and "ping" becomes "Ping".
            Set(debug, field, Label(char.ToUpper(field[0]) + field.Substring(1), debugPanel));
        }

        // Buttons on the HUD: the menu and hiding the UI, with their tooltip
        GameObject buttonTooltip = UI("ButtonTooltipPanel", canvas, false);
        // One inactive tooltip panel is shared by both HUD buttons.
        buttonTooltip.AddComponent<Image>();
        Label("TooltipText", buttonTooltip);
        Button menuButton = Btn("MenuButton", canvas, menuManager.MenuDisplay, "Menu");
        ButtonTooltip menuTooltip = menuButton.gameObject.AddComponent<ButtonTooltip>();
        Set(menuTooltip, "buttonTooltip", buttonTooltip);
        // Each button sets its tooltip text in a public field, while the shared panel goes through
        // Set.
        menuTooltip.text = "Menu (Esc)";
        Button hideButton = Btn("HideUIButton", canvas, menuManager.CanvasDisplay, "Hide UI");
        ButtonTooltip hideTooltip = hideButton.gameObject.AddComponent<ButtonTooltip>();
        Set(hideTooltip, "buttonTooltip", buttonTooltip);
        hideTooltip.text = "Hide the UI (Z)";

        // Menus: Esc menu, options with settings / exit / quit confirmations, game over, the UI blocker
        Image uiBlocker = Img("UIBlocker", canvas, false);
        // All the menus start inactive. The game's "OptionsMenu" object holds only buttons; the
        // OptionsMenu component goes on SettingsMenu.
        GameObject escMenu = UI("EscMenu", canvas, false);
        escMenu.AddComponent<Image>();
        GameObject optionsMenu = UI("OptionsMenu", canvas, false);
        optionsMenu.AddComponent<Image>();
        GameObject settingsMenu = UI("SettingsMenu", canvas, false);
        settingsMenu.AddComponent<Image>();
        GameObject exitMenu = UI("ExitMenu", canvas, false);
        exitMenu.AddComponent<Image>();
        GameObject quitMenu = UI("QuitMenu", canvas, false);
        quitMenu.AddComponent<Image>();
        // Resume calls the same MenuDisplay as the HUD's MenuButton.
        Btn("ResumeButton", escMenu, menuManager.MenuDisplay, "Resume");
        Btn("OptionsButton", escMenu, () => optionsMenu.SetActive(true), "Options");
        Btn("SettingsButton", optionsMenu, () => settingsMenu.SetActive(true), "Settings");
        Btn("ExitButton", optionsMenu, () => exitMenu.SetActive(true), "Exit to Main Menu");
        Btn("QuitButton", optionsMenu, () => quitMenu.SetActive(true), "Quit to Desktop");
        Btn("BackButton", optionsMenu, menuManager.HideOptionsMenu, "Back");
        // Both menus have a child named YesButton, but their paths, "/Canvas/ExitMenu/YesButton"
        // and "/Canvas/QuitMenu/YesButton", are distinct.
        Btn("YesButton", exitMenu, menuManager.QuitToMainMenu, "Yes");
        Btn("NoButton", exitMenu, () => exitMenu.SetActive(false), "No");
        Btn("YesButton", quitMenu, menuManager.QuitToDesktop, "Yes");
        Btn("NoButton", quitMenu, () => quitMenu.SetActive(false), "No");

        // The settings menu's own BackButton, added by AddOptionsMenu, hides only the settings
        // menu.
        AddOptionsMenu(settingsMenu);

        // The menu is built inactive, so GameObject.Find cannot reach
        // "/Canvas/GameOverMenu/WinLoseText". HostGame.Result returns null until something
        // activates this menu.
        GameObject gameOver = UI("GameOverMenu", canvas, false);
        Image gameOverBackground = gameOver.AddComponent<Image>();
        GameOverMenu gom = gameOver.AddComponent<GameOverMenu>();
        Set(gom, "winLoseText", Label("WinLoseText", gameOver));
        Set(gom, "background", gameOverBackground);
        Button spectate = Btn("SpectateButton", gameOver, menuManager.HideGameOverPanel, "Spectate");
        Btn("MainMenuButton", gameOver, menuManager.QuitToMainMenu, "Main Menu");
        Btn("DesktopButton", gameOver, menuManager.QuitToDesktop, "Quit to Desktop");

        // The menu manager's references are set after every menu, button and the chat exist.
        Set(menuManager, "canvas", canvas);
        Set(menuManager, "escMenu", escMenu);
        Set(menuManager, "gameOverMenu", gameOver);
        Set(menuManager, "optionsMenu", optionsMenu);
        Set(menuManager, "settingsMenu", settingsMenu);
        Set(menuManager, "exitMenu", exitMenu);
        Set(menuManager, "quitMenu", quitMenu);
        Set(menuManager, "uiBlocker", uiBlocker.gameObject);
        Set(menuManager, "spectateButton", spectate.gameObject);
        Set(menuManager, "chatManager", chat);
        Set(menuManager, "gom", gom);

        // Loading screen (hidden once the players are in)
        GameObject loading = UI("LoadingScreenPanel", canvas);
        // The loading screen is built active, and its slider starts at 0 of a 0 to 1 range.
        loading.AddComponent<Image>();
        Set(gameSetup, "loadingScreenPanel", loading);
        Set(gameSetup, "greenImage", Img("GreenImage", loading));
        Set(gameSetup, "blueImage", Img("BlueImage", loading));
        Set(gameSetup, "redImage", Img("RedImage", loading));
        Set(gameSetup, "slider", NewSlider("LoadingSlider", loading, 0, 1, 0));
        Set(gameSetup, "skyManager", skyManager);

        // The camera controller and the audio manager refer to each other. Both links are set
        // here, once both components exist.
        Set(cameraController, "audioManager", audioManager);
        Set(cameraController, "gameManager", gameManager);
        Set(cameraController, "tutorialManager", tutorial);
        Set(cameraController, "chatManager", chat);
        Set(audioManager, "cameraController", cameraController);
    }

    // An upgrade slot: the Era component (image, button, tooltip) on a button
    static Era UpgradeSlot(string name, GameObject parent, UpgradeTooltip tooltip)
    {
        // No listener and an empty caption: the empty string is not null, so Btn does not fall
        // back to the button's name.
        Button button = Btn(name, parent, null, "");
        // The same Era component goes on the era button and on every upgrade slot. It gets the
        // button's own Image and the shared tooltip.
        Era slot = button.gameObject.AddComponent<Era>();
        Set(slot, "image", button.GetComponent<Image>());
        Set(slot, "button", button);
        Set(slot, "upgradesTooltip", tooltip);
        return slot;
    }

    static void UpgradePanel(string name, GameObject parent, UpgradeTooltip tooltip, int count)
    {
        GameObject panel = UI(name, parent);
        panel.AddComponent<Image>();
        UpgradeManager manager = panel.AddComponent<UpgradeManager>();
        // The cooldowns are stored in slot order, so cooldowns[i] is the overlay inside "Upgrade"
        // + i.
        GameObject[] cooldowns = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            Era slot = UpgradeSlot("Upgrade" + i, panel, tooltip);
            // Each overlay is an inactive child named "Cooldown" under its slot, so paths such as
            // "Upgrade2/Cooldown" repeat in both panels.
            Image cooldown = Img("Cooldown", slot.gameObject, false);
            cooldown.color = new Color(0, 0, 0, 0.5f);
            cooldowns[i] = cooldown.gameObject;
        }
        Set(manager, "cooldowns", cooldowns);
    }

    static GameObject UnitSlots(GameObject panel, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Slots are named by index from 0. Each gets a UnitSlot on its own Image object.
            Img("UnitSlot" + i, panel).gameObject.AddComponent<UnitSlot>();
        }
        // The panel is returned so the caller can add components to it after the slots exist.
        return panel;
    }

    static void SellPanel(string name, GameObject parent, ResourceTracker resourceTracker, UpgradeTracker upgradeTracker)
    {
        GameObject panel = UI(name, parent);
        panel.AddComponent<Image>();
        SellUnit sell = panel.AddComponent<SellUnit>();
        // The amount label starts as "Sell Unit". Both sell panels get their own label, but the
        // trackers passed to them are shared.
        Set(sell, "amount", Label("AmountText", panel, "Sell Unit"));
        Set(sell, "resourceTracker", resourceTracker);
        Set(sell, "imageHolder", Img("ImageHolder", panel));
        Set(sell, "upgradeTracker", upgradeTracker);
    }
}
