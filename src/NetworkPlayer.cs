using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One per player, made by PhotonNetwork.Instantiate("NetworkPlayer") when a room is joined (two in
/// a solo game, both on this device), a networked object whose PhotonView's isMine marks the local
/// player. Every move goes through SendData by RPC to both sides, which apply it the same way
/// (lockstep): the master client's network player (the server) sends the seed and the start, then
/// only moves follow. Each side records the moves in GameEngine's replay log.
/// </summary>
public class NetworkPlayer : MonoBehaviour {
	public static string remotePlayerUserID = string.Empty;
	public static string userIDOfNetPlayer0 = string.Empty;

	public const string AI_USER_ID = "AI";

	public bool isSolo;
	public Player player;

	static List<NetworkPlayer> all = new List<NetworkPlayer>();

	bool _started;
	PhotonView _view;

	// The master client's network player; in a solo game the local player's.
	public bool isServer {
		get { return isSolo ? player == GameEngine.instance.GetLocalPlayer() : _view.owner.isMasterClient; }
	}

	public static void Init() {
		all = new List<NetworkPlayer>();
		remotePlayerUserID = string.Empty;
		userIDOfNetPlayer0 = string.Empty;
	}

	public static RemoteCallData CreateRemoteCallData(RemoteCallType type, Direction direction, int intValue = 0) {
		RemoteCallData data = new RemoteCallData();
		data.t = type;
		data.d = direction;
		data.iv = intValue;
		return data;
	}

	void Awake() {
		all.Add(this);
		_view = GetComponent<PhotonView>();
		isSolo = MainMenuManager.instance.isSolo;
		// The local player is location 0: this device's object (in a solo game the first of its two).
		bool local = _view.isMine && (!isSolo || all.Count == 1);
		player = GameEngine.instance.GetPlayerByLocation(local ? 0 : 1);
		player.networkPlayer = this;
		// A side that rejoins mid-game keeps that player's income and resources.
		if (GameEngine.instance.state == StateEnum.STATE_PREGAME) player.resourcePool.Restart();
		if (local) {
			SetupLocalPlayer();
		}
		else {
			if (isSolo) SetupOpponent();
			MainMenuManager.instance.SetRemotePlayerInfo(isServer);
		}
		Debug.Log("NetworkPlayer.cs " + (isServer ? "server" : "client") + " for " + player.name + " (" + player.playerName + ")");
	}

	void SetupLocalPlayer() {
		User user = MainMenuManager.instance.user;
		CampaignLevel level = GameEngine.instance.campaignLevel;
		player.playerName = string.IsNullOrEmpty(user.displayName) ? user.userID : user.displayName;
		player.unlockedCards = new List<string>(MetagameManager.instance.allCardsUnlocked ? GameData.instance.allDraftableCardIDs : user.unlockedCards);
		player.rivalID = user.rivalID;
		bool canPin = !TutorialManager.instance.inTutorial && (level == null || level.humanCanPinCards);
		player.pinnedRivalCards = canPin && !string.IsNullOrEmpty(player.rivalID) ? new List<string>(user.GetPinnedCardsForRival(player.rivalID, false)) : new List<string>();
		if (string.IsNullOrEmpty(remotePlayerUserID)) remotePlayerUserID = AI_USER_ID;
		if (isServer) userIDOfNetPlayer0 = string.IsNullOrEmpty(user.userID) ? remotePlayerUserID : user.userID;
		// Who this player is reaches the other side with this object, buffered for a side that joins or rejoins later.
		_view.RPC("SetPlayerInfo", PhotonTargets.OthersBuffered, player.playerName, user.userID, player.rivalID, player.pinnedRivalCards.ToArray(), player.unlockedCards.ToArray(), GameEngine.instance.replayLog.Count);
	}

	// The other person, from their own device. Mid-game it is that side's return: the wait for it ends, and a side
	// that rejoins gets from the server the moves it missed since logCount, and catches up on them.
	[PunRPC]
	void SetPlayerInfo(string playerName, string userID, string rivalID, string[] pinnedCards, string[] unlockedCards, int logCount) {
		player.playerName = playerName;
		player.rivalID = rivalID;
		player.pinnedRivalCards = new List<string>(pinnedCards);
		player.unlockedCards = new List<string>(unlockedCards);
		remotePlayerUserID = userID;
		if (isServer) userIDOfNetPlayer0 = userID;
		if (GameEngine.instance.state == StateEnum.STATE_PREGAME) return;
		MainMenuManager.instance.OnPlayersReconnected();
		if (GameEngine.instance.GetLocalPlayer().networkPlayer.isServer)
			for (int i = logCount; i < GameEngine.instance.replayLog.Count; i++) GameEngine.instance.replayLog.ReplayFromServerToClient(i);
	}

	// The other side of a solo game: the campaign's rival, or a random rival with random cards.
	void SetupOpponent() {
		CampaignLevel level = GameEngine.instance.campaignLevel;
		Rival rival = null;
		player.unlockedCards = new List<string>();
		player.pinnedRivalCards = new List<string>();
		if (level != null) {
			rival = GameData.instance.GetRivalByID(level.aiRivalID);
			if (level.aiUnlockedCards != null) player.unlockedCards = new List<string>(level.aiUnlockedCards);
		}
		else if (TutorialManager.instance.inTutorial) {
			rival = GameData.instance.rivals[0];
		}
		else {
			rival = GameData.instance.rivals[UnityEngine.Random.Range(0, GameData.instance.rivals.Count)];
			player.unlockedCards = AIPlayer.GetRandomUnlockedCards();
			int numPinned = Mathf.Min(rival.slots.Count, GameEngine.instance.GetLocalPlayer().pinnedRivalCards.Count);
			player.pinnedRivalCards = AIPlayer.GetRandomPinnedCards(rival, numPinned);
		}
		player.rivalID = rival != null ? rival.rivalID : string.Empty;
		player.playerName = MainMenuManager.instance.isFakeMP ? GameData.instance.GetRandomUsername() : (rival != null ? rival.rivalName : AI_USER_ID);
		remotePlayerUserID = AI_USER_ID;
		if (string.IsNullOrEmpty(userIDOfNetPlayer0)) userIDOfNetPlayer0 = remotePlayerUserID;
	}

	void Update() {
		if (isServer && _view.isMine && !_started && all.Count >= 2) {
			_started = true;
			// A replay brings its own seed and start (GameEngine feeds the log through ReceiveData); a side that became
			// the server mid-game (the master client left) sends neither.
			if (!MainMenuManager.instance.fromReplay && GameEngine.instance.state == StateEnum.STATE_PREGAME) {
				SendData(CreateRemoteCallData(RemoteCallType.TYPE_SEED, Direction.NONE, UnityEngine.Random.Range(1, int.MaxValue)));
				SendData(CreateRemoteCallData(RemoteCallType.TYPE_START_GAME, Direction.NONE));
			}
		}
	}

	/// <summary>
	/// Sends this player's move to both sides by RPC. viaServer: both sides get it from the server,
	/// in one order, on a later frame (a person's moves); false: this side applies it at once (the
	/// AI's moves, which only this side makes).
	/// </summary>
	public void SendData(RemoteCallData data, bool viaServer = true) {
		Send(viaServer ? PhotonTargets.AllViaServer : PhotonTargets.All, data, GameEngine.instance.replayLog.Count, false);
	}

	/// <summary>
	/// Delivers a move to every side; a pending move (the server resending what a rejoining side
	/// missed) goes to the other side only, where it waits in the replay log for CatchUp.
	/// </summary>
	public void DoSendData(RemoteCallData data, int replayID, int logCount, bool pending) {
		Send(pending ? PhotonTargets.Others : PhotonTargets.All, data, replayID, pending);
	}

	// A move as RPC arguments (enums as ints), unpacked by ReceiveRPC.
	void Send(PhotonTargets targets, RemoteCallData data, int replayID, bool pending) {
		_view.RPC("ReceiveRPC", targets, (int)data.t, (int)data.d, data.iv, replayID, pending);
	}

	[PunRPC]
	void ReceiveRPC(int type, int direction, int intValue, int replayID, bool pending) {
		RemoteCallData data = CreateRemoteCallData((RemoteCallType)type, (Direction)direction, intValue);
		if (!pending) {
			ReceiveData(data, replayID, GameEngine.instance.replayLog.Count);
			return;
		}
		GameEngine.instance.replayLog.RecordData(data, player.netID, replayID, true);
		GameEngine.instance.replayLog.CatchUp();
	}

	public void ReceiveData(RemoteCallData data, int replayID, int logCount) {
		GameEngine.instance.replayLog.RecordData(data, player.netID, replayID, false);
		switch (data.t) {
			case RemoteCallType.TYPE_SWIPE:
				GameEngine.instance.QueueInput(player, data.d);
				break;
			case RemoteCallType.TYPE_SEED:
				GameRandom.SetSeed(data.iv);
				break;
			case RemoteCallType.TYPE_START_GAME:
				GameEngine.instance.StartGame();
				break;
			case RemoteCallType.TYPE_LEFT_GAME:
				player.HandleLeaveGame();
				break;
		}
	}

	public void EmitEmote(string emote) {
		_view.RPC("EmoteRPC", PhotonTargets.All, emote);
	}

	[PunRPC]
	void EmoteRPC(string emote) {
		EmoticonManager.instance.HandleEmoteRPC(emote, player);
	}

	void OnDestroy() {
		all.Remove(this);
		if (player && player.networkPlayer == this) player.networkPlayer = null;
		if (MainMenuManager.instance) MainMenuManager.instance.OnNetworkPlayerDestroyed(this);
	}
}
