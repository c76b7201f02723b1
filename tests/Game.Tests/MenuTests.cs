// The main menu's features, played as a player: pick commander and mode, the spell/passive loadout, options, quit,
// connect and change region, quick-start matchmaking with the waiting room, and the single-player start.
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    const string Main = "/Canvas/MainPanel/";
    const string Loadout = "/Canvas/LoadoutPanel/";
    const string Options = "/Canvas/OptionsMenu/";
    const string Multi = "/Canvas/MultiplayerPanel/";

    /// <summary>
    /// Each SkillSlot child gives one entry, in hierarchy order: its spell's name if it has a
    /// spell, otherwise its passive's name, otherwise "-" for an empty slot, so the arrays asserted
    /// below also show where the gaps are.
    /// </summary>
    static string[] SlotNames(string panel) =>
        GameObject.Find(panel).GetComponentsInChildren<SkillSlot>()
            .Select(s => s.spell != null ? s.spell.spellName : s.passive != null ? s.passive.passiveName : "-").ToArray();

    // Runs frames until the condition holds (at most a game minute)
    static void Until(System.Func<bool> condition)
    {
        // Until never fails by itself: when the condition stays false it just returns after 3000
        // frames, and the assertion that follows the call reports the failure.
        for (int i = 0; i < 3000 && !condition(); i++) Engine.Frame();
    }

    /// <summary>
    /// DragAndDrop returning true only means the drag gesture ran. A refused drop still passes
    /// here, so whether a slot's contents changed is checked afterwards through SlotNames.
    /// </summary>
    static void Drag(string from, string to) =>
        Assert.True(Engine.DragAndDrop(GameObject.Find(from), GameObject.Find(to)));

    /// <summary>
    /// Picking a commander button and setting the difficulty dropdown both write
    /// CrossSceneStaticInfo at once. No confirm step is involved, and the loadout panels are
    /// rebuilt for the chosen commander.
    /// </summary>
    [Fact]
    public void PickCommanderAndMode_SetsSelectionDifficultyAndShowsThatLoadout()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        // Before any pick, the loadout opens with Claim Terrain and Flourish, the same first two
        // spells as the Nature game's spell panel in the loadout test.
        Assert.Equal("Claim Terrain", SlotNames(Loadout + "SpellLoadoutPanel")[0]);
        Assert.Equal("Flourish", SlotNames(Loadout + "SpellLoadoutPanel")[1]);

        Assert.True(HostGame.Click(Main + "FireButton"));
        HostGame.Find<Dropdown>(Main + "DifficultyDropdown").value = 2;

        Assert.Equal(2, CrossSceneStaticInfo.CommanderSelection);
        Assert.Equal(2, CrossSceneStaticInfo.singlePlayerDifficulty);
        // Six spell slots with the sixth left empty, three selection slots, four passive slots
        // with the last free, and three passive picks: the empty slots are where optional choices
        // can be dropped.
        Assert.Equal(new[] { "Claim Terrain", "Blaze", "Fireball", "Smoke Screen", "Wildfire", "-" }, SlotNames(Loadout + "SpellLoadoutPanel"));
        Assert.Equal(new[] { "Sandstorm", "Quicksand", "-" }, SlotNames(Loadout + "SpellSelectionPanel"));
        Assert.Equal(new[] { "Fast Research", "Full Refund", "Quick Casting", "-" }, SlotNames(Loadout + "PassiveLoadoutPanel"));
        Assert.Equal(new[] { "Thrifty Research", "Bulk Recruiting", "Land Baron" }, SlotNames(Loadout + "PassiveSelectionPanel"));
        // Opened again, the menu shows the difficulty in force
        HostGame.LoadMainMenu();
        // Reloading the menu builds a new dropdown, which takes its value from the static
        // difficulty set above rather than from a default.
        Assert.Equal(2, HostGame.Find<Dropdown>(Main + "DifficultyDropdown").value);

        // Mode: the tutorial is single player with the tutorial on; quick start is multiplayer without it
        Assert.True(HostGame.Click(Main + "TutorialButton"));
        Assert.True(CrossSceneStaticInfo.singlePlayer);
        Assert.True(CrossSceneStaticInfo.tutorialInProgress);
        // The five spells handed to the game match the five filled Fire loadout slots; the empty
        // sixth slot adds nothing.
        Assert.Equal(5, CrossSceneStaticInfo.CommanderSpells.Count);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Loadout_DraggedOptionalSpellAndPassiveAreInTheGamesPanels()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        HostGame.Click(Main + "NatureButton");

        // An optional spell into the empty sixth slot, then a swap of a selection passive with the free loadout one
        Drag(Loadout + "SpellSelectionPanel/SpellSlot1", Loadout + "SpellLoadoutPanel/SpellSlot5");
        // The first drop fills the free passive slot and empties the selection slot. The second
        // drop lands on that now-filled slot and swaps: its passive, Quick Casting, returns to
        // selection slot 1, which is why the selection panel ends as "-", "Quick Casting",
        // "Thrifty Research".
        Drag(Loadout + "PassiveSelectionPanel/PassiveSlot0", Loadout + "PassiveLoadoutPanel/PassiveSlot3");
        Drag(Loadout + "PassiveSelectionPanel/PassiveSlot1", Loadout + "PassiveLoadoutPanel/PassiveSlot3");
        // A mandatory spell or passive stays: dragged out, or a pick dropped onto it, does nothing
        Drag(Loadout + "SpellLoadoutPanel/SpellSlot0", Loadout + "SpellSelectionPanel/SpellSlot1");
        Drag(Loadout + "PassiveLoadoutPanel/PassiveSlot2", Loadout + "PassiveSelectionPanel/PassiveSlot0");
        Drag(Loadout + "SpellSelectionPanel/SpellSlot0", Loadout + "SpellLoadoutPanel/SpellSlot1");
        Drag(Loadout + "PassiveSelectionPanel/PassiveSlot1", Loadout + "PassiveLoadoutPanel/PassiveSlot0");
        // A spell dropped on a passive slot does nothing
        Drag(Loadout + "SpellSelectionPanel/SpellSlot0", Loadout + "PassiveLoadoutPanel/PassiveSlot1");
        // Tornado is still in selection slot 0 after being dropped on a passive slot. Quicksand's
        // move leaves slot 1 empty.
        Assert.Equal(new[] { "Tornado", "-", "-" }, SlotNames(Loadout + "SpellSelectionPanel"));
        Assert.Equal(new[] { "-", "Quick Casting", "Thrifty Research" }, SlotNames(Loadout + "PassiveSelectionPanel"));

        HostGame.Click(Main + "SinglePlayerButton");
        Until(() => HostGame.Player != null);
        Engine.Frame();

        // The game's spell panel lists the loadout in slot order, with the dragged Quicksand last
        // in the sixth slot.
        Assert.Equal(new[] { "Claim Terrain", "Flourish", "Entangle", "Sprout", "Bloom", "Quicksand" }, SlotNames("/Canvas/SpellSelectionPanel"));
        Assert.Equal(new[] { "Bulk Recruiting", "Land Baron", "Fast Research", "Full Refund" }, SlotNames("/Canvas/PassivesPanel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Options_VolumesSavedAndApplied_ResolutionAndFullscreen()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        Assert.True(HostGame.Click(Main + "OptionsButton"));
        Engine.Frame();
        Dropdown resolutions = HostGame.Find<Dropdown>(Options + "ResolutionDropdown");
        // Four resolutions are offered, and the caption shows the current 1920 x 1080.
        Assert.Equal(4, resolutions.options.Count);
        Assert.Equal("1920 x 1080", resolutions.captionText.text);

        HostGame.Find<Slider>(Options + "MasterSlider").value = 0.01f;
        HostGame.Find<Slider>(Options + "MusicSlider").value = 0.1f;
        HostGame.Find<Slider>(Options + "SfxSlider").value = 1f / 1000f;
        // A slider change is saved to PlayerPrefs and pushed to the mixer at once, without Apply.
        Assert.Equal(0.01f, PlayerPrefs.GetFloat("Master"));
        Assert.True(HostScenes.Mixer.GetFloat("Master", out float master));
        // The asserted mixer levels match 20·log10 of the slider value: 0.01 gives -40, 0.1 gives
        // -20 and 0.001 gives -60.
        Assert.Equal(-40f, master, 3);

        resolutions.value = 0;
        Assert.True(HostGame.Click(Options + "FullscreenToggle"));
        Assert.True(Screen.fullScreen); // nothing changes before Apply
        Assert.True(HostGame.Click(Options + "ApplyButton"));
        // Resolution index 0 is 1280 x 720. It only takes effect, together with the fullscreen
        // toggle, when Apply is clicked.
        Assert.Equal(1280, Screen.currentResolution.width);
        Assert.Equal(720, Screen.currentResolution.height);
        Assert.False(Screen.fullScreen);

        // The next start: a fresh mixer gets the saved volumes from AudioSetup, the sliders show them
        HostScenes.Mixer = new UnityEngine.Audio.AudioMixer();
        HostGame.LoadMainMenu();
        Assert.True(HostScenes.Mixer.GetFloat("Music", out float music));
        Assert.Equal(-20f, music, 3);
        Assert.True(HostScenes.Mixer.GetFloat("SFX", out float sfx));
        Assert.Equal(-60f, sfx, 3);
        HostGame.Click(Main + "OptionsButton");
        Engine.Frame();
        // The slider shows the saved 0.1 rather than the mixer's decibels, and the dropdown and
        // toggle reflect the resolution and windowed mode applied before the reload.
        Assert.Equal(0.1f, HostGame.Find<Slider>(Options + "MusicSlider").value);
        Assert.Equal("1280 x 720", HostGame.Find<Dropdown>(Options + "ResolutionDropdown").captionText.text);
        Assert.False(HostGame.Find<Toggle>(Options + "FullscreenToggle").isOn);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Quit_QuitButtonQuitsTheApplication()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        Assert.False(Engine.QuitCalled);
        Assert.True(HostGame.Click(Main + "QuitButton"));
        Assert.True(Engine.QuitCalled);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Network_ConnectsToBestRegion_ChangeServerMovesRegionAndPingFollows()
    {
        HostGame.Setup();
        PhotonStandIn.HomeRegion = "jp";
        HostGame.LoadMainMenu();
        Text connected = HostGame.Find<Text>(Multi + "ConnectedServerText");
        Text ping = HostGame.Find<Text>(Multi + "PingText");
        Dropdown servers = HostGame.Find<Dropdown>(Multi + "ServerDropdown");

        Assert.Equal("Connected to: Japan. ", connected.text);
        Assert.Equal(13, servers.options.Count);
        Assert.Equal(7, servers.value);
        Assert.NotNull(GameObject.Find(Multi + "QuickStartButton"));
        HostGame.Play(2.1f);
        Assert.Equal("20ms", ping.text);

        servers.value = 5;
        // Changing server disconnects first; the new region's connection follows on later frames,
        // which is why Until waits for the text to change.
        Assert.True(HostGame.Click(Multi + "ServerButton"));
        Assert.Equal("Disconnected.", connected.text);
        Until(() => connected.text != "Disconnected.");  // connects once disconnected
        Assert.Equal("Connected to: Europe. ", connected.text);
        Assert.Equal("eu", PhotonNetwork.CloudRegion);
        Assert.False(PhotonNetwork.OfflineMode);
        Assert.False(PhotonNetwork.InRoom);  // no single-player room for that disconnect
        Assert.NotNull(GameObject.Find(Multi + "QuickStartButton"));
        HostGame.Play(2f);
        // After the move the ping text follows PhotonNetwork.GetPing, which for Europe is above
        // 100 ms, so the text is not left at the earlier 20 ms.
        Assert.Equal(PhotonNetwork.GetPing() + "ms", ping.text);
        Assert.True(PhotonNetwork.GetPing() > 100);
        Assert.Empty(Engine.Errors);
    }

    // Connected in the main menu as that commander, then Quick Start pressed (after HostGame.Setup)
    static void QuickStart(int commander)
    {
        HostGame.LoadMainMenu();
        // CommanderButtons maps the commander index to its main panel button, so the local
        // player's "commander" property is set before Quick Start searches.
        HostGame.Click(Main + HostGame.CommanderButtons[commander]);
        Assert.True(HostGame.Click(Multi + "QuickStartButton"));
        Until(() => PhotonNetwork.InRoom);
        Engine.Frame();
    }

    static Player StandIn(int commander)
    {
        Player p = PhotonStandIn.JoinRemotePlayer();
        PhotonStandIn.SetRemotePlayerProperties(p, new Hashtable { { "commander", commander } });
        Engine.Frame();
        return p;
    }

    /// <summary>
    /// Only RPCs with exactly one argument, that argument being the given actor number, count.
    /// RPC_CurrentPlayers, which carries more arguments, never matches.
    /// </summary>
    static bool Sent(string method, int actor) =>
        PhotonStandIn.SentRpcs.Any(r => r.Method == method && r.Args.Length == 1 && (int)r.Args[0] == actor);

    [Fact]
    public void QuickStart_NoMatchCreatesRoom_MasterAcceptsBootsCountsDownAndStarts()
    {
        HostGame.Setup();
        // The existing room has Frost taken ("b" = 1), so a Frost player finds no match and has to
        // create a room.
        PhotonStandIn.CreateRemoteRoom("NoBlue", new Hashtable { { "g", 0 }, { "b", 1 }, { "r", 0 } });
        QuickStart(1);
        Assert.False(CrossSceneStaticInfo.singlePlayer);
        // No room to join: a room is made for Frost and its waiting room shows
        Room room = PhotonNetwork.CurrentRoom;
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal(3, room.MaxPlayers);
        // The room properties hold one flag per commander (0 free, 1 taken). The creator's own
        // Frost slot is already marked.
        Assert.Equal(1, room.CustomProperties["b"]);
        Assert.Equal(0, room.CustomProperties["g"]);
        Assert.NotNull(GameObject.Find("/Canvas/WaitingRoomPanel"));
        Assert.Null(GameObject.Find(Multi));
        Assert.Equal(room.Name, HostGame.Find<Text>("/Canvas/WaitingRoomPanel/RoomNameText").text);
        Image green = HostGame.Find<Image>("/Canvas/WaitingRoomPanel/GreenImage");
        Assert.Equal(1f, HostGame.Find<Image>("/Canvas/WaitingRoomPanel/BlueImage").color.a);
        Assert.Equal(0.2f, green.color.a, 3);

        Player nature = StandIn(0);
        Assert.True(Sent("RPC_PlayerAccepted", nature.ActorNumber));
        Assert.Equal(1f, green.color.a);
        Engine.Frame();
        // The "g" property only shows up one frame after the acceptance, hence the frame before
        // this check.
        Assert.Equal(1, room.CustomProperties["g"]);

        Player second = StandIn(0);
        // A second Nature is booted because green is taken, and it is never accepted.
        Assert.True(Sent("RPC_BootPlayer", second.ActorNumber));
        Assert.False(Sent("RPC_PlayerAccepted", second.ActorNumber));
        PhotonStandIn.RemoveRemotePlayer(second);
        Engine.Frame();
        Assert.Equal(1f, green.color.a); // the booted player's leaving frees nothing

        Assert.DoesNotContain(PhotonStandIn.SentRpcs, r => r.Method == "RPC_StartTimer");
        StandIn(2);
        // The timer RPC is sent only once the third commander, Red, is accepted.
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "RPC_StartTimer");
        Text countdown = HostGame.Find<Text>("/Canvas/WaitingRoomPanel/CountdownText");
        HostGame.Play(1f);
        Assert.Equal("4", countdown.text);
        // After a total of 5.5 seconds the menu scene is still loaded; half a second more loads
        // scene 1. The countdown showing "4" after one second means it counts down from five.
        HostGame.Play(4.5f);
        Assert.Equal(0, Engine.CurrentSceneIndex);
        HostGame.Play(0.5f);
        Assert.Equal(1, Engine.CurrentSceneIndex);
        // Once the game starts, the room is closed and hidden, so Quick Start searches no longer
        // find it.
        Assert.False(room.IsOpen);
        Assert.False(room.IsVisible);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuickStart_JoinsMatchingRoom_AcceptedThenLeaveReturnsToMultiplayerPanel()
    {
        HostGame.Setup();
        PhotonStandIn.CreateRemoteRoom("Taken", new Hashtable { { "g", 1 }, { "b", 0 }, { "r", 0 } });
        PhotonStandIn.CreateRemoteRoom("Open", new Hashtable { { "g", 0 }, { "b", 1 }, { "r", 0 } });
        QuickStart(0);
        Room room = PhotonNetwork.CurrentRoom;
        // "Taken" already has a Nature player, so a Nature player joins "Open", where green is
        // free, and the remote master keeps the master role.
        Assert.Equal("Open", room.Name);
        Assert.False(PhotonNetwork.IsMasterClient);
        Assert.Equal(0, PhotonNetwork.LocalPlayer.CustomProperties["commander"]);
        // A joiner stays on the multiplayer panel, without the server button, until the master's
        // RPC_PlayerAccepted arrives.
        Assert.Null(GameObject.Find("/Canvas/WaitingRoomPanel")); // until the master accepts
        Assert.Null(GameObject.Find(Multi + "ServerButton"));

        PhotonView view = HostGame.Find<PhotonView>("/QuickStartRoomController");
        // room.Players[1] is the remote master. Both RPCs come from it, through the
        // QuickStartRoomController view.
        PhotonStandIn.ReceiveRpc(room.Players[1], view, "RPC_PlayerAccepted", PhotonNetwork.LocalPlayer.ActorNumber);
        PhotonStandIn.ReceiveRpc(room.Players[1], view, "RPC_CurrentPlayers", PhotonNetwork.LocalPlayer.ActorNumber, 1, -100);
        Engine.Frame();
        Assert.NotNull(GameObject.Find("/Canvas/WaitingRoomPanel"));
        Assert.Equal(1f, HostGame.Find<Image>("/Canvas/WaitingRoomPanel/GreenImage").color.a);
        Assert.Equal(0.2f, HostGame.Find<Image>("/Canvas/WaitingRoomPanel/RedImage").color.a, 3);

        Assert.True(HostGame.Click("/Canvas/WaitingRoomPanel/LeaveButton"));
        // Leaving is asynchronous: the multiplayer panel and its buttons return only after the
        // room is left.
        Until(() => GameObject.Find(Multi + "QuickStartButton") != null);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Null(GameObject.Find("/Canvas/WaitingRoomPanel"));
        Assert.NotNull(GameObject.Find(Multi + "ServerButton"));
        Assert.NotNull(GameObject.Find(Multi + "QuickStartButton"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuickStart_CancelLeavesTheRoom_BootedPlayerSearchesAgain()
    {
        HostGame.Setup();
        Room first = PhotonStandIn.CreateRemoteRoom("Full", new Hashtable { { "g", 0 }, { "b", 1 }, { "r", 0 } });
        // Red is free in "Full", so the Red player joins it.
        QuickStart(2);
        Assert.Same(first, PhotonNetwork.CurrentRoom);

        // Cancel while waiting to be accepted: out of the room, Quick Start offered again
        Assert.True(HostGame.Click(Multi + "QuickCancelButton"));
        Until(() => GameObject.Find(Multi + "QuickStartButton") != null);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Null(GameObject.Find(Multi + "QuickCancelButton"));
        // Cancelling really leaves the room: only the remote master is left in it.
        Assert.Single(first.Players);

        Assert.True(HostGame.Click(Multi + "QuickStartButton"));
        Until(() => PhotonNetwork.InRoom);
        Assert.Same(first, PhotonNetwork.CurrentRoom);
        // The master gave the red spot to another player and boots us: we leave, search again, then make our own room
        first.CustomProperties["r"] = 1;
        PhotonStandIn.ReceiveRpc(first.Players[1], HostGame.Find<PhotonView>("/QuickStartRoomController"), "RPC_BootPlayer", PhotonNetwork.LocalPlayer.ActorNumber);
        Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != first);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal(1, PhotonNetwork.CurrentRoom.CustomProperties["r"]);
        Assert.Single(first.Players);
        Assert.NotNull(GameObject.Find("/Canvas/WaitingRoomPanel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SinglePlayerStart_LoadsGameOfflineAsChosenCommanderAndDifficulty()
    {
        HostGame.StartSinglePlayer(2, 2);
        Assert.Equal(1, Engine.CurrentSceneIndex);
        Assert.True(PhotonNetwork.OfflineMode);
        Assert.True(CrossSceneStaticInfo.singlePlayer);
        Assert.Equal(2, CrossSceneStaticInfo.singlePlayerDifficulty);
        Assert.Equal(2, CrossSceneStaticInfo.CommanderSelection);
        // Single player runs in an offline room for one player.
        Assert.Equal(1, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.NotNull(HostGame.Player);
        HostGame.Play(0.5f);
        // The unit panel and the camera rotation follow the chosen commander, index 2.
        Assert.Same(HostGame.Commanders[2].commanderUnits[0],
            HostGame.Find<UnitSlot>("/Canvas/InventoryPanel/UnitSelectionPanel/UnitSlot0").unit);
        Assert.Equal(HostGame.Commanders[2].commanderRotation,
            GameObject.Find("/CameraPivot").transform.rotation.eulerAngles.z, 2);
        Assert.True(HostGame.Player.gameTurn > 0);
        Assert.Empty(Engine.Errors);

        // With no connection to Photon, it starts all the same
        HostGame.Setup();
        // "none" as the fixed region keeps the menu from connecting, so the single-player button
        // has to work while disconnected and still switch to offline mode.
        PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "none";
        HostGame.LoadMainMenu();
        Until(() => !PhotonNetwork.IsConnected);
        Assert.True(HostGame.Click(Main + "SinglePlayerButton"));
        Until(() => HostGame.Player != null);
        Assert.True(PhotonNetwork.OfflineMode);
        Assert.Empty(Engine.Errors);
    }
}
