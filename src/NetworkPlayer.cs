using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One per player, made by PhotonNetwork.Instantiate("NetworkPlayer") when a room is joined (two in
/// a solo game, both on this device). Every move goes through SendData to both sides, which apply
/// it the same way (lockstep): the first network player (the room's master) sends the seed and the
/// start, then only moves follow. Each side records the moves in GameEngine's replay log.
/// </summary>
public class NetworkPlayer : MonoBehaviour {
	public static string remotePlayerUserID = string.Empty;
	public static string userIDOfNetPlayer0 = string.Empty;

	public const string AI_USER_ID = "AI";

	public bool isServer;
	public bool isSolo;
	public Player player;

	static List<NetworkPlayer> all = new List<NetworkPlayer>();

	bool _started;
	List<KeyValuePair<int, RemoteCallData>> _relayed = new List<KeyValuePair<int, RemoteCallData>>();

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
		isServer = all.Count == 1;
		isSolo = MainMenuManager.instance.isSolo;
		player = GameEngine.instance.GetPlayerByLocation(isServer ? 0 : 1);
		player.networkPlayer = this;
		player.resourcePool.Restart();
		if (isServer) {
			SetupLocalPlayer();
		}
		else {
			SetupOpponent();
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
		userIDOfNetPlayer0 = string.IsNullOrEmpty(user.userID) ? remotePlayerUserID : user.userID;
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
		if (isServer && !_started && all.Count >= 2) {
			_started = true;
			// A replay brings its own seed and start (GameEngine feeds the log through ReceiveData).
			if (!MainMenuManager.instance.fromReplay) {
				SendData(CreateRemoteCallData(RemoteCallType.TYPE_SEED, Direction.NONE, UnityEngine.Random.Range(1, int.MaxValue)));
				SendData(CreateRemoteCallData(RemoteCallType.TYPE_START_GAME, Direction.NONE));
			}
		}
		// Moves relayed through the server come back on a later frame, in the order they were sent.
		while (_relayed.Count > 0 && _relayed[0].Key < Time.frameCount) {
			RemoteCallData data = _relayed[0].Value;
			_relayed.RemoveAt(0);
			DoSendData(data, GameEngine.instance.replayLog.Count, GameEngine.instance.replayLog.Count, false);
		}
	}

	/// <summary>
	/// Sends this player's move to both sides. viaServer: it comes back from the server on a later
	/// frame; false: this side applies it at once (the AI's and a click's moves, which it reads back
	/// straight away).
	/// </summary>
	public void SendData(RemoteCallData data, bool viaServer = true) {
		if (viaServer) {
			_relayed.Add(new KeyValuePair<int, RemoteCallData>(Time.frameCount, data));
		}
		else {
			DoSendData(data, GameEngine.instance.replayLog.Count, GameEngine.instance.replayLog.Count, false);
		}
	}

	/// <summary>
	/// Delivers a move to every side. Both sides of a solo game are this device, so it is applied
	/// once; a pending move (a catch-up after reconnecting) waits in the replay log for CatchUp.
	/// </summary>
	public void DoSendData(RemoteCallData data, int replayID, int logCount, bool pending) {
		if (pending) {
			GameEngine.instance.replayLog.RecordData(data, player.netID, replayID, true);
			return;
		}
		ReceiveData(data, replayID, logCount);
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
		EmoticonManager.instance.HandleEmoteRPC(emote, player);
	}

	void OnDestroy() {
		all.Remove(this);
		if (player && player.networkPlayer == this) player.networkPlayer = null;
		if (MainMenuManager.instance) MainMenuManager.instance.OnNetworkPlayerDestroyed(this);
	}
}
