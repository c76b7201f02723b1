/*
 * Runs a Photon waiting room with three commander slots (green, blue, red), each held by at most
 * one player, and loads the multiplayer scene once all three are filled. On joining, each client
 * publishes its chosen commander as a player property. The master client reacts in
 * OnPlayerPropertiesUpdate: it accepts or boots that player, then broadcasts the slot owners so
 * every client's PlayerReady state and images match. When the master sees all slots taken, it
 * tells every client to run the countdown in Update, and when that expires the master closes the
 * room and loads the scene. A player leaving cancels the countdown and frees their slot if they
 * held one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class QuickStartRoomController : MonoBehaviourPunCallbacks
{
    [SerializeField] private QuickStartLobbyController quickStartLobbyController = null;
    [SerializeField] private int multiplayerSceneIndex = 0;

    [SerializeField] private GameObject waitingRoomPanel = null;
    [SerializeField] private GameObject multiplayerPanel = null;
    [SerializeField] private Image greenImage = null;
    [SerializeField] private Image blueImage = null;
    [SerializeField] private Image redImage = null;
    [SerializeField] private Text roomName = null;
    [SerializeField] private Text countdown = null;

    [SerializeField] private GameObject serverDropdown = null;
    [SerializeField] private GameObject serverButton = null;

    private PhotonView photonView;

    /// <summary>
    /// -100 marks an empty slot. RPC_CurrentPlayers treats any value not above 0 as empty.
    /// </summary>
    private int greenActorNum = -100;
    private int blueActorNum = -100;
    private int redActorNum = -100;

    /// <summary>
    /// Update shows the truncated timer, so from 5.9 the display reads 5 for about 0.9 s, then 4
    /// down to 0 for about a second each, before StartGame runs once the timer drops below 0.
    /// </summary>
    private float countdownTime = 5.9f;

    private bool greenPlayer;
    private bool bluePlayer;
    private bool redPlayer;

    private float startTimer;
    /// <summary>
    /// Set only by RPC_StartTimer; cleared when the countdown ends, a player leaves, or
    /// ResetUiStuff runs.
    /// </summary>
    private bool starting;

    // Start is called before the first frame update
    void Start()
    {
        startTimer = countdownTime;
        photonView = GetComponent<PhotonView>();
    }

    // Update is called once per frame
    void Update()
    {
        // The InRoom check stops the countdown from ticking after this client has left the room.
        if (PhotonNetwork.InRoom && starting)
        {
            startTimer -= Time.deltaTime;
            countdown.text = ((int)startTimer).ToString();

            if (startTimer < 0)
            {
                // Clearing the flag before StartGame keeps later frames from calling it again.
                starting = false;
                countdown.text = "0";
                StartGame();
            }
        }
    }

    /// <summary>
    /// Registers for Photon callbacks so this object receives room events only while it is enabled.
    /// </summary>
    public override void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    public override void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public override void OnJoinedRoom()
    {
        // A room has been joined, so the lobby controller is told to stop searching.
        quickStartLobbyController.SetKeepSearching(false);

        if (CrossSceneStaticInfo.singlePlayer)
        {
            StartGame();
        }
        else
        {
            serverDropdown.SetActive(false);
            serverButton.SetActive(false);
            
            SetPlayerProperties();

            // The master sets up its waiting room at once and claims its own slot directly. Other
            // clients wait for RPC_PlayerAccepted before showing the waiting room.
            if (PhotonNetwork.IsMasterClient)
            {
                SetupWaitingRoom();
                PlayerReady(CrossSceneStaticInfo.CommanderSelection, true, PhotonNetwork.LocalPlayer.ActorNumber);
            }
        }
    }

    /// <summary>
    /// Copies selections 0 to 2 as they are. Any other selection is stored as 999, which matches no
    /// case in OnPlayerPropertiesUpdate or OnPlayerLeftRoom, so that player is neither accepted nor
    /// booted.
    /// </summary>
    private void SetPlayerProperties()
    {
        Hashtable ht = new Hashtable(); // Create Hashtable

        switch (CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                ht.Add("commander", 0);
                break;
            case 1:
                ht.Add("commander", 1);
                break;
            case 2:
                ht.Add("commander", 2);
                break;
            default:
                ht.Add("commander", 999);
                break;
        }

        PhotonNetwork.LocalPlayer.SetCustomProperties(ht);
    }

    private void SetupWaitingRoom()
    {
        multiplayerPanel.SetActive(false);
        waitingRoomPanel.SetActive(true);
        roomName.text = PhotonNetwork.CurrentRoom.Name;
        countdown.text = "...";
    }

    /// <summary>
    /// Only the master decides slot ownership. Its own property change is skipped because
    /// OnJoinedRoom already claimed its slot.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (targetPlayer.Equals(PhotonNetwork.LocalPlayer)) { return; }

            Debug.Log("player Id " + targetPlayer.ActorNumber + " | commander " + (int)changedProps["commander"]);

            switch((int)changedProps["commander"])
            {
                case 0:
                    if (!greenPlayer)
                    {
                        PlayerReady(0, true, targetPlayer.ActorNumber);
                        ChangeRoomProperties(0, 1);
                        // Sent to Others because the master has already updated its own state
                        // through PlayerReady. The accepted client opens its waiting room, then
                        // every other client syncs all three slot owners. Example: if actor 1 owns
                        // green and actor 3 also picks green, actor 3 receives RPC_BootPlayer
                        // instead and leaves.
                        photonView.RPC("RPC_PlayerAccepted", RpcTarget.Others, targetPlayer.ActorNumber);
                        photonView.RPC("RPC_CurrentPlayers", RpcTarget.Others, greenActorNum, blueActorNum, redActorNum);
                    }
                    else
                    {
                        photonView.RPC("RPC_BootPlayer", RpcTarget.Others, targetPlayer.ActorNumber);
                    }
                    break;
                case 1:
                    if (!bluePlayer)
                    {
                        PlayerReady(1, true, targetPlayer.ActorNumber);
                        ChangeRoomProperties(1, 1);
                        photonView.RPC("RPC_PlayerAccepted", RpcTarget.Others, targetPlayer.ActorNumber);
                        photonView.RPC("RPC_CurrentPlayers", RpcTarget.Others, greenActorNum, blueActorNum, redActorNum);
                    }
                    else
                    {
                        photonView.RPC("RPC_BootPlayer", RpcTarget.Others, targetPlayer.ActorNumber);
                    }
                    break;
                case 2:
                    if (!redPlayer)
                    {
                        PlayerReady(2, true, targetPlayer.ActorNumber);
                        ChangeRoomProperties(2, 1);
                        photonView.RPC("RPC_PlayerAccepted", RpcTarget.Others, targetPlayer.ActorNumber);
                        photonView.RPC("RPC_CurrentPlayers", RpcTarget.Others, greenActorNum, blueActorNum, redActorNum);
                    }
                    else
                    {
                        photonView.RPC("RPC_BootPlayer", RpcTarget.Others, targetPlayer.ActorNumber);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Runs on every client, so each one cancels its countdown. A slot is freed only if the leaving
    /// actor is its recorded owner, so a booted player who chose the same commander does not clear
    /// the real owner's slot.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (starting)
        {
            starting = false;
            startTimer = countdownTime;
            countdown.text = "...";
        }

        switch ((int)otherPlayer.CustomProperties["commander"])
        {
            case 0:
                if (otherPlayer.ActorNumber.Equals(greenActorNum))
                {
                    PlayerReady(0, false, -100);
                    ChangeRoomProperties(0, 0);
                }
                break;
            case 1:
                if (otherPlayer.ActorNumber.Equals(blueActorNum))
                {
                    PlayerReady(1, false, -100);
                    ChangeRoomProperties(1, 0);
                }
                break;
            case 2:
                if (otherPlayer.ActorNumber.Equals(redActorNum))
                {
                    PlayerReady(2, false, -100);
                    ChangeRoomProperties(2, 0);
                }
                break;
        }
    }

    /// <summary>
    /// Mirrors slot occupancy into room properties under keys g, b and r: 1 when taken, 0 when
    /// freed. Commander values other than 0 to 2 send an empty table.
    /// </summary>
    private void ChangeRoomProperties(int commander, int value)
    {
        Hashtable ht = new Hashtable();

        switch (commander)
        {
            case 0:
                ht.Add("g", value);
                break;
            case 1:
                ht.Add("b", value);
                break;
            case 2:
                ht.Add("r", value);
                break;
        }

        PhotonNetwork.CurrentRoom.SetCustomProperties(ht);
    }

    /// <summary>
    /// Replaces this client's view of all three slots with the master's. Each PlayerReady call also
    /// runs CheckReadyPlayers, which does nothing off the master.
    /// </summary>
    [PunRPC]
    private void RPC_CurrentPlayers(int green, int blue, int red)
    {
        if(green > 0)
        {
            PlayerReady(0, true, green);
        }
        else { PlayerReady(0, false, -100); }

        if (blue > 0)
        {
            PlayerReady(1, true, blue);
        }
        else { PlayerReady(1, false, -100); }
        
        if (red > 0)
        {
           PlayerReady(2, true, red);
        }
        else { PlayerReady(2, false, -100); }
    }

    [PunRPC]
    private void RPC_PlayerAccepted(int actorNum)
    {
        // The RPC goes to every other client, so each one checks whether it is the addressed
        // actor.
        if(PhotonNetwork.LocalPlayer.ActorNumber.Equals(actorNum))
        {
            Debug.Log("Accepted");
            SetupWaitingRoom();
        }
    }

    [PunRPC]
    private void RPC_BootPlayer(int actorNum)
    {
        if (PhotonNetwork.LocalPlayer.ActorNumber.Equals(actorNum))
        {
            Debug.Log("Booted");
            SpotTaken();
        }
    }

    /// <summary>
    /// ChangeImages runs before the actor number is stored, which is fine because the images depend
    /// only on the flags. Every slot change ends with a check for a full room.
    /// </summary>
    private void PlayerReady(int commander, bool value, int actorNum)
    {
        switch(commander)
        {
            case 0:
                greenPlayer = value;
                ChangeImages();
                greenActorNum = actorNum;
                break;
            case 1:
                bluePlayer = value;
                ChangeImages();
                blueActorNum = actorNum;
                break;
            case 2:
                redPlayer = value;
                ChangeImages();
                redActorNum = actorNum;
                break;
        }
        CheckReadyPlayers();
    }

    private void CheckReadyPlayers()
    {
        // RPC_StartTimer targets All, including the master, so every client starts its own local
        // countdown from its own startTimer.
        if (PhotonNetwork.IsMasterClient && greenPlayer && bluePlayer && redPlayer)
        {
            photonView.RPC("RPC_StartTimer", RpcTarget.All);
        }
    }

    /// <summary>
    /// Taken slots are drawn fully opaque and free slots at 0.2 alpha.
    /// </summary>
    private void ChangeImages()
    {
        if (greenPlayer)
            greenImage.color = new Color(1f, 1f, 1f, 1f);
        else
            greenImage.color = new Color(1f, 1f, 1f, 0.2f);

        if (bluePlayer)
            blueImage.color = new Color(1f, 1f, 1f, 1f);
        else
            blueImage.color = new Color(1f, 1f, 1f, 0.2f);

        if (redPlayer)
            redImage.color = new Color(1f, 1f, 1f, 1f);
        else
            redImage.color = new Color(1f, 1f, 1f, 0.2f);
    }

    [PunRPC]
    private void RPC_StartTimer()
    {
        starting = true;
    }

    private void StartGame()
    {
        // Only the master loads the level. It first closes and hides the room so no new players
        // join the match.
        if (PhotonNetwork.IsMasterClient)
        {
            Debug.Log("Starting Game");
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
            PhotonNetwork.LoadLevel(multiplayerSceneIndex);
        }
    }

    public void LeaveRoom()
    {
        StartCoroutine(PlayerLeft());
    }

    /// <summary>
    /// Restores the lobby UI only after the client is no longer in a room, checking once per frame.
    /// </summary>
    IEnumerator PlayerLeft()
    {
        quickStartLobbyController.QuickCancel();

        while (PhotonNetwork.InRoom)
        {
            yield return null;
        }

        serverDropdown.SetActive(true);
        serverButton.SetActive(true);
        waitingRoomPanel.SetActive(false);
        multiplayerPanel.SetActive(true);

    }

    private void SpotTaken()
    {
        // Re-enables searching before leaving, so the booted player goes on looking for another
        // room.
        quickStartLobbyController.SetKeepSearching(true);
        if (PhotonNetwork.InRoom)
            PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// Clears the slot flags, images and countdown, but leaves the stored actor numbers unchanged.
    /// </summary>
    public void ResetUiStuff()
    {
        greenPlayer = false;
        bluePlayer = false;
        redPlayer = false;
        greenImage.color = new Color(1f, 1f, 1f, 0.2f);
        blueImage.color = new Color(1f, 1f, 1f, 0.2f);
        redImage.color = new Color(1f, 1f, 1f, 0.2f);

        starting = false;
        startTimer = countdownTime;
        countdown.text = "...";
    }
}
