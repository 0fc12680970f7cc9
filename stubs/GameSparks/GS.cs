// Stand-in for GameSparks.Core.GS (SDK connection and session) and GameSparksSettings: replies come from Backend on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

public static class GameSparksSettings {
	/// <summary>
	/// Fixed at false here, whereas in the SDK this value is read from the GameSparks settings
	/// asset.
	/// </summary>
	public static bool PreviewBuild { get { return false; } }
}

namespace GameSparks.Core {
	/// <summary>
	/// Only AuthToken is declared here, while the SDK's IGSPlatform carries many more members.
	/// </summary>
	public interface IGSPlatform {
		string AuthToken { get; }
	}

	public static class GS {
		class Platform : IGSPlatform {
			public string AuthToken { get; set; }
			public string UserId;
		}

		class Pending {
			public int frame;
			public string requestClass;
			public Dictionary<string, object> request;
			public Action<Dictionary<string, object>> reply;
		}

		static readonly Platform platform = new Platform();
		static readonly List<Pending> queue = new List<Pending>();
		static string accountFile;
		static bool connecting;
		static bool announceUnavailable;

		// The stand-in's own setting: the file holding the one account (and its session token).
		public static string AccountFile {
			get { return accountFile; }
			set { accountFile = value; Restart(); }
		}

		public static bool Available { get; private set; }
		public static bool Authenticated { get { return !string.IsNullOrEmpty(platform.AuthToken) && platform.AuthToken != "0"; } }
		public static IGSPlatform GSPlatform { get { return platform; } }
		public static Action<string> GameSparksAuthenticated { get; set; }
		public static Action<bool> GameSparksAvailable { get; set; }

		static GS() {
			string env = Environment.GetEnvironmentVariable("GAMESPARKS_ACCOUNT_FILE");
			accountFile = !string.IsNullOrEmpty(env) ? env
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cardgame", "gamesparks-account.json");
			PlayerLoop.RegisterSystem("GameSparks", Tick, () => queue.Count > 0 || connecting || announceUnavailable, () => {
				GameSparksAuthenticated = null;
				GameSparksAvailable = null;
				Restart();
			});
			Restart();
		}

		// Logs out: forgets the session token (also in the file), drops the connection and reconnects on a later frame.
		public static void Reset() {
			Backend.EndSession();
			platform.AuthToken = null;
			platform.UserId = null;
			queue.Clear();
			if (Available) announceUnavailable = true;
			Available = false;
			connecting = true;
		}

		static void Restart() {
			queue.Clear();
			Available = false;
			announceUnavailable = false;
			connecting = true;
			platform.AuthToken = Backend.StoredSession(out platform.UserId);
		}

		internal static void Send(string requestClass, Dictionary<string, object> request, Action<Dictionary<string, object>> reply) {
			queue.Add(new Pending { frame = PlayerLoop.frameCount, requestClass = requestClass, request = request, reply = reply });
		}

		static void Tick() {
			if (announceUnavailable) {
				announceUnavailable = false;
				Call(() => { if (GameSparksAvailable != null) GameSparksAvailable(false); });
			} else if (connecting) {
				connecting = false;
				Available = true;
				Call(() => { if (GameSparksAvailable != null) GameSparksAvailable(true); });
				if (Authenticated) Call(() => { if (GameSparksAuthenticated != null) GameSparksAuthenticated(platform.UserId); });
			}
			while (Available && queue.Count > 0 && queue[0].frame < PlayerLoop.frameCount) {
				Pending pending = queue[0];
				queue.RemoveAt(0);
				Dictionary<string, object> reply = null;
				Call(() => reply = Backend.Handle(pending.requestClass, pending.request, platform.AuthToken));
				if (reply == null) reply = new Dictionary<string, object> {
					{ "error", new Dictionary<string, object> { { "error", "server" } } }, { "scriptData", new Dictionary<string, object>() }
				};
				string token = reply.ContainsKey("error") ? null : GSDataString(reply, "authToken");
				if (token != null) {
					platform.AuthToken = token;
					platform.UserId = GSDataString(reply, "userId");
					Call(() => { if (GameSparksAuthenticated != null) GameSparksAuthenticated(platform.UserId); });
				}
				Call(() => pending.reply(reply));
			}
		}

		static string GSDataString(Dictionary<string, object> d, string key) {
			object v;
			return d.TryGetValue(key, out v) ? v as string : null;
		}

		static void Call(Action action) {
			try { action(); } catch (Exception e) { Debug.LogException(e); }
		}
	}
}
