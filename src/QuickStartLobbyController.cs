using System.Collections;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Matchmaking by commander colour: each room tracks which of g, b and r is taken.
/// </summary>
public class QuickStartLobbyController : MonoBehaviourPunCallbacks
{
    [SerializeField] private GameObject quickStartButton;
    [SerializeField] private GameObject quickCancelButton;
    [SerializeField] private QuickStartRoomController quickStartRoomController;
    [SerializeField] private GameObject serverDropdown;
    [SerializeField] private GameObject serverButton;

    private bool keepSearching;
    private bool singlePlayerDisconnect;
    private Hashtable expectedCustomRoomProperties = new Hashtable();

    private int roomSize;

    public override void OnConnectedToMaster()
    {
        // Offline rooms are created directly by SinglePlayer, so the online lobby UI is skipped.
        if (PhotonNetwork.OfflineMode )
        {
            return;
        }

        quickStartRoomController.ResetUiStuff();

        if (keepSearching)
        {
            Debug.Log("Search");
            AttemptToJoin();
        }
        else
        {
            serverDropdown.SetActive(true);
            serverButton.SetActive(true);

            // Lets the master client's scene loads carry every player in the room along.
            PhotonNetwork.AutomaticallySyncScene = true;
            quickStartButton.SetActive(true);
        }
    }

    // Attempt to do the quick start button stuffs (buttons and joining)
    public void QuickStart()
    {
        quickStartButton.SetActive(false);
        quickCancelButton.SetActive(true);
        AttemptToJoin();
    }

    // Try to join an EXISTING room (filtered by tags)
    public void AttemptToJoin()
    {
        // Matches only rooms where this commander's colour is still 0, meaning untaken. An unknown
        // commander keeps the previous filter.
        switch (CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                expectedCustomRoomProperties = new Hashtable() { { "g", 0 } };
                break;
            case 1:
                expectedCustomRoomProperties = new Hashtable() { { "b", 0 } };
                break;
            case 2:
                expectedCustomRoomProperties = new Hashtable() { { "r", 0 } };
                break;
            default:
                break;
        }


        Debug.Log("Quick start Finding available room for " + CrossSceneStaticInfo.CommanderSelection);

        PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, 3);
    }

    // Called when starting a game via the single player button
    public void SinglePlayer()
    {
        Debug.Log("Single Player start");

        if(PhotonNetwork.OfflineMode || !PhotonNetwork.IsConnected)
        {
            PhotonNetwork.OfflineMode = true; // Not connected (no Photon): no disconnect to wait for
            CreateRoom();
        }
        else
        {
            // Offline mode is entered only once OnDisconnected confirms a client-initiated
            // disconnect.
            singlePlayerDisconnect = true;
            PhotonNetwork.Disconnect(); // Disconnect before sinfle player game starts
        }
    }

    // Called when disconnected
    public override void OnDisconnected(DisconnectCause cause)
    {
        if (cause.Equals(DisconnectCause.DisconnectByClientLogic) && singlePlayerDisconnect)
        {
            PhotonNetwork.OfflineMode = true;// Set offline mode as we have just disconnected on our own accord
            CreateRoom();
        }
    }

    // Called when player tries to join the room with quick start but failed
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("Failed to join a room");
        // No open room for this colour, so host one instead.
        CreateRoom();
    }

    // Called to create a room with corresponding commander, to be joined by one or more players
    private void CreateRoom()
    {
        // These keys must be lobby-visible for the JoinRandomRoom filter to match them.
        string[] roomPropertiesInLobby = { "g", "b", "r" };
        // The upper bound is exclusive, so the value ranges from 0 to 999999. Each retry after a
        // failed create draws a new one.
        int randomRoomName = Random.Range(0, 1000000);

        Hashtable customProperties = new Hashtable(); // Setup the hash tables

        // Set room sizes for single player
        if (CrossSceneStaticInfo.singlePlayer)
        {
            roomSize = 1;
        }
        else
        {
            roomSize = 3;
        }

        // Assign tags on hashtable for corresponding commander
        switch (CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                customProperties = new Hashtable() { { "g", 1 }, { "b", 0 }, { "r", 0 } };
                break;
            case 1:
                customProperties = new Hashtable() { { "g", 0 }, { "b", 1 }, { "r", 0 } };
                break;
            case 2:
                customProperties = new Hashtable() { { "g", 0 }, { "b", 0 }, { "r", 1 } };
                break;
            default:
                break;
        }

        Debug.Log("Creating room of size " + roomSize);

        RoomOptions roomOps = new RoomOptions() { CustomRoomPropertiesForLobby = roomPropertiesInLobby, CustomRoomProperties = customProperties, IsVisible = true, IsOpen = true, MaxPlayers = (byte)roomSize }; // Setup the room options with above values

        if (PhotonNetwork.OfflineMode)
        {
            PhotonNetwork.CreateRoom("Room_" + randomRoomName, roomOps); // Create a room offline
            Debug.Log("OFFLINE: " + randomRoomName);
        }
        else
        {
            PhotonNetwork.CreateRoom("Room_" + randomRoomName + "_" + PhotonNetwork.CloudRegion.Replace("/*", ""), roomOps); // Create a room online by connecting to the master
            Debug.Log("ONLINE " + randomRoomName);
        }
    }

    // Called if failed to create room
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("Failed to create room... trying again");
        CreateRoom();
    }

    // Called to cancel the matchmaking process
    public void QuickCancel()
    {
        // Outside a room there is nothing to leave, and the cancel button stays visible.
        if (PhotonNetwork.InRoom)
        {
            quickCancelButton.SetActive(false);
            PhotonNetwork.LeaveRoom(); // Leave a created room
        }
    }

    public void SetKeepSearching(bool value)
    {
        keepSearching = value;
    }
}
