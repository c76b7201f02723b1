/*
 * Prepares a match scene and runs its loading screen. In single player it builds the sky, spawns
 * the player and hides the loading panel at once. In multiplayer the master client sends a shared
 * random seed, and every client spawns its player and announces its commander as ready. These
 * buffered RPCs reach every client, including ones that load later. Each ready call lights that
 * commander's portrait, and once green, blue and red are all ready a timed progress bar runs
 * before the panel hides.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameSetupController : MonoBehaviour
{
    [SerializeField]
    private GameObject loadingScreenPanel;

    [SerializeField]
    private Image greenImage;

    [SerializeField]
    private Image blueImage;

    [SerializeField]
    private Image redImage;

    [SerializeField]
    private Slider slider;

    [SerializeField]
    private SkyManager skyManager;

    /// <summary>
    /// Ready flags for commander indices 0, 1 and 2. They are set only through
    /// RPC_LoadingPlayerReady and read by CheckPlayers.
    /// </summary>
    bool greenPlayer = false;
    bool bluePlayer = false;
    bool redPlayer = false;

    PhotonView photonView;

    private void Start()
    {
        photonView = GetComponent<PhotonView>();

        if(CrossSceneStaticInfo.singlePlayer)
        {
            skyManager.SetupClouds();
            CreatePlayer();
            loadingScreenPanel.SetActive(false);

            return;
        }

        if(PhotonNetwork.IsMasterClient)
        {
            // PhotonNetwork.Time is shared server time, and the cast keeps its whole seconds.
            // Because the RPC is buffered, every client seeds Random with the same value before
            // building clouds, so all clients see the same sky.
            photonView.RPC("RPC_SetupSeed", RpcTarget.AllBufferedViaServer, (int)PhotonNetwork.Time);
        }

        CreatePlayer();
        // This client's commander index marks its portrait as ready on all clients.
        photonView.RPC("RPC_LoadingPlayerReady", RpcTarget.AllBufferedViaServer, CrossSceneStaticInfo.CommanderSelection, true);
    }

    [PunRPC]
    private void RPC_SetupSeed(int seed)
    {
        UnityEngine.Random.InitState(seed);
        skyManager.SetupClouds();
    }

    [PunRPC]
    private void RPC_LoadingPlayerReady(int value, bool tfValue)
    {
        switch(value)
        {
            case 0:
                greenPlayer = tfValue;
                break;
            case 1:
                bluePlayer = tfValue;
                break;
            case 2:
                redPlayer = tfValue;
                break;
        }

        if (greenPlayer)
        {
            greenImage.color = new Color(1, 1, 1, 1f);
        }
        else
        {
            greenImage.color = new Color(1, 1, 1, 0.2f);
        }

        if (bluePlayer)
        {
            blueImage.color = new Color(1, 1, 1, 1f);
        }
        else
        {
            blueImage.color = new Color(1, 1, 1, 0.2f);
        }

        if (redPlayer)
        {
            redImage.color = new Color(1, 1, 1, 1f);
        }
        else
        {
            redImage.color = new Color(1, 1, 1, 0.2f);
        }

        if (greenPlayer && bluePlayer && redPlayer)
        {
            StartCoroutine(FakeLoadingBar());
        }
    }

    /// <summary>
    /// This is 100 steps of 0.02 seconds, so about two seconds. The slider rises by 0.01 each step,
    /// from 0.01 up to about 1.
    /// </summary>
    private IEnumerator FakeLoadingBar()
    {
        float percent = 0;

        for (int i = 0; i < 100; i++)
        {
            yield return new WaitForSeconds(.02f);
            percent += .01f;
            slider.value = percent;
        }

        loadingScreenPanel.SetActive(false);
    }

    private void CreatePlayer()
    {
        PhotonNetwork.Instantiate("PhotonPlayer", Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// True only once all three commanders have reported ready.
    /// </summary>
    public bool CheckPlayers()
    {
        if(greenPlayer && bluePlayer && redPlayer)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
