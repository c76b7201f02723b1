/*
 * Runs the in-match text chat for multiplayer games over Photon Chat, with one channel per room,
 * named after the current room. Start connects as the local commander's user id, OnConnected then
 * subscribes to the room channel, and Update pumps the client each frame and handles typing and
 * sending. Incoming messages for this room go into a rolling list of the last 20 lines, which
 * DisplayChat turns into one string. In single player the panel is hidden and every method that
 * touches the client returns early or is never reached.
 */
using System.Collections.Generic;
using Photon.Chat;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour, IChatClientListener
{
    [SerializeField]
    private GameObject chatPanel;

    [SerializeField]
    private ScrollRect scrollbar;

    public InputField chatInput;

    [SerializeField]
    private Text chatDisplay;

    /// <summary>
    /// Cap on kept lines; OnGetMessages drops the oldest lines beyond this.
    /// </summary>
    private int maxMessages = 20;
    /// <summary>
    /// Created in Start only when not single player, so it is null in single-player games.
    /// </summary>
    ChatClient chatClient;

    //Player ID
    private string userID;

    /// <summary>
    /// Chat history, oldest first, already formatted as "sender : message".
    /// </summary>
    private List<string> messageList = new List<string>();

    private void Start()
    {
        if(CrossSceneStaticInfo.singlePlayer)
        {
            chatPanel.SetActive(false);
            return;
        }

        // The commander index becomes the chat user id, so it is also the sender name other
        // players see.
        switch (CrossSceneStaticInfo.CommanderSelection)
        {
            case 0:
                userID = "Nature";
                break;
            case 1:
                userID = "Frost";
                break;
            case 2:
                userID = "Fire";
                break;
        }

        chatInput.characterLimit = 100;

        chatDisplay.GetComponent<RectTransform>().localPosition = new Vector2(8, 0);

        chatClient = new ChatClient(this);
        chatClient.ChatRegion = "US";
        // The chat app id comes from the PUN server settings. The game version is passed so that
        // only clients of the same version share chat.
        chatClient.Connect(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat, PhotonNetwork.AppVersion, new AuthenticationValues(userID));
    }

    private void Update()
    {
        if (CrossSceneStaticInfo.singlePlayer)
        {
            return;
        }

        // Service must run every frame for the client to send, receive and raise the listener
        // callbacks below.
        chatClient.Service();

        if (chatInput.isFocused)
        {
            // The field is cleared right after publishing, so holding Return sends a line only
            // once per typed message.
            if (chatInput.text != "" && Input.GetKey(KeyCode.Return))
            {
                // The room name is the channel name, matching the channel subscribed to in
                // OnConnected.
                chatClient.PublishMessage(PhotonNetwork.CurrentRoom.Name, chatInput.text);
                chatInput.text = "";
            }
        }
        else
        {
            // When focus is lost, the input box is hidden and scrolling is turned off, so the
            // wheel does not scroll the chat while playing.
            if (chatInput.gameObject.activeSelf)
            {
                chatInput.gameObject.SetActive(false);
                scrollbar.scrollSensitivity = 0;
            }

            if (Input.GetKey(KeyCode.Return))
            {
                chatInput.gameObject.SetActive(true);
                chatInput.ActivateInputField();
                scrollbar.scrollSensitivity = 15;
            }
        }
    }

    /// <summary>
    /// Each line is prefixed with a newline and one is appended at the end. For example, "a : hi"
    /// and "b : yo" give "\na : hi\nb : yo\n".
    /// </summary>
    private void DisplayChat()
    {
        string chatText = "";
        for (int i = 0; i < messageList.Count; i++)
        {
            chatText += "\n" + messageList[i];
        }
        chatText += "\n";
        chatDisplay.text = chatText;
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnConnected()
    {
        // Subscribing waits for this callback because publishing and receiving need an established
        // connection.
        chatClient.Subscribe(PhotonNetwork.CurrentRoom.Name);
    }

    public void OnDisconnected()
    {
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        // Every client of the same user id (commander) shares its channels: show this room's only
        if (channelName != PhotonNetwork.CurrentRoom.Name)
        {
            return;
        }

        // senders and messages are parallel arrays: index i of each belongs to the same message.
        for (int i = 0; i < senders.Length; i++)
        {
            messageList.Add(string.Format("{0} : {1}", senders[i], messages[i]));
        }

        // With the 20 limit, receiving 3 lines while 19 are stored leaves 22, so the two oldest
        // are removed.
        while (messageList.Count > maxMessages)
        {
            messageList.Remove(messageList[0]);
        }

        DisplayChat();
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    /// <summary>
    /// Public so other code can leave the room channel, for example when leaving the room.
    /// </summary>
    public void Unsubscribe()
    {
          chatClient.Unsubscribe(new string[] { PhotonNetwork.CurrentRoom.Name });
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnUserSubscribed(string channel, string user)
    {
    }

    public void OnUserUnsubscribed(string channel, string user)
    {
    }
}
