// Stand-in for Photon Chat (Photon.Chat) and its cloud: ChatClient, IChatClientListener, ChatState,
// AuthenticationValues, and an in-process chat service (one for all regions). A client's callbacks run inside its
// own Service() calls, in the order the things happened, as Photon Chat does.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Chat
{
    public enum ChatState
    {
        Uninitialized, ConnectingToNameServer, ConnectedToNameServer, Authenticating, Authenticated,
        DisconnectingFromNameServer, ConnectingToFrontEnd, ConnectedToFrontEnd, DisconnectingFromFrontEnd,
        QueuedComingFromFrontEnd, Disconnecting, Disconnected, ConnectWithFallbackProtocol
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public AuthenticationValues() { }
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
        void OnUserSubscribed(string channel, string user);
        void OnUserUnsubscribed(string channel, string user);
    }

    public class ChatClient
    {
        private readonly IChatClientListener listener;
        private readonly Queue<Action> pending = new Queue<Action>();
        private int generation = ChatCloud.Generation;

        public string ChatRegion { get; set; } = "EU";
        public string AppId { get; private set; }
        public string AppVersion { get; private set; }
        public AuthenticationValues AuthValues { get; set; }
        public string UserId => AuthValues?.UserId;
        public ChatState State { get; private set; } = ChatState.Uninitialized;
        public bool CanChat => State == ChatState.ConnectedToFrontEnd && generation == ChatCloud.Generation;

        public ChatClient(IChatClientListener listener) { this.listener = listener; }

        /// <summary>Starts connecting; OnChatStateChange(ConnectedToFrontEnd) and OnConnected come in a later Service().</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (string.IsNullOrEmpty(appId) || State == ChatState.ConnectingToNameServer || State == ChatState.ConnectedToFrontEnd) return false;
            AppId = appId;
            AppVersion = appVersion;
            AuthValues = authValues ?? new AuthenticationValues(Guid.NewGuid().ToString());
            if (AuthValues.UserId == null) AuthValues.UserId = Guid.NewGuid().ToString();
            generation = ChatCloud.Generation;
            State = ChatState.ConnectingToNameServer;
            // In this stub a connect goes straight from ConnectingToNameServer to
            // ConnectedToFrontEnd with a single OnChatStateChange, whereas Photon Chat also passes
            // through and reports the name-server and authentication states.
            pending.Enqueue(() =>
            {
                if (State != ChatState.ConnectingToNameServer) return;
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        /// <summary>Runs the callbacks of what happened before this call; what happens during it waits for the next.</summary>
        public void Service()
        {
            if (generation != ChatCloud.Generation) { pending.Clear(); return; }
            for (int n = pending.Count; n > 0 && pending.Count > 0; n--) pending.Dequeue()();
        }

        /// <summary>
        /// lastMsgId and messagesFromHistory are ignored here, so no channel history arrives,
        /// unlike Photon Chat, which sends the requested history after subscribing.
        /// </summary>
        public bool Subscribe(string channel, int lastMsgId = 0, int messagesFromHistory = -1) => Subscribe(new[] { channel });

        public bool Subscribe(string[] channels)
        {
            if (!CanChat || channels == null || channels.Length == 0) return false;
            foreach (string channel in channels) ChatCloud.Join(channel, this);
            string[] names = (string[])channels.Clone();
            // Every channel reports success in this stub, while the Photon Chat server can report
            // a failed subscription.
            pending.Enqueue(() => listener.OnSubscribed(names, names.Select(_ => true).ToArray()));
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!CanChat || channels == null || channels.Length == 0) return false;
            foreach (string channel in channels) ChatCloud.Leave(channel, this);
            string[] names = (string[])channels.Clone();
            pending.Enqueue(() => listener.OnUnsubscribed(names));
            return true;
        }

        /// <summary>Reaches every subscriber of the channel, the sender too, on its next Service().</summary>
        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            // forwardAsWebhook is ignored in this stub; Photon Chat forwards the message to the
            // configured webhook when it is set.
            if (!CanChat || string.IsNullOrEmpty(channelName)) return false;
            PhotonStandIn.sentChat.Add(new PhotonStandIn.ChatMessage(channelName, UserId, message));
            ChatCloud.Publish(UserId, channelName, message);
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Disconnected || State == ChatState.Uninitialized) return;
            ChatCloud.LeaveAll(this);
            State = ChatState.Disconnecting;
            pending.Enqueue(() =>
            {
                State = ChatState.Disconnected;
                listener.OnChatStateChange(State);
                listener.OnDisconnected();
            });
        }

        internal void Deliver(string channel, string sender, object message) =>
            pending.Enqueue(() => listener.OnGetMessages(channel, new[] { sender }, new[] { message }));
    }

    /// <summary>The in-process chat service: channels and their subscribers.</summary>
    internal static class ChatCloud
    {
        private static readonly Dictionary<string, List<ChatClient>> channels = new Dictionary<string, List<ChatClient>>();
        internal static int Generation;   // Reset() starts a new one; older clients are cut off

        internal static void Join(string channel, ChatClient client)
        {
            if (!channels.TryGetValue(channel, out List<ChatClient> members)) channels[channel] = members = new List<ChatClient>();
            if (!members.Contains(client)) members.Add(client);
        }

        internal static void Leave(string channel, ChatClient client)
        {
            if (channels.TryGetValue(channel, out List<ChatClient> members)) members.Remove(client);
        }

        internal static void LeaveAll(ChatClient client)
        {
            foreach (List<ChatClient> members in channels.Values) members.Remove(client);
        }

        internal static void Publish(string sender, string channel, object message)
        {
            if (!channels.TryGetValue(channel, out List<ChatClient> members)) return;
            foreach (ChatClient member in members.ToArray()) member.Deliver(channel, sender, message);
        }

        internal static void Reset()
        {
            channels.Clear();
            Generation++;
        }
    }
}
