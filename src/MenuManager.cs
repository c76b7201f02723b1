/*
 * Drives the in-match menu canvas. One toggle entry point opens or closes either the pause menu or
 * the end-of-match panel, depending on whether the match has ended. Victory and defeat handlers
 * switch it into end-of-match mode, and quit handlers leave for the main menu scene or the
 * desktop. The gameOver flag is set by VictoryStuff or DefeatStuff, is never cleared here, and
 * decides which panel MenuDisplay toggles. When Photon is online, leaving first disconnects and
 * waits in a coroutine until the connection is gone before loading a scene or quitting.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    //Menus
    [SerializeField]
    private GameObject canvas;
    /// <summary>
    /// Mirrors the canvas's active state and must stay in step with every canvas.SetActive call.
    /// </summary>
    private bool canvasVisible = true;

    [SerializeField]
    private GameObject escMenu;

    [SerializeField]
    private GameObject gameOverMenu;

    [SerializeField]
    private GameObject optionsMenu;

    [SerializeField]
    private GameObject settingsMenu;

    [SerializeField]
    private GameObject exitMenu;

    [SerializeField]
    private GameObject quitMenu;

    [SerializeField]
    private GameObject uiBlocker;

    [SerializeField]
    private GameObject spectateButton;

    [SerializeField]
    private ChatManager chatManager;

    [SerializeField]
    private GameOverMenu gom;

    private bool gameOver = false;
    /// <summary>
    /// Visibility of the pause menu only; the end-of-match panel's flag lives on gom.menuVisible.
    /// </summary>
    private bool menuVisible = false;
    private Color victoryColor = new Color(1, 1, 0, 0.2f);
    private Color defeatColor = new Color(1, 0, 0.4f, 0.2f);

    public void MenuDisplay()
    {
        // Opening either menu first re-shows a canvas hidden by CanvasDisplay, so the toggle never
        // acts on an invisible panel.
        if (!canvasVisible)
        {
            canvas.SetActive(true);
            canvasVisible = true;
        }

        if(gameOver)
        {
            if (gom.menuVisible)
            {
                // Closing also hides every sub-menu, so reopening starts at the panel's top level.
                HideGameOverPanel();
                HideOptionsMenu();
            }
            else
            {
                ShowGameOverPanel();
            }
        }
        else 
        {
            if(menuVisible)
            {
                HideEscMenuPanel();
                HideOptionsMenu();
            }
            else
            {
                ShowEscMenuPanel();
            }
        }
    }

    public void CanvasDisplay()
    {
        if(canvasVisible)
        {
            canvas.SetActive(false);
            canvasVisible = false;
        }
        else
        {
            canvas.SetActive(true);
            canvasVisible = true;
        }
    }

    public void VictoryStuff()
    {
        // Victory always removes spectating; DefeatStuff does so only when endGame is true.
        spectateButton.SetActive(false);
        uiBlocker.GetComponent<UnityEngine.UI.Image>().color = victoryColor;
        gameOver = true;
        gom.SetVictory();
        EnableUiBlocker();
        ShowGameOverPanel();
    }

    public void DefeatStuff(bool endGame, string message)
    {
        if(endGame)
        {
            spectateButton.SetActive(false);
        }

        gameOver = true;
        gom.SetDefeat(message);
        uiBlocker.GetComponent<UnityEngine.UI.Image>().color = defeatColor;
        EnableUiBlocker();
        ShowGameOverPanel();
    }

    public void HideGameOverPanel()
    {
        gameOverMenu.SetActive(false);
        gom.menuVisible = false;
    }

    public void ShowGameOverPanel()
    {
        gameOverMenu.SetActive(true);
        gom.menuVisible = true;
    }

    public void EnableUiBlocker()
    {
        uiBlocker.SetActive(true);
    }

    //--------------------------------------------------
    //EscMenus

    public void HideEscMenuPanel()
    {
        escMenu.SetActive(false);
        menuVisible = false;
    }

    private void ShowEscMenuPanel()
    {
        escMenu.SetActive(true);
        menuVisible = true;
    }

    //------------------------------------
    //Misc

    public void HideOptionsMenu()
    {
        optionsMenu.SetActive(false);
        settingsMenu.SetActive(false);
        quitMenu.SetActive(false);
        exitMenu.SetActive(false);
    }

    //------------------------------------
    //Exit
    public void QuitToMainMenu()
    {
        // Offline there is no connection to close, so the scene loads at once.
        if(PhotonNetwork.OfflineMode)
        {
            SceneManager.LoadScene("Main Menu");
        }
        else
        {
            StartCoroutine(DisconnectAndLoad());
        }
    }

    IEnumerator DisconnectAndLoad()
    {
        chatManager.Unsubscribe();
        PhotonNetwork.Disconnect();
        // Polls once per frame until Photon reports the disconnect has finished, so the scene load
        // does not run while the client is still connected.
        while (PhotonNetwork.IsConnected)
        {
            yield return null;
        }
        SceneManager.LoadScene("Main Menu");
    }

    public void QuitToDesktop()
    {
        if(PhotonNetwork.OfflineMode)
        {
            Application.Quit();
        }
        else
        {
            StartCoroutine(ExitGame());
        }
    }

    //Exit Game
    IEnumerator ExitGame()
    {
        PhotonNetwork.Disconnect();
        while (PhotonNetwork.IsConnected)
        {
            yield return null;
        }
        Application.Quit();
    }
}
