/*
 * Connects the menu to Photon and lets the player choose a server region from a dropdown. Start
 * connects with the project settings and fills the dropdown, and Update refreshes the ping label
 * every two seconds. OnConnectedToMaster maps the region actually joined back to a dropdown index
 * and a label. ChangeServer disconnects and stores the chosen region token, and the connection to
 * that region is made either at once or in OnDisconnected, whichever happens first. The order of
 * the option list must match the index-to-token tables in both switches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Realtime;
using ExitGames.Client.Photon;

public class NetworkController : MonoBehaviourPunCallbacks
{
    [SerializeField]
    private Text connectedServer;

    [SerializeField]
    private Text ping;

    [SerializeField]
    private Dropdown serverDropdown;

    /// <summary>
    /// Seconds between ping refreshes. time counts down toward the next refresh.
    /// </summary>
    private float pingTime;
    private float time;
    private List<string> options;
    private string region; // Chosen in ChangeServer, connected to once disconnected

    public NetworkController()
    {
        pingTime = 2;

        // Index i of this list is dropdown value i, which ChangeServer and OnConnectedToMaster
        // both map to region tokens.
        options = new List<string>
        {
            "US East",
            "US West",
            "Asia",
            "Australia",
            "Canada East",
            "Europe",
            "India",
            "Japan",
            "Russia West",
            "Russia East",
            "South Africa",
            "South America",
            "South Korea"
        };
    }

    private void Start()
    {
        PhotonNetwork.ConnectUsingSettings();

        serverDropdown.ClearOptions();
        serverDropdown.AddOptions(options);

        time = pingTime;
    }

    private void Update()
    {
        time -= Time.deltaTime;

        // After the countdown passes zero it restarts at the full interval, so the ping label
        // updates about every two seconds.
        if (time < 0)
        {
            this.GetPing();

            time = pingTime;
        }
    }

    //Show the player ping amount.
    private void GetPing()
    {
        // Without a connection the last shown ping stays on screen.
        if (PhotonNetwork.IsConnected)
        {
            ping.text = Convert.ToString(PhotonNetwork.GetPing()) + "ms";
        }
    }

    public override void OnConnectedToMaster()
    {
        // Offline mode has no real region, so the label and dropdown are left alone.
        if (PhotonNetwork.OfflineMode)
        {
            return;
        }

        switch (PhotonNetwork.CloudRegion.Replace("/*",""))
        {
            case "us":
                serverDropdown.value = 0;
                connectedServer.text = "Connected to: US East. ";
                break;
            case "usw":
                serverDropdown.value = 1;
                connectedServer.text = "Connected to: US West. ";
                break;
            case "asia":
                serverDropdown.value = 2;
                connectedServer.text = "Connected to: Asia. ";
                break;
            case "au":
                serverDropdown.value = 3;
                connectedServer.text = "Connected to: Australia. ";
                break;
            case "cae":
                serverDropdown.value = 4;
                connectedServer.text = "Connected to: Canada East. ";
                break;
            case "eu":
                serverDropdown.value = 5;
                connectedServer.text = "Connected to: Europe. ";
                break;
            case "in":
                serverDropdown.value = 6;
                connectedServer.text = "Connected to: India. ";
                break;
            case "jp":
                serverDropdown.value = 7;
                connectedServer.text = "Connected to: Japan. ";
                break;
            case "ru":
                serverDropdown.value = 8;
                connectedServer.text = "Connected to: Russia. ";
                break;
            case "rue":
                serverDropdown.value = 9;
                connectedServer.text = "Connected to: Russia East. ";
                break;
            case "za":
                serverDropdown.value = 10;
                connectedServer.text = "Connected to: South Africa. ";
                break;
            case "sa":
                serverDropdown.value = 11;
                connectedServer.text = "Connected to: South America. ";
                break;
            case "kr":
                serverDropdown.value = 12;
                connectedServer.text = "Connected to: South Korea. ";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Calling Disconnect first means the new region is joined from OnDisconnected. For example,
    /// dropdown value 5 stores "eu", and the reconnect then calls ConnectToRegion("eu").
    /// </summary>
    public void ChangeServer()
    {
        PhotonNetwork.Disconnect();
        connectedServer.text = "Disconnected.";

        // A value outside 0 to 12 leaves region as it was.
        switch (serverDropdown.value)
        {
            case 0:
                region = "us";
                break;
            case 1:
                region = "usw";
                break;
            case 2:
                region = "asia";
                break;
            case 3:
                region = "au";
                break;
            case 4:
                region = "cae";
                break;
            case 5:
                region = "eu";
                break;
            case 6:
                region = "in";
                break;
            case 7:
                region = "jp";
                break;
            case 8:
                region = "ru";
                break;
            case 9:
                region = "rue";
                break;
            case 10:
                region = "za";
                break;
            case 11:
                region = "sa";
                break;
            case 12:
                region = "kr";
                break;
            default:
                break;
        }

        // Already disconnected: no OnDisconnected to wait for
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.ConnectToRegion(region);
            // Clearing region prevents OnDisconnected from reconnecting again on a later unrelated
            // disconnect.
            region = null;
        }
    }

    // Photon only connects once fully disconnected
    public override void OnDisconnected(DisconnectCause cause)
    {
        // region is non-null only right after ChangeServer. Any other disconnect does not
        // reconnect.
        if (region != null)
        {
            PhotonNetwork.ConnectToRegion(region);
            region = null;
        }
    }
}
