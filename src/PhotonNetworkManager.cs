/*
 * Runs online matchmaking on Photon and hands the player over to a fake offline match when nobody
 * turns up. Once the client reaches the master server while MainMenuManager says the player is
 * trying to play or reconnecting, JoinGame picks one of three paths: a hidden private room, a
 * random room in an SQL lobby filtered by unlocked-card count, or a rejoin of the stored room
 * name. Failed random joins retry every few seconds with a wider card-count window, and after the
 * last window the client creates its own room. A lone player in a created public room starts a
 * timer. If it fires, switchingToFakeGame carries the chain LeaveGame, OnLeftRoom, Disconnect and
 * OnDisconnectedFromPhoton through to FakeMP.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

using ExitGames.Client.Photon;
using GameSparks.Api.Responses;
using Hashtable = ExitGames.Client.Photon.Hashtable;


public class PhotonNetworkManager : Photon.PunBehaviour {
	public const string LOBBY_NAME         = "myLobby";
	public const float  WAIT_BEFORE_RETRYING_ROOM_SEARCH = 3.0f;
	public const float  WAIT_BEFORE_RETRYING_RECONNECT   = 2.0f;
	public const float  SECONDS_TO_WAIT_FOR_RECONNECT_TO_WORK = 10.0f;
	public const float  SECONDS_TO_WAIT_FOR_SELF_HEARTBEAT    = 5.0f;
	
	public string roomName = string.Empty;
	public string privateRoomName = string.Empty;
	
	public int avgWaitTimeGuess;
	
	/// <summary>
	/// Each entry is the card-count tolerance for one search attempt, chosen by _retryIndex. NONE
	/// has one entry, so the first failed search creates a room. FEW searches with windows of 10,
	/// 30 and 1000 before creating one.
	/// </summary>
	public static int[] THRESHOLDS_PER_RETRY_LOTS = {10, 10, 20, 20, 30, 30, 40, 40};
	public static int[] THRESHOLDS_PER_RETRY_FEW  = {10, 30, 1000};
	public static int[] THRESHOLDS_PER_RETRY_NONE = {1000};
	
	public static float secondsBeforeFake = 20;
		
	/// <summary>
	/// Position in the current thresholds array. MPPlay resets it to 0 and each failed random join
	/// advances it by one.
	/// </summary>
	int   _retryIndex;
	
	Coroutine _retryCoroutine;
	Coroutine _fakeGameCoroutine;
	
	/// <summary>
	/// Set when the fake-game timer fires. While set, arriving at the master server or leaving a
	/// room triggers Disconnect, and the disconnect callback starts FakeMP.
	/// </summary>
	public       bool              switchingToFakeGame;
	
	ClientState _lastConnectionState;
	
	void Start () {
		Connect();
	}
	
	void Update () {
		// Logs and refreshes the UI only when the detailed state changes, not every frame.
		if (PhotonNetwork.connectionStateDetailed != _lastConnectionState) {
			_lastConnectionState = PhotonNetwork.connectionStateDetailed;
			Debug.Log("<color=green>" + _lastConnectionState + "</color>");
			MainMenuManager.instance.RefreshUI();
		}
	}
	
	public void MPPlay() {
		// The displayed wait estimate is computed once, on the first play, and kept afterwards.
		if (avgWaitTimeGuess == 0) {
			avgWaitTimeGuess = MainMenuManager.instance.newUserAdjustor.DisplayedWaitTimeBeforeFake();
		}
		_retryIndex = 0;
		switchingToFakeGame = false;
		// A connection already underway is left alone, because OnConnectedToMaster calls JoinGame
		// when it completes.
		if (PhotonNetwork.connecting) {
		} else if (!PhotonNetwork.connectedAndReady) {
			Connect();
		} else {
			JoinGame();
		}
	}
	
	public void Connect() {
		Debug.Log("Connecting online");
		PhotonNetwork.MaxResendsBeforeDisconnect = 6;
		PhotonNetwork.QuickResends = 3;
		PhotonNetwork.ConnectUsingSettings("0.1");
	}
	
	public override void OnConnectedToMaster() {
		Debug.Log("Connected to master");
		// A fake-game switch is underway, so returning to the master server after leaving the room
		// ends the connection.
		if (switchingToFakeGame) {
			Disconnect();
		} else {
			MainMenuManager.instance.RefreshUI();
			if (MainMenuManager.instance.attemptingToPlay || MainMenuManager.instance.reconnectInProgress) {
				JoinGame();
			}
		}
	}

	public void ConnectOffline() {
		switchingToFakeGame = false;
		privateRoomName = string.Empty;
		Disconnect();
		PhotonNetwork.offlineMode = true;
	}

	public void Disconnect() {
		StopRetry();
		StopFakeGameTimer();
		PhotonNetwork.Disconnect();
		
		MainMenuManager.instance.RefreshUI();
	}
	
	IEnumerator JoinGameAfterWaiting(float delay) {
		yield return new WaitForSeconds(delay);
		
		// The wait is over, so the handle is dropped. The retry only goes ahead if the player
		// still wants to play.
		_retryCoroutine = null;
	
		if (MainMenuManager.instance.attemptingToPlay) {
			JoinGame();
		}
	}
	
	int[] GetThresholdsBasedOnUsage() {
		// Works out to 2×rooms − players, which counts half-filled two-player rooms. For example,
		// 10 rooms holding 15 players gives 20 − 15 = 5, which selects FEW. Below 1 selects NONE
		// and 50 or more selects LOTS.
		int waitingPlayerCount = PhotonNetwork.countOfRooms - (PhotonNetwork.countOfPlayersInRooms - PhotonNetwork.countOfRooms);
		
		if (waitingPlayerCount < 1) {
			return THRESHOLDS_PER_RETRY_NONE;
		} else if (waitingPlayerCount < 50) {
			return THRESHOLDS_PER_RETRY_FEW;
		} else {
			return THRESHOLDS_PER_RETRY_LOTS;
		}
	}
	
	public void JoinGame() {
		StopRetry();
		StopFakeGameTimer();
		
		if (MainMenuManager.instance.attemptingToPlay || MainMenuManager.instance.reconnectInProgress) {
		
			// JoinOrCreateRoom lets both players who enter the same private name meet, whichever
			// one arrives first. The room is invisible, so random searches never match it.
			if (privateRoomName != string.Empty) {
				Debug.Log("Try to join password room " + privateRoomName);
				
				RoomOptions roomOptions = new RoomOptions() { MaxPlayers = 2, IsVisible = false };
				roomOptions.CustomRoomProperties = new Hashtable() { {"C0", 2000} };
				PhotonNetwork.JoinOrCreateRoom(privateRoomName, roomOptions, null);
			} else if (roomName == string.Empty && MainMenuManager.instance.attemptingToPlay) {
				int[] thresholds = GetThresholdsBasedOnUsage();
				// The usage-based array can shrink between attempts. An index of 5 from LOTS, for
				// example, becomes 2 under FEW.
				_retryIndex = Mathf.Min(_retryIndex, thresholds.Length - 1);
				
				int thresh = thresholds[_retryIndex];
				
				// Example: 50 unlocked cards with threshold 10 matches rooms whose C0 is between 40 and 60.
				int minCardCount = MainMenuManager.instance.user.unlockedCards.Count - thresh;
				int maxCardCount = MainMenuManager.instance.user.unlockedCards.Count + thresh;
				// Preview builds only match rooms whose C0 is 9000, and they also create rooms
				// with that value, so they pair only with each other.
				if (GameSparksSettings.PreviewBuild) {
					minCardCount = maxCardCount = 9000;
				}
				
				TypedLobby joinLobby = new TypedLobby(LOBBY_NAME, LobbyType.SqlLobby);
				
				string sqlLobbyFilter = String.Format("C0 >= {0} AND C0 <= {1}", minCardCount, maxCardCount);
				
				PhotonNetwork.JoinRandomRoom(null, 2, MatchmakingMode.FillRoom, joinLobby, sqlLobbyFilter);
			} else if (roomName != string.Empty && MainMenuManager.instance.reconnectInProgress) {
				Debug.Log("Try to rejoin specific room " + roomName);
				PhotonNetwork.JoinRoom(roomName);
			} else {
				// Reached when a reconnect lacks a room name, or a fresh play still has one left
				// over.
				LogError.Log("roomName wasn't cleared properly or trying to rejoin without roomname", false);
			}
		}
		MainMenuManager.instance.RefreshUI();
	}
	
	
	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
		StopRetry();
		StopFakeGameTimer();
		
		int[] thresholds = GetThresholdsBasedOnUsage();
		
		if (MainMenuManager.instance.attemptingToPlay) {
			// When the last window fails, the client creates a room and exposes its own card count
			// as C0 to the lobby so later searchers' SQL filters can match it. Otherwise it widens
			// the window and searches again after WAIT_BEFORE_RETRYING_ROOM_SEARCH seconds.
			if (_retryIndex >= thresholds.Length - 1) {
				RoomOptions roomOptions = new RoomOptions() { MaxPlayers = 2 };
				
				int cardCount = MainMenuManager.instance.user.unlockedCards.Count;
				if (GameSparksSettings.PreviewBuild) {
					cardCount = 9000;
				}
				
				roomOptions.CustomRoomProperties = new Hashtable() { {"C0", cardCount} };
				roomOptions.CustomRoomPropertiesForLobby = new string[] { "C0" };	//Expose first custom property to lobby, so we can match against it
				TypedLobby lobby = new TypedLobby(LOBBY_NAME, LobbyType.SqlLobby);	
				
				PhotonNetwork.CreateRoom(null, roomOptions, lobby);
			} else {
				_retryIndex++;
				_retryCoroutine = StartCoroutine(JoinGameAfterWaiting(WAIT_BEFORE_RETRYING_ROOM_SEARCH));
			}
		}
		MainMenuManager.instance.RefreshUI();
	}
	
	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
		Debug.Log("OnPhotonCreateRoomFailed");
	}
	
	void StopRetry() {
		if (_retryCoroutine != null) {
			StopCoroutine(_retryCoroutine);
		}
		_retryCoroutine = null;
	}
	
	public void LeaveGame() {
		Debug.Log("leaving game");
		StopRetry();
		StopFakeGameTimer();
		
		// Clearing both room names afterwards makes the next JoinGame take the random-search path.
		PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player);
		PhotonNetwork.LeaveRoom();
		
		roomName = string.Empty;
		privateRoomName = string.Empty;
		MainMenuManager.instance.RefreshUI();
	}
	
	public void Rejoin() {
		Debug.Log("Rejoin");
		if (!PhotonNetwork.connectedAndReady) {
			Connect();
		} else {
			JoinGame();
		}
		MainMenuManager.instance.RefreshUI();
	}
	
	public override void OnJoinedRoom() {
		if (MainMenuManager.instance.attemptingToPlay || MainMenuManager.instance.reconnectInProgress) {
			// The reconnect is complete. The room name is stored so a later rejoin can target this
			// room.
			MainMenuManager.instance.reconnectInProgress = false;
			
			roomName = PhotonNetwork.room.name;
			
			PhotonNetwork.Instantiate("NetworkPlayer", Vector3.zero, Quaternion.identity, 0);
			// Solo play spawns a second NetworkPlayer in the same room.
			if (MainMenuManager.instance.isSolo) {
				PhotonNetwork.Instantiate("NetworkPlayer", Vector3.zero, Quaternion.identity, 0);
			}
		} else {
			// The player stopped wanting to play while the join was in flight, so the room is left
			// at once.
			LeaveGame();
		}
		MainMenuManager.instance.RefreshUI();
	}
	
	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
		Debug.Log("Joined room failed " + codeAndMsg);
		
		// A failed rejoin clears the flag and asks MainMenuManager to try again after
		// WAIT_BEFORE_RETRYING_RECONNECT seconds.
		if (MainMenuManager.instance.reconnectInProgress) {
			MainMenuManager.instance.reconnectInProgress = false;
			MainMenuManager.instance.StartCoroutine(MainMenuManager.instance.ReconnectAfter(WAIT_BEFORE_RETRYING_RECONNECT));
		}
		
		MainMenuManager.instance.RefreshUI();
	}
	
	
	public override void OnCreatedRoom() {
		if (MainMenuManager.instance.attemptingToPlay) {
			// The fake-game timer runs only for public rooms with one player, and never for
			// admins.
			if (privateRoomName == string.Empty && PhotonNetwork.room.playerCount < 2 && !MainMenuManager.instance.user.admin) {
				float waitTime = MainMenuManager.instance.newUserAdjustor.WaitTimeBeforeFake();
				_fakeGameCoroutine = StartCoroutine(StartFakeGameAfterWaiting(waitTime));
			}
		} else {
			LeaveGame();
		}
		MainMenuManager.instance.RefreshUI();
	}
	
	IEnumerator StartFakeGameAfterWaiting(float delay) {
		yield return new WaitForSeconds(delay);
		
		_fakeGameCoroutine = null;
	
		// All conditions are re-checked after the wait, because an opponent may have joined.
		// Clearing attemptingToPlay keeps the master-server callback from searching again.
		if (MainMenuManager.instance.attemptingToPlay && PhotonNetwork.inRoom && PhotonNetwork.room.playerCount < 2) {
			MainMenuManager.instance.attemptingToPlay = false;
			switchingToFakeGame = true;
			LeaveGame();
		}
	}
	
	void StopFakeGameTimer() {
		if (_fakeGameCoroutine != null) {
			StopCoroutine(_fakeGameCoroutine);
			_fakeGameCoroutine = null;
		}
	}
	
	public void OnGameStarted() {
		// The room is made invisible so no random search finds it, and C0 is overwritten with
		// 1000.
		PhotonNetwork.room.SetCustomProperties(new Hashtable { {"C0", 1000} }); 
		PhotonNetwork.room.visible = false;
		
		StopFakeGameTimer();
		StopRetry();
		
		MainMenuManager.instance.RefreshUI();
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		if (PhotonNetwork.inRoom) {
		}
		MainMenuManager.instance.RefreshUI();
	}

	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		Debug.Log("player " + otherPlayer.ID + " disconnected");
		
		MainMenuManager.instance.RefreshUI();
	}

	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		Debug.Log("master client switched");
	}
	
	public override void OnLeftRoom() {
		if (switchingToFakeGame) {
			Disconnect();
		} else {
			MainMenuManager.instance.RefreshUI();
		}
		StopFakeGameTimer();
	}
	
	public override void OnDisconnectedFromPhoton() {
		if (switchingToFakeGame) {
			// The flag is cleared before FakeMP so later disconnects don't start another fake
			// game.
			switchingToFakeGame = false;
			MainMenuManager.instance.FakeMP();
		}
		StopFakeGameTimer();
		MainMenuManager.instance.RefreshUI();
	}
	
	public override void OnConnectionFail(DisconnectCause cause) {
		Debug.Log("connection fail " + cause);
		StopFakeGameTimer();
		StopRetry();
		MainMenuManager.instance.RefreshUI();
	}
	
	public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
		Debug.Log("failed to connect " + cause);
		// Delegates to the public handler using the default reconnect delay. Other code can call
		// that handler with its own delay.
		OnManualFailedToConnectToPhoton(WAIT_BEFORE_RETRYING_RECONNECT);
	}
	
	public void OnManualFailedToConnectToPhoton(float retrySeconds) {
		Debug.Log("manual failed to connect ");
		
		if (MainMenuManager.instance.reconnectInProgress) {
			MainMenuManager.instance.reconnectInProgress = false;
			MainMenuManager.instance.StartCoroutine(MainMenuManager.instance.ReconnectAfter(retrySeconds));
		}
		
		StopFakeGameTimer();
		StopRetry();
		MainMenuManager.instance.RefreshUI();
	}
}
