// The game's interface around the battle: camera, sky and clouds, chat, the esc and game-over menus, the tutorial
// and the debug overlay, each played through the host's scenes as a player (and stand-in players) would.
using System.Collections.Generic;
using System.Linq;
using Photon.Chat;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class InterfaceTests
{
    /// <summary>
    /// Scene-root path; the camera and its controller sit under this pivot, and the planet's view
    /// angle is read from the pivot's z rotation.
    /// </summary>
    const string Pivot = "/CameraPivot";
    /// <summary>
    /// Half of a 1920 x 1080 screen, so drags start in the middle of the view.
    /// </summary>
    static readonly Vector3 ScreenCentre = new Vector3(960, 540, 0);

    // Setup, the main menu, quick start as that commander; two stand-in players take the other commanders and the
    // waiting room counts down into the game scene. Returns the stand-in players.
    static List<Player> StartOnline(int commander)
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        HostGame.Click("/Canvas/MainPanel/" + HostGame.CommanderButtons[commander]);
        // The multiplayer panel takes some frames to appear after a commander is picked; the
        // capped wait lets the Click assert below report a missing button instead of hanging.
        for (int i = 0; i < 50 && GameObject.Find("/Canvas/MultiplayerPanel/QuickStartButton") == null; i++) Engine.Frame();
        Assert.True(HostGame.Click("/Canvas/MultiplayerPanel/QuickStartButton"));
        // Three frames let the quick start reach a room before the other players join it.
        Engine.RunFrames(3);
        List<Player> others = new List<Player>();
        // Each remote player takes one of the commanders 0-2 other than the local one, so all
        // three are taken and the countdown can start.
        for (int c = 0; c < 3; c++)
        {
            if (c == commander) continue;
            Player p = PhotonStandIn.JoinRemotePlayer();
            PhotonStandIn.SetRemotePlayerProperties(p, new Hashtable { { "commander", c } });
            others.Add(p);
        }
        // Up to 1000 frames covers the waiting room's countdown and the game scene's load; the
        // player exists only once that scene has set it up.
        for (int i = 0; i < 1000 && HostGame.Player == null; i++) Engine.Frame();
        Assert.NotNull(HostGame.Player);
        return others;
    }

    /// <summary>
    /// Press and release land on separate frames, so key-down and key-up are each seen on exactly
    /// one frame.
    /// </summary>
    static void Key(KeyCode key)
    {
        Engine.PressKey(key);
        Engine.Frame();
        Engine.ReleaseKey(key);
        Engine.Frame();
    }

    /// <summary>
    /// Unity reports local Euler angles in [0, 360), so 0 and 360 never both appear; compare angles
    /// through Turn.
    /// </summary>
    static float Angle(string path) => GameObject.Find(path).transform.localEulerAngles.z;

    // Signed difference b - a of two angles, in (-180, 180]
    static float Turn(float a, float b)
    {
        // C#'s % keeps the sign of b - a, so d is in (-360, 360) here and the two steps below fold
        // it into (-180, 180]. Example: a = 350, b = 10 gives -340, then +20.
        float d = (b - a) % 360f;
        if (d > 180f) d -= 360f;
        if (d <= -180f) d += 360f;
        return d;
    }

    // One notch of the scroll wheel, then frames until the zoom has finished
    static void Scroll(float notch)
    {
        CameraController controller = HostGame.Find<CameraController>(Pivot + "/Main Camera");
        Engine.SetAxis("Mouse ScrollWheel", notch);
        Engine.Frame();
        // Setting the axis back to zero after one frame means only one notch is read.
        Engine.SetAxis("Mouse ScrollWheel", 0);
        // Reads the controller's private zooming flag; the cap of 100 frames keeps a zoom that
        // never ends from hanging the test.
        for (int i = 0; i < 100 && HostGame.Field<bool>(controller, "zooming"); i++) Engine.Frame();
    }

    // Holds the left button at the screen centre, moves the mouse right by dx and lets go
    static void DragMouse(float dx, params GameObject[] underPointer)
    {
        // Whatever is set under the pointer decides whether the press counts as over the UI; it is
        // cleared again at the end so later input is not blocked.
        Engine.SetObjectsUnderPointer(underPointer);
        Engine.SetMousePosition(ScreenCentre);
        Engine.SetMouseButton(0, true);
        // The button goes down one frame before the mouse moves, so the drag starts exactly at the
        // centre.
        Engine.Frame();
        Engine.SetMousePosition(ScreenCentre + new Vector3(dx, 0, 0));
        Engine.RunFrames(10);
        Engine.SetMouseButton(0, false);
        Engine.Frame();
        Engine.SetObjectsUnderPointer();
    }

    static double AudioArea() => HostGame.Field<FInt>(HostGame.Find<AudioManager>("/Audio"), "audioArea").ToDouble();
    static double AudioCentre() => HostGame.Field<FInt>(HostGame.Find<AudioManager>("/Audio"), "camZ").ToDouble();

    // A commander (0-2) dies in battle: its commander unit takes a deadly blow from another colour
    static void KillCommander(int commander)
    {
        foreach (Queue<GameObject> units in HostGame.Find<PoolManager>("/PoolManager").GetUnitDictionary().Values)
        {
            foreach (GameObject unit in units)
            {
                UnitStats stats = unit.GetComponentInChildren<UnitStats>();
                // Relies on unitTag's numeric value matching the commander index 0-2.
                if (stats != null && stats.isCommander && (int)unit.GetComponentInChildren<UnitManager>().unitTag == commander)
                {
                    // Damage equal to the current health is deadly. The blow comes from Red when
                    // commander 1 dies and from Blue otherwise, so the attacker is never the
                    // victim's own colour.
                    stats.TakeDamage(stats.currentHealth, commander == 1 ? Enums.Tag.Red : Enums.Tag.Blue);
                    return;
                }
            }
        }
        // Reached only when no pooled unit is that commander's commander unit.
        Assert.Fail("no commander " + commander);
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so this is false both for a missing object and
    /// for an inactive one or one under an inactive parent.
    /// </summary>
    static bool Shown(string path) => GameObject.Find(path) != null;

    // ---------- camera ----------

    [Fact]
    public void Camera_KeysDragAndScroll_MoveThePivotZoomAndTheAudioAreaFollows()
    {
        HostGame.StartSinglePlayer(0);
        Camera camera = HostGame.Find<Camera>(Pivot + "/Main Camera");

        // Nature's six keys turn the planet to its six views; the audio area's centre follows
        var views = new (string key, float z)[] { ("TopRight", 300), ("BotRight", 240), ("Bot", 180), ("BotLeft", 120), ("TopLeft", 60), ("Top", 0) };
        foreach ((string key, float z) in views)
        {
            Key(HostGame.Manager.keys[key]);
            // Turn makes the Top view's 0 match an angle reported as 360.
            Assert.Equal(0f, Turn(z, Angle(Pivot)), 3);
            Assert.Equal(z, AudioCentre(), 2);
        }

        // Dragging right with the left button turns the planet with the mouse, and it stays when let go
        DragMouse(100);
        float dragged = Angle(Pivot);
        // A 100-pixel drag turns the planet by between 1 and 10 degrees.
        Assert.InRange(Turn(0, dragged), 1f, 10f);
        // Twenty frames after release the angle must not change: there is no snap back to a view
        // and no drift.
        Engine.RunFrames(20);
        Assert.Equal(dragged, Angle(Pivot), 3);
        Assert.Equal(dragged, AudioCentre(), 1);
        // Dragged left past 0, the audio area's centre goes round with the planet
        Key(HostGame.Manager.keys["Top"]);
        DragMouse(-100);
        Assert.InRange(Angle(Pivot), 350f, 359f);
        Assert.Equal(Angle(Pivot), AudioCentre(), 1);

        // The scroll wheel zooms out one level and back in; the audio area widens and narrows with it
        Assert.Equal(10f, camera.orthographicSize);
        Assert.Equal(31, AudioArea());
        Scroll(-0.1f);
        Engine.Frame();
        Assert.Equal(15f, camera.orthographicSize);
        Assert.Equal(38.5f, camera.transform.localPosition.y, 3);
        Assert.Equal(46, AudioArea());
        Scroll(0.1f);
        Engine.Frame();
        Assert.Equal(10f, camera.orthographicSize);
        Assert.Equal(31, AudioArea());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Camera_ZoomStopsAtItsLimits_DragOverAPanelDoesNotTurn_KeysFollowTheCommander()
    {
        HostGame.StartSinglePlayer(1);
        Camera camera = HostGame.Find<Camera>(Pivot + "/Main Camera");
        CameraController controller = camera.GetComponent<CameraController>();

        // Frost's views: Top is its own base at 240, Bot faces the far side at 60
        Assert.Equal(240f, Angle(Pivot), 3);
        Key(HostGame.Manager.keys["Bot"]);
        Assert.Equal(60f, Angle(Pivot), 3);
        Key(HostGame.Manager.keys["Top"]);
        Assert.Equal(240f, Angle(Pivot), 3);

        // A drag that starts over a panel of the UI does not turn the planet
        DragMouse(100, GameObject.Find("/Canvas/InventoryPanel"));
        Assert.Equal(240f, Angle(Pivot), 3);

        // Closest zoom 5 (smallest audio area), no further
        for (int i = 0; i < 4; i++) Scroll(0.1f);
        Engine.Frame();
        Assert.Equal(5f, camera.orthographicSize);
        Assert.Equal(18, AudioArea());

        // Out to 20: animations still on; then the whole planet at 60: animations off, no audio area; no further
        for (int i = 0; i < 5; i++) Scroll(-0.1f);
        Engine.Frame();
        Assert.Equal(20f, camera.orthographicSize);
        Assert.False(controller.disableAnimations);
        Assert.Equal(65, AudioArea());
        Scroll(-0.1f);
        Scroll(-0.1f);
        Engine.Frame();
        Assert.Equal(60f, camera.orthographicSize);
        // At the whole-planet zoom the camera sits on the pivot itself.
        Assert.Equal(0f, camera.transform.localPosition.y, 3);
        Assert.True(controller.disableAnimations);
        Assert.Equal(0, AudioArea());
        Assert.Empty(Engine.Errors);
    }

    // ---------- sky and clouds ----------

    [Fact]
    public void Sky_MenuCloudsDrift_GameCloudsAndSkyTurnWithTheGameSteps()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        Transform[] menuClouds = Enumerable.Range(0, 3).Select(i => GameObject.Find("/MainMenuCloud" + i).transform).ToArray();
        float[] x0 = menuClouds.Select(t => t.position.x).ToArray();
        Engine.RunSeconds(1);
        // Each menu cloud drifts left between 0.39 and 0.71 units in one second.
        for (int i = 0; i < 3; i++) Assert.InRange(x0[i] - menuClouds[i].position.x, 0.39f, 0.71f);
        // The left one leaves the screen (x < -15) and comes back from the right
        Engine.RunSeconds(12);
        Assert.True(menuClouds[0].position.x > 10f, "menu cloud did not come back: " + menuClouds[0].position.x);

        HostGame.Click("/Canvas/MainPanel/SinglePlayerButton");
        for (int i = 0; i < 100 && HostGame.Player == null; i++) Engine.Frame();
        string[] clouds = Enumerable.Range(0, 6).Select(i => "/World/BackgroundLayers/CloudPivot" + i).ToArray();
        float[] a0 = clouds.Select(Angle).ToArray();
        float sky0 = Angle("/World/BackgroundLayers/Sky");
        // The six clouds must have distinct angles, with some on each half, so both turning
        // directions below get tested.
        Assert.True(a0.Distinct().Count() == 6, "clouds not spread round the planet: " + string.Join(", ", a0));
        Assert.Contains(a0, a => a < 180);
        Assert.Contains(a0, a => a > 180);

        // 100 game steps: the sky turns 1 degree a second clockwise; each cloud 0.3-1.5 degrees a second, clockwise
        // on the left half of the planet (z < 180), anticlockwise on the right
        HostGame.Play(2);
        // Clockwise is a falling z angle: 1 degree a second for 2 seconds gives -2.
        Assert.Equal(-2f, Turn(sky0, Angle("/World/BackgroundLayers/Sky")), 2);
        for (int i = 0; i < 6; i++)
        {
            // Left-half clouds get their sign flipped so that movement in the expected direction
            // is always positive. 0.3 to 1.5 degrees a second over 2 s gives 0.6 to 3.0, widened
            // by 0.01.
            float moved = Turn(a0[i], Angle(clouds[i])) * (a0[i] < 180 ? -1 : 1);
            Assert.InRange(moved, 0.59f, 3.01f);
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Sky_TheMastersSeedDecidesTheClouds()
    {
        List<Player> others = StartOnline(0);
        // The seed RPC goes out a frame after the game scene starts.
        Engine.Frame();
        PhotonStandIn.SentRpc seedRpc = PhotonStandIn.SentRpcs.Single(r => r.Method == "RPC_SetupSeed");
        // Buffered, so a client that joins later still gets the seed; via the server, so the
        // master receives its own call the same way as the others.
        Assert.Equal(RpcTarget.AllBufferedViaServer, seedRpc.Target);
        int seed = (int)seedRpc.Args[0];
        // The seed is PhotonNetwork.Time in whole seconds, taken at most a second ago.
        Assert.InRange(seed, (int)PhotonNetwork.Time - 1, (int)PhotonNetwork.Time);
        Transform[] clouds = Enumerable.Range(0, 6).Select(i => GameObject.Find("/World/BackgroundLayers/CloudPivot" + i + "/Cloud").transform).ToArray();
        // The layout records each cloud's angle, scale and height, enough to tell two skies apart.
        string Layout() => string.Join(" ", clouds.Select(c => c.parent.localEulerAngles.z + "/" + c.localScale.x + "/" + c.localPosition.y));
        string layout = Layout();

        // Any client given the same seed builds the same sky (whatever its random generator did before); another seed another sky
        PhotonStandIn.ReceiveRpc(others[0], seedRpc.View, "RPC_SetupSeed", seed);
        Engine.RunFrames(2);
        Assert.Equal(layout, Layout());
        PhotonStandIn.ReceiveRpc(others[0], seedRpc.View, "RPC_SetupSeed", seed + 1);
        Engine.RunFrames(2);
        Assert.NotEqual(layout, Layout());
        Assert.Empty(Engine.Errors);
    }

    // ---------- chat ----------

    [Fact]
    public void Chat_ConnectsToTheRoomsChannel_ShowsMessagesFromOthersAndSendsTypedOnes()
    {
        StartOnline(0);
        Engine.RunFrames(3);
        ChatManager chat = HostGame.Find<ChatManager>("/Canvas/Chat");
        Text display = HostGame.Find<Text>("/Canvas/Chat/ChatPanel/ChatScrollView/ChatDisplay");
        ChatClient client = HostGame.Field<ChatClient>(chat, "chatClient");
        // Chat uses the chat application id from the Photon settings, and the commander's name as
        // its user id.
        Assert.Equal(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat, client.AppId);
        Assert.Equal("Nature", client.UserId);
        string room = PhotonNetwork.CurrentRoom.Name;

        // A message from Frost on the room's channel shows up
        PhotonStandIn.ChatFrom("Frost", room, "hi");
        Engine.Frame();
        Assert.Contains("Frost : hi", display.text);

        // The input shows only once Enter is pressed; then W types instead of turning the camera
        Assert.False(Shown("/Canvas/Chat/ChatPanel/ChatInput"));
        Key(KeyCode.Return);
        Assert.True(chat.chatInput.isFocused);
        float z = Angle(Pivot);
        Key(KeyCode.W);
        // While the input has focus, W must not reach the camera controls.
        Assert.Equal(z, Angle(Pivot));

        // At most 100 characters; Enter sends the message to the room and it shows for the sender too
        chat.chatInput.text = new string('w', 150);
        // The input field's character limit cuts text that is set in code as well.
        Assert.Equal(100, chat.chatInput.text.Length);
        chat.chatInput.text = "gg wp";
        Key(KeyCode.Return);
        // One more frame for the sent message to come back and be shown.
        Engine.Frame();
        PhotonStandIn.ChatMessage sent = Assert.Single(PhotonStandIn.SentChatMessages);
        Assert.Equal((room, "Nature", "gg wp"), (sent.Channel, sent.Sender, (string)sent.Message));
        // The input is cleared once a message is sent.
        Assert.Equal("", chat.chatInput.text);
        // Each line is "sender : message" followed by a newline, in order of arrival.
        Assert.EndsWith("Frost : hi\nNature : gg wp\n", display.text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Chat_NotInSinglePlayer()
    {
        HostGame.StartSinglePlayer(0);
        Engine.Frame();
        Assert.False(Shown("/Canvas/Chat/ChatPanel"));
        Key(KeyCode.Return);
        Assert.Empty(PhotonStandIn.SentChatMessages);
        Assert.Empty(Engine.Errors);
    }

    // ---------- esc menu, hide UI, game over, quitting ----------

    [Fact]
    public void Menus_EscAndZ_ThenVictory_QuitToDesktopAndToMainMenu()
    {
        HostGame.StartSinglePlayer(0);

        // The menu button's tooltip
        Engine.PointerEnter(GameObject.Find("/Canvas/MenuButton"));
        Assert.Equal("Menu (Esc)", HostGame.Find<Text>("/Canvas/ButtonTooltipPanel/TooltipText").text);
        Engine.PointerExit(GameObject.Find("/Canvas/MenuButton"));
        Assert.False(Shown("/Canvas/ButtonTooltipPanel"));

        // Esc opens and closes the esc menu, closing its options too
        Key(KeyCode.Escape);
        Assert.True(Shown("/Canvas/EscMenu"));
        Assert.True(HostGame.Click("/Canvas/EscMenu/OptionsButton"));
        Key(KeyCode.Escape);
        Assert.False(Shown("/Canvas/EscMenu"));
        Assert.False(Shown("/Canvas/OptionsMenu"));

        // Z hides and shows the whole UI; Esc on a hidden UI brings it back with the menu
        Key(KeyCode.Z);
        // Z deactivates the whole canvas, not just its panels.
        Assert.False(Shown("/Canvas"));
        Key(KeyCode.Z);
        Assert.True(Shown("/Canvas/InventoryPanel"));
        Key(KeyCode.Z);
        Key(KeyCode.Escape);
        Assert.True(Shown("/Canvas/EscMenu"));
        Key(KeyCode.Escape);

        // One enemy down: the game goes on; both down: victory, nothing to spectate
        KillCommander(1);
        // Result stays null while no game-over panel is shown.
        Assert.Null(HostGame.Result());
        KillCommander(2);
        Assert.Equal("VICTORY", HostGame.Result());
        // endGame is set on victory; a defeat leaves it false, because spectating lets the game
        // run on.
        Assert.True(HostGame.Manager.endGame);
        Assert.False(Shown("/Canvas/GameOverMenu/SpectateButton"));
        Assert.True(Shown("/Canvas/UIBlocker"));
        // After game over, Esc hides the game-over panel and a second Esc brings it back.
        Key(KeyCode.Escape);
        Assert.Null(HostGame.Result());
        Key(KeyCode.Escape);
        Assert.Equal("VICTORY", HostGame.Result());

        // Offline, quitting is at once
        Assert.True(HostGame.Click("/Canvas/GameOverMenu/DesktopButton"));
        Assert.True(Engine.QuitCalled);
        // The main menu button still works here because the test host keeps running frames after
        // Quit.
        Assert.True(HostGame.Click("/Canvas/GameOverMenu/MainMenuButton"));
        Engine.Frame();
        Assert.Equal("Main Menu", Engine.CurrentSceneName);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Menus_DefeatThenSpectateUntilAnotherCommanderWins()
    {
        HostGame.StartSinglePlayer(0);
        KillCommander(0);
        Assert.Equal("DEFEAT", HostGame.Result());
        Assert.False(HostGame.Manager.endGame);
        Assert.True(HostGame.Click("/Canvas/GameOverMenu/SpectateButton"));
        Assert.Null(HostGame.Result());
        long turn = HostGame.Player.gameTurn;
        HostGame.Play(1);
        // Spectating lets the turns go on after the local commander is dead.
        Assert.True(HostGame.Player.gameTurn > turn);

        // Esc brings the game-over panel back, not the esc menu
        Key(KeyCode.Escape);
        Assert.Equal("DEFEAT", HostGame.Result());
        Assert.False(Shown("/Canvas/EscMenu"));

        KillCommander(2);
        // Nature and then Fire are dead, so Frost is the last commander left.
        Assert.Equal("FROST WINS", HostGame.Result());
        Assert.False(Shown("/Canvas/GameOverMenu/SpectateButton"));
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Menus_QuittingOnlineDisconnectsFirst(bool toDesktop)
    {
        StartOnline(0);
        Engine.RunFrames(3);
        ChatManager chat = HostGame.Find<ChatManager>("/Canvas/Chat");
        ChatClient client = HostGame.Field<ChatClient>(chat, "chatClient");
        Text display = HostGame.Find<Text>("/Canvas/Chat/ChatPanel/ChatScrollView/ChatDisplay");
        string room = PhotonNetwork.CurrentRoom.Name;

        Key(KeyCode.Escape);
        Assert.True(HostGame.Click("/Canvas/EscMenu/OptionsButton"));
        // Quitting to the desktop and exiting to the main menu each have their own confirmation
        // menu.
        string menu = toDesktop ? "/Canvas/QuitMenu" : "/Canvas/ExitMenu";
        Assert.True(HostGame.Click(toDesktop ? "/Canvas/OptionsMenu/QuitButton" : "/Canvas/OptionsMenu/ExitButton"));
        Assert.True(HostGame.Click(menu + "/YesButton"));
        // Two frames for the disconnect, the quit and the scene change to happen.
        Engine.RunFrames(2);
        if (toDesktop)
        {
            Assert.True(Engine.QuitCalled);
            Assert.False(PhotonNetwork.IsConnected);
        }
        else
        {
            Assert.Equal("Main Menu", Engine.CurrentSceneName);
            Assert.False(PhotonNetwork.InRoom);
            // The chat left the room's channel: what is said there no longer arrives
            PhotonStandIn.ChatFrom("Frost", room, "bye");
            // Service pumps the chat client, so a message still subscribed to would be delivered
            // right here.
            client.Service();
            Assert.DoesNotContain("bye", display.text);
        }
        Assert.Empty(Engine.Errors);
    }

    // ---------- tutorial ----------

    [Fact]
    public void Tutorial_StepsAdvanceAsThePlayerDoesEachThing()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        Assert.True(HostGame.Click("/Canvas/MainPanel/TutorialButton"));
        for (int i = 0; i < 100 && HostGame.Player == null; i++) Engine.Frame();
        // The tutorial runs as a single-player game, with both flags carried across scenes.
        Assert.True(CrossSceneStaticInfo.singlePlayer && CrossSceneStaticInfo.tutorialInProgress);
        TutorialManager tutorial = HostGame.Find<TutorialManager>("/Canvas/TutorialPanel");
        Text text = HostGame.Find<Text>("/Canvas/TutorialPanel/TutorialText");
        Camera camera = HostGame.Find<Camera>(Pivot + "/Main Camera");
        Assert.Equal(1, tutorial.tutorialStep);
        Assert.StartsWith("Unlock new units", text.text);

        Assert.True(HostGame.ClickEra());
        Assert.Equal(2, tutorial.tutorialStep);
        Assert.True(Shown("/Canvas/TutorialPanel/DoubleArrow"));
        Assert.True(HostGame.BuyUnit(1, false));
        Assert.Equal(3, tutorial.tutorialStep);
        Assert.False(Shown("/Canvas/TutorialPanel/DoubleArrow"));
        // The AI's claims don't end the step: only the player's own claim does
        HostGame.Play(10f);
        Assert.Equal(3, tutorial.tutorialStep);
        Assert.True(HostGame.CastSpell(0, 0));
        HostGame.Play(0.5f);
        Assert.Equal(4, tutorial.tutorialStep);
        Assert.True(HostGame.ClickUpgrade(true, 0));
        Assert.Equal(5, tutorial.tutorialStep);
        Assert.Equal(10f, camera.orthographicSize);
        // At step 5 the camera is put back to zoom 10 at 300, Nature's TopRight view.
        Assert.Equal(300f, Angle(Pivot), 3);

        // Sentries after 5 s, then the whole planet
        HostGame.Play(5.1f);
        Assert.Equal(6, tutorial.tutorialStep);
        Assert.True(Shown("/Canvas/TutorialPanel/TutorialArrowB"));
        HostGame.Play(5.1f);
        Assert.Equal(7, tutorial.tutorialStep);
        Assert.Equal(60f, camera.orthographicSize);

        // Zooming in, then turning the planet, finish it; the panel goes 5 s later
        Scroll(0.1f);
        Assert.Equal(8, tutorial.tutorialStep);
        DragMouse(100);
        Assert.StartsWith("Congratulations", text.text);
        HostGame.Play(5.1f);
        Assert.False(CrossSceneStaticInfo.tutorialInProgress);
        Assert.False(Shown("/Canvas/TutorialPanel"));
        Assert.Empty(Engine.Errors);
    }

    // ---------- debug overlay ----------

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DebugOverlay_ShowsAllResourcesAndIncomes_FpsAndPingEverySecond(bool online)
    {
        if (online) StartOnline(0); else HostGame.StartSinglePlayer(0);
        const string panel = "/Canvas/DebugPanel/";
        Text fps = HostGame.Find<Text>(panel + "FramesPerSecond");
        Text ping = HostGame.Find<Text>(panel + "Ping");
        Assert.False(Shown("/Canvas/TutorialPanel"));
        Engine.RunFrames(10);
        // The overlay writes nothing until a whole second has gone by.
        Assert.Equal("", fps.text);

        HostGame.Play(1);
        // 50 frames a second is one game step every 0.02 s.
        Assert.Equal("50", fps.text);
        // Offline there is no ping, so the overlay shows "OFF".
        Assert.Equal(online ? PhotonNetwork.GetPing().ToString() : "OFF", ping.text);
        if (!online)
        {
            // A purchase changes the resources, so the overlay has to show updated amounts and not
            // just the starting ones.
            Assert.True(HostGame.BuyUnit(1, false));
            Engine.Frame();
        }
        string[] colours = { "Green", "Blue", "Red" };
        for (int c = 0; c < 3; c++)
        {
            // The overlay shows each amount as the default string of its double value.
            Assert.Equal(HostGame.Resources.GetResourceAmount(c).ToDouble().ToString(), HostGame.Find<Text>(panel + "ResourceText" + colours[c]).text);
            Assert.Equal(HostGame.Resources.GetIncomeAmount(c).ToDouble().ToString(), HostGame.Find<Text>(panel + "Income" + colours[c]).text);
        }
        Assert.Empty(Engine.Errors);
    }
}
