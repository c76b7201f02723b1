// Stand-in for Photon Realtime (Photon.Realtime) and the Photon client library (ExitGames.Client.Photon):
// the plain data types, the callback interfaces and the client object that PUN exposes as NetworkingClient.
// Only what the game's scripts use. The behaviour lives in PhotonNetwork.cs and Server.cs.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a Dictionary whose indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>Adds or replaces every entry of other; a null value removes the key (as property updates do).</summary>
        internal void MergeStripNulls(Hashtable other)
        {
            if (other == null) return;
            foreach (KeyValuePair<object, object> kv in other)
            {
                if (kv.Value == null) Remove(kv.Key);
                else base[kv.Key] = kv.Value;
            }
        }

        internal Hashtable Copy()
        {
            Hashtable copy = new Hashtable();
            foreach (KeyValuePair<object, object> kv in this) copy[kv.Key] = kv.Value;
            return copy;
        }
    }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    /// <summary>An event as the client receives it: Code, the sender's actor number and the content.</summary>
    public class EventData
    {
        public byte Code { get; set; }
        public int Sender { get; set; }
        public object CustomData { get; set; }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
        public bool Reliability;
        public byte Channel;
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic,
        DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed, AuthenticationTicketExpired,
        MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public int MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
        public bool CleanupCacheOnLeave = true;
    }

    /// <summary>Error codes of the operations' failure callbacks.</summary>
    public static class ErrorCode
    {
        public const short GameIdAlreadyExists = 32766;
        public const short NoRandomMatchFound = 32760;
    }

    /// <summary>A player of a room. Equal players have the same ActorNumber, as in Photon.</summary>
    public class Player
    {
        internal Room room;
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string NickName { get; set; } = "";
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public bool IsMasterClient => room != null && room.MasterClientId == ActorNumber;

        internal Player(int actorNumber, bool isLocal) { ActorNumber = actorNumber; IsLocal = isLocal; }

        /// <summary>In a room (online) the change goes via the server: everyone's OnPlayerPropertiesUpdate on the next
        /// frame. Offline it applies at once with the callback. Outside a room it only sets the local cache.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            return Photon.Pun.PhotonNetwork.SetPlayerProperties(this, propertiesToSet.Copy());
        }

        public override bool Equals(object obj) => obj is Player p && p.ActorNumber == ActorNumber;
        public override int GetHashCode() => ActorNumber;
    }

    /// <summary>A room as the server holds it; the local client sees the same object as CurrentRoom.</summary>
    public class Room
    {
        internal readonly bool isOffline;
        internal string region;
        internal string[] lobbyProperties = new string[0];
        internal int nextActorNumber = 1;
        internal bool cleanupCacheOnLeave = true;

        public string Name { get; }
        public int MaxPlayers { get; set; }
        public int MasterClientId { get; internal set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public Hashtable CustomProperties { get; } = new Hashtable();
        public int PlayerCount => Players.Count;
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }

        internal Room(string name, RoomOptions options, bool offline)
        {
            Name = name;
            isOffline = offline;
            options = options ?? new RoomOptions();
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            MaxPlayers = options.MaxPlayers;
            cleanupCacheOnLeave = options.CleanupCacheOnLeave;
            lobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
            CustomProperties.MergeStripNulls(options.CustomRoomProperties);
        }

        /// <summary>Online: the server applies it and everyone gets OnRoomPropertiesUpdate on the next frame.
        /// Offline: applied at once, with the callback.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            return Photon.Pun.PhotonNetwork.SetRoomProperties(this, propertiesToSet.Copy());
        }

        internal Player AddPlayer(Player player)
        {
            player.ActorNumber = nextActorNumber++;
            player.room = this;
            Players[player.ActorNumber] = player;
            if (MasterClientId == 0) MasterClientId = player.ActorNumber;
            return player;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public class AppSettings
    {
        public string AppIdRealtime = "stand-in-realtime-app";
        public string AppIdChat = "stand-in-chat-app";
        public string AppVersion = "1.0";
        /// <summary>Region that ConnectUsingSettings connects to; null or empty: the best region (lowest ping).</summary>
        public string FixedRegion;
    }

    /// <summary>PhotonNetwork.NetworkingClient: the events the client receives.</summary>
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void RaiseEventReceived(EventData data)
        {
            if (EventReceived == null) return;
            foreach (Action<EventData> handler in EventReceived.GetInvocationList())
                if (!(handler.Target is UnityEngine.Object o && o == null)) handler(data);   // skip destroyed components
        }
    }
}
