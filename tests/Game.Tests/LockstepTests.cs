// The game scene's setup and loading, and the lockstep turns: single player, multiplayer with two stand-in
// players (turn events, confirmations, waiting, lag), and the confirmation and lag rules of PhotonPlayerManager.
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LockstepTests
{
    const string Loading = "/Canvas/LoadingScreenPanel/";

    /// <summary>
    /// Set by StartOnline and read by the helpers below; each test sets them again.
    /// </summary>
    static Player blue, red;

    /// <summary>
    /// Capped, so a condition that never comes true ends in a failing assert instead of a hung
    /// test.
    /// </summary>
    static void Until(System.Func<bool> condition, int frames = 3000)
    {
        for (int i = 0; i < frames && !condition(); i++) Engine.Frame();
    }

    // As Nature through the menu's quick start, with Frost and Fire stand-ins accepted: the countdown loads the game scene
    static GameSetupController StartOnline()
    {
        HostGame.Setup();
        HostGame.LoadMainMenu();
        HostGame.Click("/Canvas/MainPanel/NatureButton");
        HostGame.Click("/Canvas/MultiplayerPanel/QuickStartButton");
        Until(() => PhotonNetwork.InRoom);
        blue = PhotonStandIn.JoinRemotePlayer();
        red = PhotonStandIn.JoinRemotePlayer();
        PhotonStandIn.SetRemotePlayerProperties(blue, new Hashtable { { "commander", 1 } });
        PhotonStandIn.SetRemotePlayerProperties(red, new Hashtable { { "commander", 2 } });
        // Scene index 1 is the game scene the countdown loads.
        Until(() => Engine.CurrentSceneIndex == 1);
        Engine.Frame();
        return HostGame.Find<GameSetupController>("/GameSetup");
    }

    /// <summary>
    /// Arguments are the commander and its ready flag.
    /// </summary>
    static void LoadingReady(Player p, int commander) =>
        PhotonStandIn.ReceiveRpc(p, HostGame.Find<PhotonView>("/GameSetup"), "RPC_LoadingPlayerReady", commander, true);

    // Online game with both stand-ins loaded and the local player's first turn done
    static PhotonPlayerManager StartOnlineGame()
    {
        StartOnline();
        LoadingReady(blue, 1);
        LoadingReady(red, 2);
        Until(() => HostGame.Player != null && HostGame.Player.gameTurn == 1);
        return HostGame.Player;
    }

    /// <summary>
    /// Event code 1 is a turn event: [0] commander, [1] turn (a long), [3] claimed terrain
    /// sections, [7] 15 unit slots, [8] lag. The other fields go out empty or zeroed.
    /// </summary>
    static void TurnEvent(Player p, int commander, long turn, int[] unitsRight = null, int[] terrain = null, int lag = 0) =>
        PhotonStandIn.ReceiveEvent(p, 1, new object[] { commander, turn, new int[0], terrain ?? new int[0], new string[0], new int[0], new int[15], unitsRight ?? new int[15], lag });

    /// <summary>
    /// Event code 2 is a confirmation: [0] the commander whose event is confirmed, [1] the turn,
    /// [2] the confirmer.
    /// </summary>
    static void Confirm(Player from, int confirmer, int eventCommander, long turn) =>
        PhotonStandIn.ReceiveEvent(from, 2, new object[] { eventCommander, turn, confirmer });

    // Both stand-ins' part of a turn: their turn events and their confirmations of the others' events
    static void StandInsTurn(long turn, bool redConfirms = true, int lag = 0)
    {
        TurnEvent(blue, 1, turn, lag: lag);
        TurnEvent(red, 2, turn);
        Confirm(blue, 1, 0, turn);
        Confirm(blue, 1, 2, turn);
        if (redConfirms)
        {
            Confirm(red, 2, 0, turn);
            Confirm(red, 2, 1, turn);
        }
    }

    // Runs frames; the stand-ins play turn t once the local player is at turn t + offset (at once for turn 1)
    static long answered;
    static void Play(PhotonPlayerManager player, int frames, int offset = 0, int lag = 0)
    {
        // The extra pass after the last frame sends answers that fell due on it, without running
        // another frame.
        for (int i = 0; i <= frames; i++)
        {
            // A loop, so it catches up on several turns at once. Turn 1 ignores the offset, since
            // with offset 1 the game would wait at turn 1 for an answer due only at turn 2.
            while (player.gameTurn >= answered + 1 + (answered == 0 ? 0 : offset))
            {
                answered++;
                // Only answers while all three players are in the room.
                if (PhotonNetwork.CurrentRoom.PlayerCount == 3) StandInsTurn(answered, lag: lag);
            }
            if (i < frames) Engine.Frame();
        }
    }

    static object[] SentTurn(byte code, long turn) =>
        PhotonStandIn.SentEvents.Where(e => e.Code == code).Select(e => (object[])e.Content).LastOrDefault(d => (long)d[1] == turn);

    [Fact]
    public void Setup_SinglePlayerHidesLoadingAndCreatesPlayer()
    {
        HostGame.StartSinglePlayer(0);
        Assert.NotNull(HostGame.Player);
        Assert.True(HostGame.Player.GetComponent<PhotonView>().IsMine);
        Assert.Null(GameObject.Find("/Canvas/LoadingScreenPanel"));
        HostGame.Play(0.2f);
        Assert.True(HostGame.Player.gameTurn > 0);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Setup_MultiplayerReadyRpcsLightImages_AllThreeFillBarAndStartTheGame()
    {
        GameSetupController setup = StartOnline();
        Engine.Frame();
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "RPC_SetupSeed");
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "RPC_LoadingPlayerReady" && (int)r.Args[0] == 0 && (bool)r.Args[1]);
        PhotonPlayerManager player = HostGame.Player;
        Assert.NotNull(player);
        Assert.Equal(1f, HostGame.Find<Image>(Loading + "GreenImage").color.a);
        // A commander that is not ready yet shows at 0.2 alpha.
        Assert.Equal(0.2f, HostGame.Find<Image>(Loading + "BlueImage").color.a, 3);

        LoadingReady(blue, 1);
        HostGame.Play(1f);
        Assert.Equal(1f, HostGame.Find<Image>(Loading + "BlueImage").color.a);
        Assert.Equal(0.2f, HostGame.Find<Image>(Loading + "RedImage").color.a, 3);
        Assert.False(setup.CheckPlayers());
        // With a player missing, the first turn does not even start.
        Assert.Equal(0, player.gameFrame); // the game waits for everyone
        Assert.Equal(0, HostGame.Find<Slider>(Loading + "LoadingSlider").value);

        LoadingReady(red, 2);
        HostGame.Play(1f);
        Assert.True(setup.CheckPlayers());
        Assert.Equal(1, player.gameTurn);
        Slider bar = HostGame.Find<Slider>(Loading + "LoadingSlider");
        // The bar is part-filled one second after the last player is ready and full after 2.1 s.
        Assert.InRange(bar.value, 0.3f, 0.7f);
        HostGame.Play(1.1f);
        Assert.Equal(1f, bar.value, 3);
        Assert.Null(GameObject.Find("/Canvas/LoadingScreenPanel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Lockstep_SinglePlayerTurnsAndQueuedActionsTwoTurnsLater()
    {
        HostGame.StartSinglePlayer(0);
        PhotonPlayerManager player = HostGame.Player;
        Assert.Equal(8, player.gameTurnLength);
        Until(() => player.gameTurn == 3, 200);
        Assert.Equal(0, player.gameFrame);
        // One turn: gameTurnLength steps, then the turn's own step
        HostGame.Play(0.02f * 8);
        Assert.Equal(3, player.gameTurn);
        HostGame.Play(0.02f);
        Assert.Equal(4, player.gameTurn);
        Assert.Equal("4", HostGame.Find<Text>("/Canvas/ResourcePanel/GameTurnText").text);

        Assert.True(HostGame.BuyUnit(1, true));
        Until(() => player.gameTurn == 6, 100);   // sent with turn 5, for turn 7
        Assert.True(player.GreenRight == null || player.GreenRight.All(u => u == null));
        Until(() => player.gameTurn == 7, 100);
        Assert.Same(HostGame.Commanders[0].commanderUnits[0], player.GreenRight[0]);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Lockstep_MultiplayerEventsConfirmationsWaitingAndStandInActions()
    {
        PhotonPlayerManager player = StartOnlineGame();
        answered = 0;
        object[] sent = SentTurn(1, 1);
        Assert.Equal(0, (int)sent[0]);
        Assert.Equal(15, ((int[])sent[7]).Length);
        // Turn events go to the others only; the local player applies its own.
        Assert.Equal(ReceiverGroup.Others, PhotonStandIn.SentEvents.First(e => e.Code == 1).Receivers);

        Play(player, 12 * 4);
        // 12 * 4 = 48 frames take the game from turn 1 to turn 5.
        Assert.Equal(5, player.gameTurn);
        // We confirm blue's and red's turn 3 events to the others
        foreach (int c in new[] { 1, 2 })
            Assert.Contains(PhotonStandIn.SentEvents, e => e.Code == 2 && e.Receivers == ReceiverGroup.Others && ((object[])e.Content).SequenceEqual(new object[] { c, 3L, 0 }));

        // Red's confirmations of the next turn go missing: the turn after it ends and the game waits
        long n = player.gameTurn + 1;
        Until(() => player.gameTurn == n, 20);
        StandInsTurn(n, redConfirms: false);
        Until(() => player.gameTurn == n + 1, 20);
        StandInsTurn(n + 1);
        HostGame.Play(0.5f);
        Assert.Equal(n + 1, player.gameTurn);
        // The game has been held for more than 10 counts of lag while red's confirmations were
        // missing.
        Assert.True(player.lagCount > 10);
        Confirm(red, 2, 0, n);
        Confirm(red, 2, 1, n);
        Engine.RunFrames(2);
        Assert.Equal(n + 2, player.gameTurn);

        // A stand-in's turn event with units and terrain is applied two turns later; its +1 lag lengthens the turns
        long turn = player.gameTurn;
        int[] units = new int[15];
        units[0] = 2;
        // Red's claim of the same section comes first: claims go in commander order on every client, so Red's is last
        TurnEvent(red, 2, turn, terrain: new[] { 10 });
        TurnEvent(blue, 1, turn, units, new[] { 10 }, 1);
        Confirm(blue, 1, 0, turn); Confirm(blue, 1, 2, turn); Confirm(red, 2, 0, turn); Confirm(red, 2, 1, turn);
        // Set by hand so Play does not send this turn's events again.
        answered = turn;
        while (player.gameTurn < turn + 1) Play(player, 1);
        Assert.Equal(Enums.Tag.Yellow, HostGame.Terrain.terrainSections[10].tagCheck);
        // The +1 lag is not applied yet; the length rises to 12 only once the turn is applied,
        // below.
        Assert.Equal(11, player.gameTurnLength);
        while (player.gameTurn < turn + 2) Play(player, 1);
        Assert.Equal(Enums.Tag.Red, HostGame.Terrain.terrainSections[10].tagCheck);
        Assert.Same(HostGame.Commanders[1].commanderUnits[1], player.BlueRight[0]);
        Assert.Equal(12, player.gameTurnLength);
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(0)]    // on time: confirmations of the current turn
    [InlineData(1)]    // a turn late: confirmations of the previous turn
    [InlineData(-1)]   // a turn early: the next turn's counter
    [InlineData(-2)]   // two turns early: kept per turn (GameTurnConfirmation), counted when that turn comes
    public void Rules_ConfirmationsCountForPreviousCurrentNextAndLaterTurns(int offset)
    {
        PhotonPlayerManager player = StartOnlineGame();
        answered = 0;
        Play(player, 12 * 8, offset);
        Assert.Equal(9, player.gameTurn);
        // Answers within a turn either way cause no waiting, so the turns keep their length of 11.
        Assert.Equal(0, player.lagCount);
        Assert.Equal(11, player.gameTurnLength);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Rules_OneMissingConfirmationHolds_TwoAndOnePlayerRooms()
    {
        PhotonPlayerManager player = StartOnlineGame();
        answered = 0;
        // Turn 1 needs all six confirmations: one missing holds the game
        TurnEvent(blue, 1, 1); TurnEvent(red, 2, 1);
        // Five of the six confirmations: only red's confirmation of blue's event is missing.
        Confirm(blue, 1, 0, 1); Confirm(blue, 1, 2, 1); Confirm(red, 2, 0, 1);
        HostGame.Play(0.5f);
        Assert.Equal(1, player.gameTurn);
        Confirm(red, 2, 1, 1);
        answered = 1;
        Play(player, 12 * 2);
        Assert.Equal(3, player.gameTurn);

        // Red leaves: two players need two confirmations a turn (blue's of ours, ours of blue's)
        PhotonStandIn.RemoveRemotePlayer(red);
        // 36 frames are three 12-frame turns, from turn 3 to turn 6.
        for (int i = 0; i < 12 * 3; i++)
        {
            while (player.gameTurn > answered)
            {
                answered++;
                TurnEvent(blue, 1, answered);
                Confirm(blue, 1, 0, answered);
            }
            Engine.Frame();
        }
        Assert.Equal(6, player.gameTurn);

        // Blue leaves too: alone, nothing to wait for
        PhotonStandIn.RemoveRemotePlayer(blue);
        // 36 steps of 0.02 s are three more turns with nobody to wait for.
        HostGame.Play(12 * 3 * 0.02f);
        Assert.Equal(9, player.gameTurn);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Rules_MasterSendsLagAfterWaiting_LagCappedAndLowered()
    {
        PhotonPlayerManager player = StartOnlineGame();
        answered = 0;
        Play(player, 12 * 2);
        // The stand-ins' answers for the next turn are late: we wait, then our next turn event asks for +1 and our own turns lengthen too
        long late = player.gameTurn + 1;
        // No answers are sent for the late turn, so the local player waits.
        answered = late;
        Until(() => player.gameTurn == late + 1 && player.gameFrame == player.gameTurnLength, 60);
        HostGame.Play(0.1f);
        Assert.Equal(late + 1, player.gameTurn);
        Assert.True(player.lagCount > 0);
        StandInsTurn(late);
        StandInsTurn(late + 1);
        answered = late + 1;
        Until(() => player.gameTurn == late + 2, 20);
        // Index 8 of the turn event is its lag request.
        Assert.Equal(1, (int)SentTurn(1, late + 2)[8]);
        Assert.Equal(0, player.lagCount);
        // The local turns lengthen as well: 11 now, and 12 after the turns below.
        Assert.Equal(11, player.gameTurnLength);
        Play(player, 12 * 3);
        Assert.Equal(12, player.gameTurnLength);
        // Once the waiting is over, the next event asks for no more lag.
        Assert.Equal(0, (int)SentTurn(1, late + 3)[8]);

        // Blue's events ask for +1 every turn: the turns lengthen up to 25 and no further; then -1 shortens them
        int frames = 0;
        while (player.gameTurnLength < 25 && frames++ < 2000) Play(player, 1, 0, 1);
        Assert.Equal(25, player.gameTurnLength);
        // At length 25 a turn is 26 frames, so this is four more turns of +1 requests.
        Play(player, 26 * 4, 0, 1);
        Assert.Equal(25, player.gameTurnLength);
        Play(player, 26 * 4, 0, -1);
        Assert.InRange(player.gameTurnLength, 21, 24);
        // and no shorter than a single player's 8 steps: the turns go on
        Play(player, 26 * 30, 0, -1);
        // 8 is the floor: shorter requests no longer shorten the turns.
        Assert.Equal(8, player.gameTurnLength);
        long turn = player.gameTurn;
        // At length 8 a turn takes 9 frames, so 27 frames are three turns.
        Play(player, 9 * 3, 0, -1);
        Assert.Equal(turn + 3, player.gameTurn);
        Assert.Empty(Engine.Errors);
    }
    [Fact]
    public void Lockstep_JoinerLoadsTheMastersSceneAndNeverSendsLag()
    {
        HostGame.Setup();
        Room room = PhotonStandIn.CreateRemoteRoom("Open", new Hashtable { { "g", 0 }, { "b", 1 }, { "r", 0 } });
        HostGame.LoadMainMenu();
        HostGame.Click("/Canvas/MainPanel/NatureButton");
        HostGame.Click("/Canvas/MultiplayerPanel/QuickStartButton");
        Until(() => PhotonNetwork.InRoom);
        // Players is keyed by actor number; actor 1 created the room and is the master.
        blue = room.Players[1];
        red = PhotonStandIn.JoinRemotePlayer(new Hashtable { { "commander", 2 } });
        // The master's LoadLevel: the room's scene property brings the joiner along
        PhotonStandIn.SetRemoteRoomProperties(blue, new Hashtable { { "curScn", 1 } });
        Until(() => Engine.CurrentSceneIndex == 1);
        Engine.Frame();
        Assert.False(PhotonNetwork.IsMasterClient);
        // The joiner is not the master, so it never sends the seed.
        Assert.DoesNotContain(PhotonStandIn.SentRpcs, r => r.Method == "RPC_SetupSeed");
        LoadingReady(blue, 1);
        LoadingReady(red, 2);
        Until(() => HostGame.Player != null && HostGame.Player.gameTurn == 1);
        PhotonPlayerManager player = HostGame.Player;
        answered = 0;
        Play(player, 12 * 2);

        // Waiting on late answers counts lag, but only the master asks the others to slow down
        long late = player.gameTurn + 1;
        answered = late;
        Until(() => player.lagCount > 0, 60);
        StandInsTurn(late);
        StandInsTurn(late + 1);
        answered = late + 1;
        Until(() => player.gameTurn == late + 2, 20);
        // The joiner has counted lag, yet its turn event still asks for none.
        Assert.Equal(0, (int)SentTurn(1, late + 2)[8]);
        Assert.True(player.lagCount > 0);
        Assert.Empty(Engine.Errors);
    }
}
