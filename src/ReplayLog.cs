/*
 * Records each remote call of a match as a LogEntry, either in the live log or in a pending queue.
 * It can serialize the live log, together with both players' card lists and names, to JSON and
 * save it under the game ID. Loading parses such JSON back into the log and, when a GameEngine
 * exists, restores the player data. StartReplay turns the loaded log into the pending queue and
 * starts an empty live log, and each later CatchUp call delivers the oldest pending entry to its
 * player. ReplayFromServerToClient resends an already logged entry through the owning player's
 * network player.
 */
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

public class ReplayLog
{
    /// <summary>
    /// One recorded remote call: pnid is the player net ID it belongs to, d is the call payload,
    /// and id is the replay ID passed to RecordData. id stays at -1 when an entry is created any
    /// other way.
    /// </summary>
    [System.Serializable]
    public class LogEntry
    {
        public int pnid;
        public RemoteCallData d;
        public int id = -1;
    }

    /// <summary>
    /// JsonUtility maps these public field names to JSON keys, so renaming a field stops older
    /// saved logs from filling it. Only the players with net IDs 0 and 1 are stored.
    /// </summary>
    [System.Serializable]
    class LogForSerializing
    {
        public List<string> netPlayer0Cards;
        public List<string> netPlayer1Cards;
        public List<string> netPlayer0RivalCards;
        public List<string> netPlayer1RivalCards;
        public string netPlayer0Name;
        public string netPlayer1Name;
        public List<LogEntry> log;
    }

    /// <summary>
    /// Entries already applied, in the order they were recorded; UploadToDatastore saves this list
    /// and Count reports its size.
    /// </summary>
    private List<LogEntry> log = new List<LogEntry>();
    /// <summary>
    /// First-in, first-out queue of entries still to be delivered by CatchUp.
    /// </summary>
    List<LogEntry> pendingLog = new List<LogEntry>();

    public void UploadToDatastore()
    {
        // Each guard returns without uploading: replays, tutorials, devices not running the game,
        // a disconnected local player, and clients that are neither server nor solo. Only the
        // hosting or solo device saves a log.
        if (MainMenuManager.instance.fromReplay)
        {
            return;
        }
        if (TutorialManager.instance.inTutorial)
        {
            return;
        }
        if (!GameEngine.instance.isDeviceRunningGame)
        {
            return;
        }
        if (GameEngine.instance.GetLocalPlayer().networkPlayer == null)
        {
            // Disconnected!
            return;
        }
        if (!(GameEngine.instance.GetLocalPlayer().networkPlayer.isServer || GameEngine.instance.GetLocalPlayer().networkPlayer.isSolo))
        {
            return;
        }

        LogForSerializing tosend = new LogForSerializing();
        // GetPlayerByPlayerNetID must return a player for both 0 and 1 here, or the field reads
        // throw.
        tosend.netPlayer0Cards = GameEngine.instance.GetPlayerByPlayerNetID(0).unlockedCards;
        tosend.netPlayer1Cards = GameEngine.instance.GetPlayerByPlayerNetID(1).unlockedCards;
        tosend.netPlayer0RivalCards = GameEngine.instance.GetPlayerByPlayerNetID(0).pinnedRivalCards;
        tosend.netPlayer1RivalCards = GameEngine.instance.GetPlayerByPlayerNetID(1).pinnedRivalCards;
        tosend.netPlayer0Name = GameEngine.instance.GetPlayerByPlayerNetID(0).playerName;
        tosend.netPlayer1Name = GameEngine.instance.GetPlayerByPlayerNetID(1).playerName;
        // The live list is assigned rather than copied, but ToJson serializes it on the next line,
        // so entries recorded later are not part of this upload.
        tosend.log = log;
        string serial = JsonUtility.ToJson(tosend);
        GameSparksManager.instance.SaveGameLog(GameEngine.instance.gameID, serial);
    }
    /// <summary>
    /// Parses the embedded JSON below through LoadFromData, which passes the fixed key given there
    /// to onSuccess unchanged.
    /// </summary>
    public void DownloadFromDatastore(System.Action<string> onSuccess)
    {
        // The literal follows LogForSerializing's keys: two card-ID lists, two pinned rival lists,
        // two names and a log array. Each log entry carries id, pnid and a nested d object, and
        // the ids run in order from 0 to 74.
        string sampleLog = @"{
  ""netPlayer0Cards"": [
   ""thefourhorsemen"",
   ""wardrums"",
   ""silverfortress"",
   ""westernraids"",
   ""horsearchers"",
   ""guildoftraders"",
   ""bastion"",
   ""citadel"",
   ""conquistadors"",
   ""phalanx"",
   ""pyramidofages"",
   ""kingmaker"",
   ""explorers"",
   ""siegetower"",
   ""100daysfestival"",
   ""fireworks"",
   ""hiddenagent"",
   ""fearlesslancers"",
   ""trench"",
   ""muralofpeace"",
   ""spymaster"",
   ""raiders"",
   ""armsdealers"",
   ""theundying"",
   ""caltrops"",
   ""longbows"",
   ""huntresses"",
   ""silencers"",
   ""warmonger"",
   ""patrons"",
   ""warchantress"",
   ""trebuchets"",
   ""shinobi"",
   ""meditationhall"",
   ""watchtower"",
   ""plunderers"",
   ""arena"",
   ""goldmine"",
   ""herostomb"",
   ""infernalfireworks"",
   ""plaguebearer"",
   ""templeofprotection"",
   ""vandal"",
   ""palaceofriches"",
   ""barons"",
   ""marauders"",
   ""dragoons"",
   ""greatcouncil"",
   ""crafts"",
   ""southernraids"",
   ""pyrotechs"",
   ""myrmidons"",
   ""hallowedground"",
   ""redoubt"",
   ""imperialguard"",
   ""shadowdancers"",
   ""diamondmine"",
   ""joust"",
   ""kingsgift"",
   ""makeshiftbarricade"",
   ""easternraids"",
   ""saboteur"",
   ""silvermine"",
   ""ballistas"",
   ""mausoleum"",
   ""templeofwar"",
   ""legion"",
   ""trainer"",
   ""gleefuldestroyer"",
   ""fortunehunters"",
   ""merchantfleet"",
   ""spearmen"",
   ""guildofartists"",
   ""shadowsociety"",
   ""songofthefallen"",
   ""ballisticsengineer"",
   ""gladiators"",
   ""prescientpriestess"",
   ""survivors"",
   ""moat"",
   ""chariots"",
   ""ruinerofallthings"",
   ""jumblingjester"",
   ""thehorde"",
   ""princeinhiding"",
   ""collapsiblebridge"",
   ""dansemacabre"",
   ""merficulmedics"",
   ""goodtradedeal"",
   ""lordsprotector"",
   ""shocktroops"",
   ""blindboltthrowers""
  ],
  ""netPlayer1Cards"": [
   ""plunderers"",
   ""horsearchers"",
   ""kingsgift"",
   ""raiders"",
   ""survivors"",
   ""fireworks"",
   ""southernraids"",
   ""warchantress"",
   ""caltrops"",
   ""palaceofriches"",
   ""marauders"",
   ""shadowdancers"",
   ""fortunehunters"",
   ""explorers"",
   ""silverfortress"",
   ""armsdealers"",
   ""herostomb"",
   ""conquistadors"",
   ""saboteur"",
   ""easternraids"",
   ""greatcouncil"",
   ""templeofwar""
  ],
  ""netPlayer0RivalCards"": [
   ""thefourhorsemen"",
   ""explorers""
  ],
  ""netPlayer1RivalCards"": [
   ""shadowdancers""
  ],
  ""netPlayer0Name"": ""SamplePlayerOne"",
  ""netPlayer1Name"": ""SamplePlayerTwo"",
  ""log"": [
   {
    ""id"": 0,
    ""pnid"": 0,
    ""d"": {
     ""t"": 1,
     ""d"": -1,
     ""iv"": 227833732
    }
   },
   {
    ""id"": 1,
    ""pnid"": 0,
    ""d"": {
     ""t"": 2,
     ""d"": -1,
     ""iv"": 0
    }
   },
   {
    ""id"": 2,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 3,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 4,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 5,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 6,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 7,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 8,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 9,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 10,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 11,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 12,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 13,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 14,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 15,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 16,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 17,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 18,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 19,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 8,
     ""iv"": 0
    }
   },
   {
    ""id"": 20,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 21,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 22,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 23,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 24,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 25,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 26,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 27,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 28,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 29,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 30,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 31,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 5,
     ""iv"": 0
    }
   },
   {
    ""id"": 32,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 33,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 8,
     ""iv"": 0
    }
   },
   {
    ""id"": 34,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 5,
     ""iv"": 0
    }
   },
   {
    ""id"": 35,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 36,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 37,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 38,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 39,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 40,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 41,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 42,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 43,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 44,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 45,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 46,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 8,
     ""iv"": 0
    }
   },
   {
    ""id"": 47,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 5,
     ""iv"": 0
    }
   },
   {
    ""id"": 48,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 49,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 50,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 51,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 9,
     ""iv"": 0
    }
   },
   {
    ""id"": 52,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 5,
     ""iv"": 0
    }
   },
   {
    ""id"": 53,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 2,
     ""iv"": 0
    }
   },
   {
    ""id"": 54,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 55,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 56,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 57,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 58,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 59,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 60,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 61,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 62,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 63,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 64,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 0,
     ""iv"": 0
    }
   },
   {
    ""id"": 65,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 66,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 67,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 68,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 69,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 3,
     ""iv"": 0
    }
   },
   {
    ""id"": 70,
    ""pnid"": 0,
    ""d"": {
     ""t"": 0,
     ""d"": 9,
     ""iv"": 0
    }
   },
   {
    ""id"": 71,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 4,
     ""iv"": 0
    }
   },
   {
    ""id"": 72,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 1,
     ""iv"": 0
    }
   },
   {
    ""id"": 73,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 9,
     ""iv"": 0
    }
   },
   {
    ""id"": 74,
    ""pnid"": 1,
    ""d"": {
     ""t"": 0,
     ""d"": 5,
     ""iv"": 0
    }
   }
  ]
 }";
        LoadFromData("blah", sampleLog, onSuccess);
    }

    void LoadFromData(string key, string data, System.Action<string> onSuccess)
    {
        LogForSerializing loaded = JsonUtility.FromJson<LogForSerializing>(data);
        // Replaces the live log outright, so anything recorded before loading is dropped.
        log = loaded.log;
        // Without an engine only the log is loaded, and player data is left untouched.
        if (GameEngine.instance)
        {
            GameEngine.instance.GetPlayerByPlayerNetID(0).unlockedCards = loaded.netPlayer0Cards;
            GameEngine.instance.GetPlayerByPlayerNetID(1).unlockedCards = loaded.netPlayer1Cards;
            GameEngine.instance.GetPlayerByPlayerNetID(0).pinnedRivalCards = loaded.netPlayer0RivalCards;
            GameEngine.instance.GetPlayerByPlayerNetID(1).pinnedRivalCards = loaded.netPlayer1RivalCards;
            GameEngine.instance.GetPlayerByPlayerNetID(0).playerName = loaded.netPlayer0Name;
            GameEngine.instance.GetPlayerByPlayerNetID(1).playerName = loaded.netPlayer1Name;
        }

        // onSuccess runs whether or not an engine was present.
        onSuccess(key);
    }

    /// <summary>
    /// Pending entries wait for CatchUp to deliver them, while non-pending ones go straight into
    /// the live log. Either list keeps entries in arrival order.
    /// </summary>
    public void RecordData(RemoteCallData data, int playerNetID, int replayID, bool pending)
    {
        LogEntry entry = new LogEntry();
        entry.d = data;
        entry.pnid = playerNetID;
        entry.id = replayID;
        if (pending)
        {
            pendingLog.Add(entry);
        }
        else
        {
            log.Add(entry);
        }
    }

    public void ReplayFromServerToClient(int index)
    {
        // index must lie within the live log, or this throws.
        LogEntry entry = log[index];
        Debug.Log("replaying " + entry.pnid + " " + entry.d.t);
        // An entry whose player or network player is missing is skipped with a debug message
        // instead of throwing.
        if (GameEngine.instance.GetPlayerByPlayerNetID(entry.pnid) == null ||
            GameEngine.instance.GetPlayerByPlayerNetID(entry.pnid).networkPlayer == null)
        {
            Debug.Log("Can't replay, networkPlayer is null");
            return;
        }
        // Resends with the entry's original replay ID, the engine replayLog's current Count and a
        // true flag.
        GameEngine.instance.GetPlayerByPlayerNetID(entry.pnid).networkPlayer.DoSendData(entry.d,
            entry.id, GameEngine.instance.replayLog.Count, true);
    }

    /// <summary>
    /// Consumes at most one entry per call. It returns true if it did and false once the queue is
    /// empty, so a caller can loop until false to drain it.
    /// </summary>
    public bool CatchUp()
    {
        if (pendingLog.Count > 0)
        {
            LogEntry entry = pendingLog[0];
            // The entry is removed before delivery, so it is gone even if delivery throws, and any
            // entries queued during delivery land behind the remaining ones.
            pendingLog.RemoveAt(0);
            // entry.pnid must name an existing player, or the networkPlayer check below throws.
            Player player = GameEngine.instance.GetPlayerByPlayerNetID(entry.pnid);
            if (player.networkPlayer)
            {
                // The third argument is the engine replayLog's Count at the moment of delivery.
                player.networkPlayer.ReceiveData(entry.d, entry.id, GameEngine.instance.replayLog.Count);
            }
            else if (entry.d.t == RemoteCallType.TYPE_LEFT_GAME)
            {
                // Without a network player, only a left-game entry has an effect; any other entry
                // is consumed and dropped.
                player.HandleLeaveGame();
            }
            return true;
        }
        return false;
    }

    public void StartReplay()
    {
        // The loaded list itself becomes the queue, not a copy. The live log then starts empty, so
        // Count reads 0 until something is recorded again.
        pendingLog = log;
        log = new List<LogEntry>();
        // The two calls deliver the first two entries at once. With a shorter log, the extra call
        // simply returns false. The rest wait for later CatchUp calls.
        CatchUp();
        CatchUp();
    }

    /// <summary>
    /// Counts only the live log, never the pending queue.
    /// </summary>
    public int Count
    {
        get
        {
            return log.Count;
        }
    }
}
