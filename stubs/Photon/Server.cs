// Stand-in for the Photon Cloud: an in-process server holding the rooms of every region, plus the stand-in-only
// controls that let a test or host play the other players and read what the local client sent.
//
// STAND-IN ONLY (not part of Photon). Usage:
//   PhotonStandIn.Reset();                                   // between tests: offline off, disconnected, no rooms, settings back
//   PhotonStandIn.HomeRegion = "eu"; PhotonStandIn.BasePing = 20;   // best region and ping model
//   Room r = PhotonStandIn.CreateRemoteRoom("Room_1", new Hashtable { { "g", 1 }, { "b", 0 }, { "r", 0 } });
//   Player creator = r.Players[1];                            // JoinRandomRoom({"b",0}, 3) now finds it
//   Player p = PhotonStandIn.JoinRemotePlayer(new Hashtable { { "commander", 1 } });  // into the local player's room
//   PhotonStandIn.SetRemotePlayerProperties(p, new Hashtable { { "commander", 2 } });
//   PhotonStandIn.SetRemoteRoomProperties(creator, new Hashtable { { "curScn", 1 } });  // the master loads the game scene
//   PhotonStandIn.ReceiveEvent(p, 1, content);  PhotonStandIn.ReceiveRpc(p, view, "RPC_StartTimer");
//   PhotonStandIn.RemoteInstantiate(p, "PhotonPlayer", pos, rot);  PhotonStandIn.RemoveRemotePlayer(p);
//   PhotonStandIn.SentEvents / SentRpcs / SentChatMessages    // what the local client sent to the others
//   PhotonStandIn.ChatFrom("Frost", channel, "hi");            // a chat message from another user
// What comes from the server (joins, leaves, properties, events, RPCs) reaches the local client's callbacks at the
// start of the next frame (UnityEngine.Engine.BeforeFrame); chat messages on each ChatClient's next Service().
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Chat;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonStandIn
    {
        public class SentEvent
        {
            public byte Code { get; }
            public object Content { get; }
            public ReceiverGroup Receivers { get; }
            internal SentEvent(byte code, object content, ReceiverGroup receivers) { Code = code; Content = content; Receivers = receivers; }
        }

        public class SentRpc
        {
            public PhotonView View { get; }
            public string Method { get; }
            public object[] Args { get; }
            public RpcTarget Target { get; }
            internal SentRpc(PhotonView view, string method, object[] args, RpcTarget target) { View = view; Method = method; Args = args; Target = target; }
        }

        public class ChatMessage
        {
            public string Channel { get; }
            public string Sender { get; }
            public object Message { get; }
            internal ChatMessage(string channel, string sender, object message) { Channel = channel; Sender = sender; Message = message; }
        }

        // Region name -> (latitude, longitude) of its data centre; the ping model uses the distances.
        private static readonly Dictionary<string, (double lat, double lon)> regions = new Dictionary<string, (double, double)>
        {
            { "us", (38.9, -77.0) }, { "usw", (37.3, -121.9) }, { "asia", (1.35, 103.8) }, { "au", (-33.9, 151.2) },
            { "cae", (45.5, -73.6) }, { "eu", (52.4, 4.9) }, { "in", (13.1, 80.3) }, { "jp", (35.7, 139.7) },
            { "ru", (55.8, 37.6) }, { "rue", (48.5, 135.1) }, { "za", (-26.2, 28.0) }, { "sa", (-23.5, -46.6) },
            { "kr", (37.6, 127.0) },
        };

        private static readonly List<Room> rooms = new List<Room>();
        internal static readonly List<SentEvent> sentEvents = new List<SentEvent>();
        internal static readonly List<SentRpc> sentRpcs = new List<SentRpc>();
        internal static readonly List<ChatMessage> sentChat = new List<ChatMessage>();

        // ---- settings ----

        /// <summary>The region nearest the local machine: the best region, and where the ping model measures from.</summary>
        public static string HomeRegion { get; set; } = "eu";
        /// <summary>Round trip in ms to the home region; farther regions add about 1 ms per 100 km.</summary>
        public static int BasePing { get; set; } = 20;
        /// <summary>Server time (s) when UnityEngine.Time.time is 0.</summary>
        public static double ServerTimeStart { get; set; } = 4000.0;

        // ---- what the local client sent to the other players ----

        public static IReadOnlyList<SentEvent> SentEvents => sentEvents;
        public static IReadOnlyList<SentRpc> SentRpcs => sentRpcs;
        public static IReadOnlyList<ChatMessage> SentChatMessages => sentChat;
        public static IReadOnlyList<Room> Rooms => rooms;

        // ---- the other players ----

        /// <summary>A room made by another player (actor 1, its master) in region (default: the local client's
        /// region, else HomeRegion). All keys of roomProperties are lobby properties, so JoinRandomRoom can match them.</summary>
        public static Room CreateRemoteRoom(string name, Hashtable roomProperties = null, int maxPlayers = 3,
            Hashtable creatorProperties = null, bool isVisible = true, bool isOpen = true, string region = null)
        {
            RoomOptions options = new RoomOptions
            {
                MaxPlayers = maxPlayers, IsVisible = isVisible, IsOpen = isOpen, CustomRoomProperties = roomProperties,
                CustomRoomPropertiesForLobby = roomProperties?.Keys.OfType<string>().ToArray(),
            };
            Room room = CreateRoomOnServer(name, options, region ?? PhotonNetwork.CloudRegion ?? HomeRegion);
            if (room == null) throw new InvalidOperationException("A room named " + name + " exists already.");
            Player creator = new Player(0, false);
            creator.CustomProperties.MergeStripNulls(creatorProperties);
            room.AddPlayer(creator);
            return room;
        }

        /// <summary>Another player joins the room (default: the local player's): OnPlayerEnteredRoom next frame.</summary>
        public static Player JoinRemotePlayer(Hashtable playerProperties = null, string roomName = null)
        {
            Room room = roomName == null ? LocalRoom() : rooms.FirstOrDefault(r => r.Name == roomName);
            if (room == null) throw new InvalidOperationException("No such room: " + roomName);
            Player player = new Player(0, false);
            player.CustomProperties.MergeStripNulls(playerProperties);
            room.AddPlayer(player);
            if (room == PhotonNetwork.CurrentRoom) PhotonNetwork.Enqueue(() => PhotonNetwork.Call<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(player)));
            return player;
        }

        /// <summary>That player sets its properties: OnPlayerPropertiesUpdate next frame (if in the local player's room).</summary>
        public static void SetRemotePlayerProperties(Player player, Hashtable properties)
        {
            Hashtable changed = properties.Copy();
            player.CustomProperties.MergeStripNulls(changed);
            if (player.room != null && player.room == PhotonNetwork.CurrentRoom)
                PhotonNetwork.Enqueue(() => PhotonNetwork.Call<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, changed)));
        }

        /// <summary>That player sets its room's properties (as the master loading a level sets "curScn"):
        /// OnRoomPropertiesUpdate next frame (if it is the local player's room).</summary>
        public static void SetRemoteRoomProperties(Player player, Hashtable properties)
        {
            Hashtable changed = properties.Copy();
            if (player.room != null && player.room == PhotonNetwork.CurrentRoom)
                PhotonNetwork.Enqueue(() => PhotonNetwork.RoomPropertiesChanged(player.room, changed));
            else if (player.room != null)
                player.room.CustomProperties.MergeStripNulls(changed);
        }

        /// <summary>That player leaves its room: its objects are destroyed and OnPlayerLeftRoom (then
        /// OnMasterClientSwitched if it was master) runs next frame.</summary>
        public static void RemoveRemotePlayer(Player player)
        {
            Room room = player.room;
            if (room == null) return;
            bool seen = room == PhotonNetwork.CurrentRoom;
            Player newMaster = RemoveFromRoom(room, player);
            if (!seen) return;
            PhotonNetwork.Enqueue(() =>
            {
                if (room.cleanupCacheOnLeave) PhotonNetwork.DestroyPlayerObjects(player.ActorNumber);
                PhotonNetwork.Call<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(player));
                if (newMaster != null) PhotonNetwork.Call<IInRoomCallbacks>(c => c.OnMasterClientSwitched(newMaster));
            });
        }

        /// <summary>An event raised by that player reaches the local client next frame.</summary>
        public static void ReceiveEvent(Player from, byte code, object content)
        {
            RequireInLocalRoom(from);
            object copy = CopyData(content);
            PhotonNetwork.Enqueue(() => PhotonNetwork.DeliverEvent(code, copy, from.ActorNumber));
        }

        /// <summary>An RPC sent by that player runs on the given view next frame.</summary>
        public static void ReceiveRpc(Player from, PhotonView view, string method, params object[] args)
        {
            RequireInLocalRoom(from);
            object[] copy = (object[])CopyData(args ?? new object[0]);
            PhotonNetwork.Enqueue(() => PhotonNetwork.ExecuteRpc(view, method, copy));
        }

        /// <summary>That player's PhotonNetwork.Instantiate, as the local client carries it out (at once).</summary>
        public static GameObject RemoteInstantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            RequireInLocalRoom(owner);
            return PhotonNetwork.InstantiateFor(owner.ActorNumber, prefabName, position, rotation);
        }

        /// <summary>A chat message from another user to every subscriber of the channel.</summary>
        public static void ChatFrom(string user, string channel, object message) => ChatCloud.Publish(user, channel, message);

        public static void Reset()
        {
            rooms.Clear();
            sentEvents.Clear();
            sentRpcs.Clear();
            sentChat.Clear();
            HomeRegion = "eu";
            BasePing = 20;
            ServerTimeStart = 4000.0;
            ChatCloud.Reset();
            PhotonNetwork.ResetClient();
        }

        // ---- the server's side (internal) ----

        internal static bool IsKnownRegion(string region) => region != null && regions.ContainsKey(region);

        /// <summary>
        /// When HomeRegion is a listed region, its distance is 0, so it always comes out as the
        /// best region.
        /// </summary>
        internal static string BestRegion() => regions.Keys.OrderBy(PingTo).First();

        /// <summary>
        /// Photon times real round trips to each region. Here ping is BasePing plus 1 ms per 100 km
        /// of great-circle distance from HomeRegion's data centre, so with the defaults eu to us
        /// (about 6,190 km) gives 20 + 62 = 82 ms. An unlisted region or an unlisted HomeRegion
        /// gives a fixed 999.
        /// </summary>
        internal static int PingTo(string region)
        {
            if (!regions.TryGetValue(region, out var to) || !regions.TryGetValue(HomeRegion, out var from)) return 999;
            double rad = Math.PI / 180.0;
            double a = Math.Pow(Math.Sin((to.lat - from.lat) * rad / 2), 2) +
                       Math.Cos(from.lat * rad) * Math.Cos(to.lat * rad) * Math.Pow(Math.Sin((to.lon - from.lon) * rad / 2), 2);
            double km = 2 * 6371.0 * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
            return BasePing + (int)Math.Round(km / 100.0);
        }

        internal static Room CreateRoomOnServer(string name, RoomOptions options, string region)
        {
            if (rooms.Any(r => r.Name == name)) return null;
            Room room = new Room(name, options, false) { region = region };
            rooms.Add(room);
            return room;
        }

        /// <summary>The oldest visible, open, not full room of the region whose lobby properties match.</summary>
        internal static Room FindRandomRoom(string region, Hashtable expected, int expectedMaxPlayers)
        {
            return rooms.FirstOrDefault(r => r.region == region && r.IsVisible && r.IsOpen
                && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)
                && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && (expected == null || expected.All(kv => kv.Key is string key && r.lobbyProperties.Contains(key)
                                                           && Equals(r.CustomProperties[kv.Key], kv.Value))));
        }

        /// <summary>Takes the player out; an empty room closes. Returns the new master client if it changed.</summary>
        internal static Player RemoveFromRoom(Room room, Player player)
        {
            room.Players.Remove(player.ActorNumber);
            if (!player.IsLocal) player.room = null;
            if (room.Players.Count == 0)
            {
                rooms.Remove(room);
                return null;
            }
            if (room.MasterClientId != player.ActorNumber) return null;
            room.MasterClientId = room.Players.Keys.Min();
            return room.Players[room.MasterClientId];
        }

        private static Room LocalRoom()
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode) throw new InvalidOperationException("The local client is not in an online room.");
            return PhotonNetwork.CurrentRoom;
        }

        private static void RequireInLocalRoom(Player player)
        {
            if (player == null || player.room == null || player.room != LocalRoom())
                throw new InvalidOperationException("That player is not in the local client's room.");
        }

        /// <summary>What the wire does to data: arrays and Hashtables arrive as copies.</summary>
        internal static object CopyData(object data)
        {
            // Only arrays and Hashtables are copied, and only arrays of object are copied element
            // by element. Any other value reaches the receiver as the same reference, whereas
            // Photon serializes what it sends and rebuilds it on arrival.
            if (data is Array array)
            {
                Array copy = (Array)array.Clone();
                if (array.GetType().GetElementType() == typeof(object))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyData(copy.GetValue(i)), i);
                return copy;
            }
            if (data is Hashtable table)
            {
                Hashtable copy = new Hashtable();
                foreach (KeyValuePair<object, object> kv in table) copy[kv.Key] = CopyData(kv.Value);
                return copy;
            }
            return data;
        }
    }
}
