// Stand-in for PUN classic's PhotonNetwork and room types: offline mode as PUN's; online, a server where nobody else is. Callbacks come on later frames.
// InstantiateAsOtherClient and OtherClientLeaves are the stand-in's own API, for the tests alone.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.StandIn;

public enum ClientState { Uninitialized, PeerCreated, Joining, Joined, Leaving, ConnectingToMasterserver, Disconnecting, ConnectedToMaster, Authenticating }
public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }
/// <summary>
/// This enum has no members here, while PUN's DisconnectCause lists the causes passed to its
/// OnFailedToConnectToPhoton and OnConnectionFail callbacks, and this stub never sends either
/// callback.
/// </summary>
public enum DisconnectCause { }
public enum LobbyType { SqlLobby = 2 }
public enum MatchmakingMode { FillRoom }

public class PhotonPlayer {
	public int ID { get; internal set; }
	public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }
	internal PhotonPlayer() { ID = -1; }
}

public class TypedLobby {
	internal readonly string name;
	internal readonly LobbyType type;
	public TypedLobby(string name, LobbyType type) { this.name = name; this.type = type; }
}

public class RoomOptions {
	public byte MaxPlayers { get; set; }
	public bool IsVisible { get; set; } = true;
	public Hashtable CustomRoomProperties { get; set; }
	public string[] CustomRoomPropertiesForLobby { get; set; }
}

public class Room {
	internal readonly Hashtable customProperties = new Hashtable();

	internal Room(string name, RoomOptions options) {
		this.name = name;
		playerCount = 1;
		visible = options == null || options.IsVisible;
		if (options != null && options.CustomRoomProperties != null) SetCustomProperties(options.CustomRoomProperties);
	}

	public string name { get; private set; }
	public int playerCount { get; private set; }
	/// <summary>
	/// The value is only stored here, while PUN's setter also sends the change to the server when
	/// online.
	/// </summary>
	public bool visible { get; set; }

	/// <summary>
	/// The change is applied locally only, and no OnPhotonCustomRoomPropertiesChanged callback
	/// follows, while PUN also sends it to the server and raises that callback.
	/// </summary>
	public void SetCustomProperties(Hashtable propertiesToSet) {
		foreach (KeyValuePair<object, object> kv in propertiesToSet) {
			if (kv.Value == null) customProperties.Remove(kv.Key); else customProperties[kv.Key] = kv.Value;
		}
	}
}

public static class PhotonNetwork {
	const short NoRandomMatchFound = 32760, GameDoesNotExist = 32758;

	static bool offline;
	static ClientState state;
	static bool initialConnect;
	static Room onlineRoom, offlineRoom;
	static readonly PhotonPlayer localPlayer = new PhotonPlayer();
	internal static PhotonPlayer masterClient, instantiatingOwner;
	static readonly List<GameObject> instantiated = new List<GameObject>();
	static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

	static PhotonNetwork() {
		PlayerLoop.RegisterSystem("Photon", Tick, () => queue.Count > 0, Restart);
		Restart();
	}

	static void Restart() {
		offline = false;
		state = ClientState.PeerCreated;
		initialConnect = false;
		onlineRoom = offlineRoom = null;
		localPlayer.ID = -1;
		masterClient = null;
		instantiated.Clear();
		queue.Clear();
	}

	/// <summary>
	/// These values are only stored and have no effect here, while in PUN they set the peer's
	/// resend limits.
	/// </summary>
	public static int MaxResendsBeforeDisconnect { get; set; }
	public static int QuickResends { get; set; }

	public static bool offlineMode {
		get { return offline; }
		set {
			if (value == offline) return;
			if (value && connected) {
				Debug.LogError("Can't start OFFLINE mode while connected!");
				return;
			}
			offline = value;
			offlineRoom = null;
			localPlayer.ID = -1;
			if (offline) Later(() => { if (offline) Send("OnConnectedToMaster"); });
		}
	}

	static bool connected {
		get {
			if (offline) return true;
			return !initialConnect && state != ClientState.PeerCreated && state != ClientState.Disconnecting;
		}
	}

	public static bool connecting { get { return initialConnect && !offline; } }

	public static bool connectedAndReady {
		get {
			if (!connected) return false;
			if (offline) return true;
			return state != ClientState.Authenticating && state != ClientState.ConnectingToMasterserver && state != ClientState.Joining;
		}
	}

	public static ConnectionState connectionState {
		get {
			if (offline) return ConnectionState.Connected;
			if (state == ClientState.PeerCreated) return ConnectionState.Disconnected;
			if (state == ClientState.Disconnecting) return ConnectionState.Disconnecting;
			return initialConnect ? ConnectionState.Connecting : ConnectionState.Connected;
		}
	}

	public static ClientState connectionStateDetailed {
		get {
			if (offline) return offlineRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster;
			return state;
		}
	}

	public static bool inRoom { get { return connectionStateDetailed == ClientState.Joined; } }
	public static Room room { get { return offline ? offlineRoom : onlineRoom; } }
	public static PhotonPlayer player { get { return localPlayer; } }

	// Nobody else is on the server: the counts are this client's own presence.
	public static int countOfRooms { get { return !offline && onlineRoom != null ? 1 : 0; } }
	public static int countOfPlayersInRooms { get { return countOfRooms; } }
	public static int countOfPlayersOnMaster { get { return !offline && onlineRoom == null && connected ? 1 : 0; } }
	public static int countOfPlayers { get { return countOfPlayersInRooms + countOfPlayersOnMaster; } }

	/// <summary>
	/// gameVersion is ignored and no server settings are read, so from PeerCreated the master is
	/// always reached on a later frame, whereas PUN may instead end in OnFailedToConnectToPhoton.
	/// </summary>
	public static bool ConnectUsingSettings(string gameVersion) {
		if (!offline && state != ClientState.PeerCreated) {
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
			return false;
		}
		if (offline) Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
		offline = false;
		offlineRoom = null;
		initialConnect = true;
		state = ClientState.ConnectingToMasterserver;
		Later(ReachMaster);
		return true;
	}

	static void ReachMaster() {
		if (offline || state != ClientState.ConnectingToMasterserver) return;
		initialConnect = false;
		state = ClientState.ConnectedToMaster;
		Send("OnConnectedToMaster");
	}

	public static void Disconnect() {
		if (offline) {
			offline = false;
			offlineRoom = null;
			localPlayer.ID = -1;
			Later(() => Send("OnDisconnectedFromPhoton"));
			return;
		}
		if (state == ClientState.PeerCreated || state == ClientState.Disconnecting) return;
		state = ClientState.Disconnecting;
		Later(() => {
			if (state != ClientState.Disconnecting) return;
			bool wasInRoom = onlineRoom != null;
			LeaveOnlineRoom();
			state = ClientState.PeerCreated;
			initialConnect = false;
			if (wasInRoom) Send("OnLeftRoom");
			Send("OnDisconnectedFromPhoton");
		});
	}

	/// <summary>
	/// The lobby, filter, matchmaking-mode and expected-user arguments are never read, since the
	/// join always fails, while PUN uses them for matchmaking.
	/// </summary>
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null) {
		if (offline) return EnterOfflineRoom("offline room", null);
		if (!ReadyOnMaster("JoinRandomRoom")) return false;
		state = ClientState.Joining;
		Later(() => {
			if (offline || state != ClientState.Joining) return;
			state = ClientState.ConnectedToMaster;
			Send("OnPhotonRandomJoinFailed", new object[] { NoRandomMatchFound, "No match found" });
		});
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (offline) return EnterOfflineRoom(roomName, roomOptions);
		if (!ReadyOnMaster("CreateRoom")) return false;
		return CreateOnlineRoom(roomName, roomOptions);
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (offline) return EnterOfflineRoom(roomName, roomOptions);
		if (!ReadyOnMaster("JoinOrCreateRoom")) return false;
		return CreateOnlineRoom(roomName, roomOptions);
	}

	public static bool JoinRoom(string roomName) {
		if (offline) return EnterOfflineRoom(roomName, null);
		if (!ReadyOnMaster("JoinRoom")) return false;
		state = ClientState.Joining;
		Later(() => {
			if (offline || state != ClientState.Joining) return;
			state = ClientState.ConnectedToMaster;
			Send("OnPhotonJoinRoomFailed", new object[] { GameDoesNotExist, "Game does not exist" });
		});
		return true;
	}

	public static bool LeaveRoom() {
		if (offline) {
			offlineRoom = null;
			localPlayer.ID = -1;
			Later(() => Send("OnLeftRoom"));
			return true;
		}
		if (onlineRoom == null || state != ClientState.Joined) {
			Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room. Current state: " + state);
			return false;
		}
		state = ClientState.Leaving;
		Later(() => {
			if (state != ClientState.Leaving) return;
			LeaveOnlineRoom();
			state = ClientState.ConnectingToMasterserver;
			Send("OnLeftRoom");
			Later(() => {
				if (offline || state != ClientState.ConnectingToMasterserver) return;
				state = ClientState.ConnectedToMaster;
				Send("OnConnectedToMaster");
			});
		});
		return true;
	}

	/// <summary>
	/// This makes a plain local copy: group is unused and nothing is sent or given a view ID,
	/// unlike PUN, which requires a PhotonView and creates the object on every client in the room.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) {
		if (!connected || !inRoom) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
			return null;
		}
		GameObject prefab = Prefabs.Find(prefabName);
		if (prefab == null) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
			return null;
		}
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		instantiated.Add(go);
		return go;
	}

	// An object another client instantiated in this room, as PUN brings it in here; masterClient: that client is the
	// room's master from now on (as when this client rejoins a room the other kept).
	public static GameObject InstantiateAsOtherClient(string prefabName, bool masterClient) {
		PhotonPlayer other = new PhotonPlayer { ID = localPlayer.ID + 1 };
		if (masterClient) PhotonNetwork.masterClient = other;
		instantiatingOwner = other;
		try {
			return UnityEngine.Object.Instantiate(Prefabs.Find(prefabName));
		} finally {
			instantiatingOwner = null;
		}
	}

	// Another client leaving the room: its object goes, and this client is the room's master from now on, as PUN passes
	// the role on to a client that stays.
	public static void OtherClientLeaves(GameObject go) {
		masterClient = localPlayer;
		UnityEngine.Object.Destroy(go);
	}

	/// <summary>
	/// Objects of any other player stay and nothing is logged, whereas PUN lets the master client
	/// destroy any player's objects.
	/// </summary>
	public static void DestroyPlayerObjects(PhotonPlayer targetPlayer) {
		if (targetPlayer == null) {
			Debug.LogError("DestroyPlayerObjects() failed, cause parameter 'targetPlayer' was null.");
			return;
		}
		if (targetPlayer != localPlayer) return;
		foreach (GameObject go in instantiated) if (go != null) UnityEngine.Object.Destroy(go);
		instantiated.Clear();
	}

	static bool ReadyOnMaster(string operation) {
		if (state == ClientState.ConnectedToMaster) return true;
		Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	static bool CreateOnlineRoom(string roomName, RoomOptions roomOptions) {
		state = ClientState.Joining;
		Later(() => {
			if (offline || state != ClientState.Joining) return;
			onlineRoom = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions);
			localPlayer.ID = 1;
			masterClient = localPlayer;
			state = ClientState.Joined;
			Send("OnCreatedRoom");
			Send("OnJoinedRoom");
		});
		return true;
	}

	static void LeaveOnlineRoom() {
		if (onlineRoom == null) return;
		onlineRoom = null;
		localPlayer.ID = -1;
		DestroyPlayerObjects(localPlayer);
	}

	static bool EnterOfflineRoom(string roomName, RoomOptions roomOptions) {
		if (offlineRoom != null) {
			Debug.LogError("In offline mode you still have to leave a room to enter another.");
			return false;
		}
		offlineRoom = new Room(roomName, roomOptions);
		localPlayer.ID = 1;
		masterClient = localPlayer;
		Room entered = offlineRoom;
		Later(() => {
			if (!offline || offlineRoom != entered) return;
			Send("OnCreatedRoom");
			Send("OnJoinedRoom");
		});
		return true;
	}

	internal static void Later(Action action) {
		queue.Add(new KeyValuePair<int, Action>(PlayerLoop.frameCount, action));
	}

	static void Tick() {
		while (queue.Count > 0 && queue[0].Key < PlayerLoop.frameCount) {
			Action action = queue[0].Value;
			queue.RemoveAt(0);
			try { action(); } catch (Exception e) { Debug.LogException(e); }
		}
	}

	// As PUN's SendMonoMessage: every active GameObject with a MonoBehaviour gets the message; each of its
	// MonoBehaviours that defines a method of that name has it called.
	static void Send(string methodName, params object[] args) {
		List<GameObject> targets = new List<GameObject>();
		HashSet<GameObject> seen = new HashSet<GameObject>();
		foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) if (seen.Add(mb.gameObject)) targets.Add(mb.gameObject);
		object argument = args.Length == 1 ? args[0] : args.Length == 0 ? null : args;
		foreach (GameObject go in targets) {
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
				if (mb == null) continue;
				MethodInfo method = FindMethod(mb.GetType(), methodName);
				if (method == null) continue;
				try {
					method.Invoke(mb, method.GetParameters().Length == 0 ? null : new object[] { argument });
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException ?? e);
				}
			}
		}
	}

	static MethodInfo FindMethod(Type type, string name) {
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (m.Name == name && m.GetParameters().Length <= 1) return m;
			}
		}
		return null;
	}
}
