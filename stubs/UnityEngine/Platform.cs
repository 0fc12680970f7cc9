// Stand-in for UnityEngine platform statics: Time, Random, Input, Screen, Application, SystemInfo, Caching, Debug.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine {
	public static class Time {
		public static float time { get { return (float)Engine.time; } }
		/// <summary>
		/// Every frame reports the fixed step of 0.05 seconds, unlike Unity, where deltaTime is the
		/// measured length of the last frame.
		/// </summary>
		public static float deltaTime { get { return PlayerLoop.FixedStep; } }
		public static float timeSinceLevelLoad { get { return (float)Engine.time; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
	}

	public static class Random {
		static System.Random rng = new System.Random(0);
		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static float value { get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}

	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Input {
		internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static void BeginFrame() { down = pressed; pressed = new HashSet<KeyCode>(); }
		internal static void EndFrame() { down.Clear(); }
		internal static void Clear() { pressed.Clear(); down.Clear(); }
		/// <summary>
		/// GetKey reads the same one-frame set as GetKeyDown, unlike Unity, where GetKey stays true
		/// for as long as the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		/// <summary>
		/// The mouse position is always zero, unlike Unity, which reports the pointer position in
		/// pixels.
		/// </summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public struct Resolution {
		public int width;
		public int height;
		public int refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	// Screen and Canvas.pixelRect are 0x0: MainMenuManager's rescale loop then never calls RandomScale.SetScale,
	// and its orientation wait loop ends at once.
	public static class Screen {
		public static int width { get { return 0; } }
		public static int height { get { return 0; } }
		public static float dpi { get { return 0f; } }
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static Resolution currentResolution { get { return new Resolution(); } }
	}

	public enum RuntimePlatform { LinuxPlayer = 13, WebGLPlayer = 17 }
	public enum SystemLanguage { English = 10 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		// The stand-in's setting: env APPLICATION_DATA_PATH, else the current directory.
		public static string dataPath { get { return Environment.GetEnvironmentVariable("APPLICATION_DATA_PATH") is string path && path != "" ? path : Directory.GetCurrentDirectory(); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// OpenURL, Quit and ExternalEval only write a log line, unlike Unity, where they open the
		/// link, quit the player or run the script.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); }
		public static void ExternalEval(string script) { Debug.Log("Application.ExternalEval: " + script); }

		internal static void RemoveGameHandlers() {
			logMessageReceived = Without(logMessageReceived);
			logMessageReceivedThreaded = Without(logMessageReceivedThreaded);
		}
		static LogCallback Without(LogCallback list) {
			if (list == null) return null;
			foreach (Delegate d in list.GetInvocationList()) {
				if (d.Target is Object || (d.Target == null && typeof(Component).IsAssignableFrom(d.Method.DeclaringType))) list -= (LogCallback)d;
			}
			return list;
		}

		[ThreadStatic] static bool raising;
		internal static void Raise(string condition, string stackTrace, LogType type) {
			if (raising) return;
			raising = true;
			try {
				try { logMessageReceived?.Invoke(condition, stackTrace, type); } catch (Exception e) { Console.Error.WriteLine("Exception in logMessageReceived handler: " + e); }
				try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); } catch (Exception e) { Console.Error.WriteLine("Exception in logMessageReceivedThreaded handler: " + e); }
			} finally {
				raising = false;
			}
		}
	}

	public static class SystemInfo {
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public static class Caching {
		public static bool ready { get { return true; } }
	}

	public static class Debug {
		static readonly object gate = new object();
		static void Write(string prefix, string condition, string stackTrace, LogType type, bool printStack) {
			lock (gate) Console.Error.WriteLine(prefix + condition + (printStack && stackTrace != "" ? "\n" + stackTrace : ""));
			Application.Raise(condition, stackTrace, type);
		}
		public static void Log(object message) { Write("Log: ", Str(message), "", LogType.Log, false); }
		public static void LogWarning(object message) { Write("Warning: ", Str(message), "", LogType.Warning, false); }
		public static void LogError(object message) { Write("Error: ", Str(message), "", LogType.Error, false); }
		public static void LogException(Exception exception) {
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception, true);
		}
		static string Str(object o) { return o == null ? "Null" : o.ToString(); }
	}

	public class UnityException : Exception {
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public class MissingReferenceException : Exception {
		public MissingReferenceException(string message) : base(message) { }
	}
}
