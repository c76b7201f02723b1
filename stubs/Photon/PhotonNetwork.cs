// Stand-in for PUN 2 (Photon.Pun): PhotonNetwork, PhotonView, MonoBehaviourPun(Callbacks), PunRPC, RpcTarget.
// The local client's side. The rooms and the other players live in the in-process server of Server.cs.
// Callbacks: offline mode calls back at once, as PUN does; online, what comes from the server is queued and
// dispatched at the start of the next frame (UnityEngine.Engine.BeforeFrame), as PUN dispatches in its update loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        private enum State { Disconnected, Connecting, OnMaster, Joining, Joined, Leaving, Disconnecting }

        private static State state;
        private static bool offlineMode;
        private static Room currentRoom;
        private static string cloudRegion;
        private static Player localPlayer = new Player(-1, true);
        private static readonly List<object> callbackTargets = new List<object>();
        private static readonly Queue<(int session, Action action)> incoming = new Queue<(int, Action)>();
        private static int session;       // a new one drops what was queued for the old connection or room
        private static int lastViewId;
        private static readonly List<(int actor, GameObject go)> instantiated = new List<(int, GameObject)>();

        static PhotonNetwork() { HookFrame(); }

        internal static void HookFrame()
        {
            Engine.BeforeFrame -= DispatchIncoming;
            Engine.BeforeFrame += DispatchIncoming;
        }

        public static ServerSettings PhotonServerSettings { get; internal set; } = new ServerSettings();
        public static LoadBalancingClient NetworkingClient { get; private set; } = new LoadBalancingClient();
        public static bool AutomaticallySyncScene { get; set; }
        public static string AppVersion { get => PhotonServerSettings.AppSettings.AppVersion; set => PhotonServerSettings.AppSettings.AppVersion = value; }
        public static Player LocalPlayer => localPlayer;
        public static Room CurrentRoom => currentRoom;
        public static bool IsConnected => offlineMode || state != State.Disconnected;
        public static bool InRoom => offlineMode ? currentRoom != null : state == State.Joined;
        public static bool IsMasterClient => offlineMode || (currentRoom != null && currentRoom.MasterClientId == localPlayer.ActorNumber);
        /// <summary>The region of the online connection (null while not connected online).</summary>
        public static string CloudRegion => offlineMode ? null : cloudRegion;
        /// <summary>Server time in seconds; it advances with UnityEngine.Time.</summary>
        public static double Time => Math.Floor((PhotonStandIn.ServerTimeStart + UnityEngine.Time.time) * 1000.0) / 1000.0;

        public static int GetPing() => !offlineMode && cloudRegion != null ? PhotonStandIn.PingTo(cloudRegion) : 0;

        public static bool OfflineMode
        {
            get => offlineMode;
            set
            {
                if (value == offlineMode) return;
                if (value)
                {
                    if (state != State.Disconnected)
                    {
                        Debug.LogError("OfflineMode can't be set while connected. Disconnect first.");
                        return;
                    }
                    offlineMode = true;
                    localPlayer.ActorNumber = 1;
                    Call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                }
                else
                {
                    bool wasInRoom = currentRoom != null;
                    LeftRoomCleanup();
                    offlineMode = false;
                    localPlayer.ActorNumber = -1;
                    if (wasInRoom) Call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                }
            }
        }

        // ---- connection ----

        public static bool ConnectUsingSettings()
        {
            string fixedRegion = PhotonServerSettings.AppSettings.FixedRegion;
            return Connect(string.IsNullOrEmpty(fixedRegion) ? PhotonStandIn.BestRegion() : fixedRegion);
        }

        public static bool ConnectToRegion(string region) => Connect(region);

        private static bool Connect(string region)
        {
            if (offlineMode)
            {
                OfflineMode = false;
                Debug.LogWarning("Connecting disabled the offline mode. No longer offline.");
            }
            if (state != State.Disconnected)
            {
                // As PUN: refused until fully disconnected (while disconnecting too)
                Debug.LogWarning("Connect failed: can only connect while disconnected. State: " + state);
                return false;
            }
            state = State.Connecting;
            Enqueue(() =>
            {
                if (!PhotonStandIn.IsKnownRegion(region))
                {
                    state = State.Disconnected;
                    Call<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.InvalidRegion));
                    return;
                }
                state = State.OnMaster;
                cloudRegion = region;
                Call<IConnectionCallbacks>(c => c.OnConnected());
                Call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (offlineMode)
            {
                OfflineMode = false;
                Call<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
                return;
            }
            if (state == State.Disconnected || state == State.Disconnecting) return;
            NewSession();
            if (currentRoom != null) PhotonStandIn.RemoveFromRoom(currentRoom, localPlayer);
            state = State.Disconnecting;
            Enqueue(() =>
            {
                bool wasInRoom = currentRoom != null;
                LeftRoomCleanup();
                state = State.Disconnected;
                cloudRegion = null;
                if (wasInRoom) Call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Call<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // ---- matchmaking ----

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, object typedLobby = null, string[] expectedUsers = null)
        {
            // typedLobby and expectedUsers are ignored in this stub; PUN creates the room in the
            // given lobby and reserves slots for the expected users.
            if (offlineMode) return EnterOfflineRoom(roomName, roomOptions);
            if (!CanMatchmake("CreateRoom")) return false;
            state = State.Joining;
            Enqueue(() =>
            {
                Room room = PhotonStandIn.CreateRoomOnServer(roomName ?? Guid.NewGuid().ToString(), roomOptions, cloudRegion);
                if (room == null)
                {
                    state = State.OnMaster;
                    Call<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                    return;
                }
                Joined(room);
                Call<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                Call<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRandomRoom() => JoinRandomRoom(null, 0);

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers)
        {
            if (offlineMode) return EnterOfflineRoom("offline room", null);
            if (!CanMatchmake("JoinRandomRoom")) return false;
            state = State.Joining;
            Hashtable expected = expectedCustomRoomProperties?.Copy();
            Enqueue(() =>
            {
                Room room = PhotonStandIn.FindRandomRoom(cloudRegion, expected, expectedMaxPlayers);
                if (room == null)
                {
                    state = State.OnMaster;
                    Call<IMatchmakingCallbacks>(c => c.OnJoinRandomFailed(ErrorCode.NoRandomMatchFound, "No match found"));
                    return;
                }
                Joined(room);
                Call<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>
        /// becomeInactive is ignored here and the player always leaves for good; in PUN, with a
        /// player time-to-live set, true leaves the player inactive so they can rejoin.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (offlineMode)
            {
                if (currentRoom == null) return false;
                LeftRoomCleanup();
                Call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                return true;
            }
            if (state != State.Joined) return false;
            NewSession();
            PhotonStandIn.RemoveFromRoom(currentRoom, localPlayer);
            state = State.Leaving;
            Enqueue(() =>
            {
                LeftRoomCleanup();
                state = State.Connecting;
                Call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Enqueue(() =>
                {
                    state = State.OnMaster;
                    Call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                });
            });
            return true;
        }

        private static bool CanMatchmake(string operation)
        {
            if (state == State.OnMaster) return true;
            Debug.LogError(operation + " failed: the client must be connected to the master server (not in a room). State: " + state);
            return false;
        }

        private static bool EnterOfflineRoom(string roomName, RoomOptions options)
        {
            if (currentRoom != null)
            {
                Debug.LogError("In offline mode you still have to leave a room to enter another.");
                return false;
            }
            currentRoom = new Room(roomName, options, true);
            currentRoom.AddPlayer(localPlayer);
            Call<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
            Call<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            return true;
        }

        private static void Joined(Room room)
        {
            room.AddPlayer(localPlayer);
            currentRoom = room;
            state = State.Joined;
        }

        /// <summary>Drops the room: destroys what was instantiated over the network, as PUN's auto clean-up does.</summary>
        private static void LeftRoomCleanup()
        {
            if (currentRoom == null) return;
            foreach ((int _, GameObject go) in instantiated)
                if (go != null) Object.Destroy(go);
            instantiated.Clear();
            currentRoom = null;
            if (!offlineMode) localPlayer.ActorNumber = -1;
            localPlayer.room = null;
        }

        // ---- properties (called by Room and Player) ----

        internal static bool SetRoomProperties(Room room, Hashtable props)
        {
            if (room.isOffline)
            {
                room.CustomProperties.MergeStripNulls(props);
                Call<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(props));
                return true;
            }
            if (room != currentRoom || state != State.Joined) return false;
            Enqueue(() => RoomPropertiesChanged(room, props));
            return true;
        }

        // Online, as the server hands it on: the room's properties change, then OnRoomPropertiesUpdate; with
        // AutomaticallySyncScene a client that is not the master loads the master's scene ("curScn")
        internal static void RoomPropertiesChanged(Room room, Hashtable props)
        {
            room.CustomProperties.MergeStripNulls(props);
            Call<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(props));
            if (room == currentRoom && AutomaticallySyncScene && !IsMasterClient && props["curScn"] is int scene)
                SceneManager.LoadScene(scene);
        }

        internal static bool SetPlayerProperties(Player player, Hashtable props)
        {
            bool inThisRoom = currentRoom != null && player.room == currentRoom && (currentRoom.isOffline || state == State.Joined);
            if (!inThisRoom)
            {
                if (!player.IsLocal) return false;
                player.CustomProperties.MergeStripNulls(props);   // only the local cache, sent when joining
                return true;
            }
            if (currentRoom.isOffline)
            {
                player.CustomProperties.MergeStripNulls(props);
                Call<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, props));
                return true;
            }
            Enqueue(() =>
            {
                player.CustomProperties.MergeStripNulls(props);
                Call<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, props));
            });
            return true;
        }

        // ---- events, RPCs, instantiation, scenes ----

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            // Only Receivers is read from the options, and sendOptions is unused; PUN also honours
            // TargetActors, InterestGroup and CachingOption, and sends reliably or not as
            // sendOptions says.
            ReceiverGroup receivers = (raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            if (offlineMode)
            {
                if (receivers != ReceiverGroup.Others) DeliverEvent(eventCode, eventContent, localPlayer.ActorNumber);
                return true;
            }
            if (!InRoom)
            {
                Debug.LogError("RaiseEvent(" + eventCode + ") failed: not in a room.");
                return false;
            }
            bool toSelf = receivers == ReceiverGroup.All || (receivers == ReceiverGroup.MasterClient && IsMasterClient);
            bool toOthers = receivers != ReceiverGroup.MasterClient || !IsMasterClient;
            if (toOthers) PhotonStandIn.sentEvents.Add(new PhotonStandIn.SentEvent(eventCode, PhotonStandIn.CopyData(eventContent), receivers));
            if (toSelf)
            {
                object echo = PhotonStandIn.CopyData(eventContent);
                int sender = localPlayer.ActorNumber;
                Enqueue(() => DeliverEvent(eventCode, echo, sender));
            }
            return true;
        }

        internal static void DeliverEvent(byte code, object content, int sender)
        {
            EventData data = new EventData { Code = code, CustomData = content, Sender = sender };
            NetworkingClient.RaiseEventReceived(data);
            Call<IOnEventCallback>(c => c.OnEvent(data));
        }

        internal static void Rpc(PhotonView view, string methodName, RpcTarget target, object[] args)
        {
            args = args ?? new object[0];
            bool toAll = target == RpcTarget.All || target == RpcTarget.AllBuffered;
            bool viaServer = target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            bool toMaster = target == RpcTarget.MasterClient;
            if (offlineMode)
            {
                if (toAll || viaServer || toMaster) ExecuteRpc(view, methodName, args);
                return;
            }
            if (!InRoom)
            {
                Debug.LogError("RPC " + methodName + " failed: RPCs can only be sent in rooms.");
                return;
            }
            if (!(toMaster && IsMasterClient))
                PhotonStandIn.sentRpcs.Add(new PhotonStandIn.SentRpc(view, methodName, (object[])PhotonStandIn.CopyData(args), target));
            if (toAll || (toMaster && IsMasterClient)) ExecuteRpc(view, methodName, args);
            else if (viaServer)
            {
                object[] echo = (object[])PhotonStandIn.CopyData(args);
                Enqueue(() => ExecuteRpc(view, methodName, echo));
            }
        }

        /// <summary>Runs the [PunRPC] methods of that name (private too) on the components of the view's GameObject.</summary>
        internal static void ExecuteRpc(PhotonView view, string methodName, object[] args)
        {
            if (view == null) return;
            bool found = false;
            foreach (MonoBehaviour component in view.gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (component.gameObject != view.gameObject) continue;
                for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name != methodName || method.GetCustomAttribute<PunRPC>() == null || !ArgsFit(method, args)) continue;
                        found = true;
                        try { method.Invoke(component, args); }
                        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    }
                }
            }
            if (!found) Debug.LogError("PhotonView " + view.ViewID + " on " + view.gameObject.name + " has no [PunRPC] method '" + methodName + "' that takes " + args.Length + " argument(s) of these types.");
        }

        private static bool ArgsFit(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != args.Length) return false;
            for (int i = 0; i < args.Length; i++)
            {
                Type p = parameters[i].ParameterType;
                if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// group and data are ignored in this stub; PUN sets the views' interest group and passes
        /// data to scripts as PhotonView.InstantiationData.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
                return null;
            }
            return InstantiateFor(localPlayer.ActorNumber, prefabName, position, rotation);
        }

        /// <summary>Copies the Resources prefab inactive, gives its views their owner, then activates it (Awake sees IsMine).</summary>
        internal static GameObject InstantiateFor(int actor, string prefabName, Vector3 position, Quaternion rotation)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject go = Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.OwnerActorNr = actor;
                view.ViewID = actor * 1000 + (++lastViewId % 1000);
            }
            instantiated.Add((actor, go));
            go.SetActive(true);
            return go;
        }

        internal static void DestroyPlayerObjects(int actor)
        {
            foreach ((int owner, GameObject go) in instantiated.ToArray())
            {
                if (owner != actor) continue;
                instantiated.Remove((owner, go));
                if (go != null) Object.Destroy(go);
            }
        }

        public static void LoadLevel(int levelNumber)
        {
            if (AutomaticallySyncScene && IsMasterClient && !offlineMode && InRoom)
                currentRoom.SetCustomProperties(new Hashtable { { "curScn", levelNumber } });
            // Loads synchronously in this stub; PUN's LoadLevel loads asynchronously and pauses
            // its message queue while loading.
            SceneManager.LoadScene(levelNumber);
        }

        // ---- callback targets and dispatch ----

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !callbackTargets.Contains(target)) callbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => callbackTargets.Remove(target);

        /// <summary>Calls every target implementing T; targets added or removed meanwhile take effect for the next callback.</summary>
        internal static void Call<T>(Action<T> callback) where T : class
        {
            foreach (object target in callbackTargets.ToArray())
                if (target is T t && !(target is Object o && o == null)) callback(t);   // skip destroyed components
        }

        internal static void Enqueue(Action action)
        {
            HookFrame();   // Engine.Reset() drops the engine's BeforeFrame handlers; hook again whenever something waits
            incoming.Enqueue((session, action));
        }

        private static void NewSession() => session++;

        /// <summary>Runs what arrived before this frame; what is queued meanwhile waits for the next frame.</summary>
        private static void DispatchIncoming()
        {
            for (int n = incoming.Count; n > 0 && incoming.Count > 0; n--)
            {
                (int queuedIn, Action action) = incoming.Dequeue();
                if (queuedIn == session) action();
            }
        }

        internal static void ResetClient()
        {
            state = State.Disconnected;
            offlineMode = false;
            currentRoom = null;
            cloudRegion = null;
            localPlayer = new Player(-1, true);
            callbackTargets.Clear();
            incoming.Clear();
            NewSession();
            instantiated.Clear();
            lastViewId = 0;
            AutomaticallySyncScene = false;
            PhotonServerSettings = new ServerSettings();
            NetworkingClient = new LoadBalancingClient();
            HookFrame();
        }
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>Actor number of the owner; 0 for a scene view (controlled by the master client).</summary>
        public int OwnerActorNr { get; internal set; }
        public int ViewID { get; set; }
        public bool IsSceneView => OwnerActorNr == 0;
        public bool IsMine => OwnerActorNr == 0 ? PhotonNetwork.IsMasterClient : OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;
        public Player Owner => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.Players.TryGetValue(OwnerActorNr, out Player p) ? p : null;

        public void RPC(string methodName, RpcTarget target, params object[] parameters) => PhotonNetwork.Rpc(this, methodName, target, parameters);

        /// <summary>The PhotonView on the component's GameObject or its nearest parent.</summary>
        public static PhotonView Get(Component component)
        {
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                PhotonView view = t.GetComponent<PhotonView>();
                if (view != null) return view;
            }
            return null;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView viewCache;
        public PhotonView photonView => viewCache != null ? viewCache : (viewCache = PhotonView.Get(this));
    }

    /// <summary>Registers itself as callback target while enabled; override the callbacks needed.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        /// <summary>
        /// This stub's class implements only the connection, matchmaking and in-room callbacks;
        /// PUN's MonoBehaviourPunCallbacks also implements the lobby, WebRPC and error-info
        /// callbacks.
        /// </summary>
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
