// The start: loads the scene, runs frames, turns typed lines (standard input) into input, prints the screen.
// Typed commands, one a line (after each the host runs a frame, then frames until nothing is pending, at most 60 s, and prints the screen):
//   screen                       print the screen only
//   wait <seconds>               run frames for that much simulated time
//   key <KeyCode>[+<KeyCode>] [line]   press keys for one frame (key Return, key LeftShift+Tab); a line after them runs in that frame
//   type <field> <text>          set the text of the active input field whose name or placeholder contains <field>
//   press <label>                click the active button with that label (exact, else contains, else object name)
//   click <name>                 click a card or rival card by its name or id (a face-down one first)
//   slide <name> <value>         set the value of the active slider whose name contains <name> (slide UIScale 1.2)
//   <Type>.<Method> [args]       call a scene handler on Type.instance (MainMenuManager.ShowSoloDialog)
//   <Command> [args]             a debug console command ([CommandHandler]: AIOnly, LoginConsole name "pass word" ...)
//   # ...                        a comment; blank lines are skipped
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Program {
	const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
	static string heldLine;
	// The lines said while a typed line's frames ran (emotes, a campaign rival's lines): a bubble closes within seconds.
	static readonly List<string> spoken = new List<string>();
	static readonly HashSet<EmoteUI> heard = new HashSet<EmoteUI>();

	// `dotnet run --project host -- simulator` or `-- status` loads the metagame simulator's or the status monitor's scene.
	static void Main(string[] args) {
		Console.Write(Start(args.FirstOrDefault(), Environment.TickCount));
		string line;
		while ((line = Console.ReadLine()) != null)
			Console.Write(Execute(line));
	}

	// Loads the scene and returns the first screen; the tests start the game this way too, on a fixed seed.
	public static string Start(string scene = null, int seed = 0) {
		CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		PlayerLoop.Reset();
		UnityEngine.Random.InitState(seed);
		GameRandom.SetSeed(seed);
		// A line after `key` runs in the key's frame, as a click does while a key is held.
		PlayerLoop.RegisterSystem("Host", () => { string line = heldLine; heldLine = null; if (line != null) Interpret(line); }, () => heldLine != null, () => heldLine = null);
		PlayerLoop.RegisterSystem("Said", Listen, null, () => { spoken.Clear(); heard.Clear(); });
		if (scene == "simulator") GameScene.LoadSimulator();
		else if (scene == "status") GameScene.LoadStatusMonitor();
		else GameScene.Load();
		PlayerLoop.RunUntilSettled();
		return Screen();
	}

	// Runs one typed line, then frames until nothing is pending, and returns what it printed and the screen.
	public static string Execute(string line) {
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#")) return "";
		string said = "";
		try {
			if (!Interpret(line)) said = "Unknown command: " + line + "\n";
		} catch (Exception e) {
			// The host's own refusals (no such button, a command's usage) print; an exception from the game is logged as the engine logs one.
			if (e.TargetSite?.DeclaringType == typeof(Program) || e.TargetSite?.DeclaringType == typeof(CommandHandlers)) Console.Error.WriteLine(e.Message);
			else Debug.LogException(e);
			said = "Error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message) + "\n";
		}
		if (line != "screen") {
			PlayerLoop.Step();
			PlayerLoop.RunUntilSettled(60);
		}
		said += string.Concat(spoken.Select(s => s + "\n"));
		spoken.Clear();
		return said + Screen();
	}

	static void Listen() {
		if (GameEngine.instance == null) return;
		foreach (Player player in GameEngine.instance.orderedPlayers)
			foreach (EmoteUI emote in player.GetComponentsInChildren<EmoteUI>())
				if (heard.Add(emote)) spoken.Add(player.playerName + " says: " + Strip(emote.text.text));
	}

	static bool Interpret(string line) {
		List<string> words = CommandHandlers.Split(line);
		string rest = line.Substring(Math.Min(words[0].Length, line.Length)).Trim();
		switch (words[0].ToLowerInvariant()) {
		case "screen": return true;
		case "wait": PlayerLoop.RunFor(float.Parse(rest)); return true;
		case "key":
			foreach (string key in words[1].Split('+')) PlayerLoop.PressKey(Enum.Parse<KeyCode>(key, true));
			if (words.Count > 2) heldLine = rest.Substring(words[1].Length).Trim();
			return true;
		case "type": TypeInto(words[1], words.Count > 2 ? string.Join(" ", words.Skip(2)) : ""); return true;
		case "press": Press(rest.Trim('"')); return true;
		case "click": Click(rest.Trim('"')); return true;
		case "slide": Active<Slider>().Last(s => Has(s.gameObject.name, words[1])).value = float.Parse(words[2], CultureInfo.InvariantCulture); return true;
		}
		// A console command's wrong or missing argument is reported with its usage.
		MethodInfo command = typeof(GameScene).Assembly.GetTypes().SelectMany(t => t.GetMethods(all)).FirstOrDefault(m => m.IsDefined(typeof(CommandHandlerAttribute)) && string.Equals(m.Name, words[0], StringComparison.OrdinalIgnoreCase));
		if (command != null) CommandHandlers.ParseArgs(command, words.Skip(1).ToList());
		return CallHandler(words) || CommandHandlers.Execute(line);
	}

	static IEnumerable<T> Active<T>() where T : Behaviour {
		return PlayerLoop.AllGameObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).Where(c => c != null && c.isActiveAndEnabled);
	}

	static string Strip(string text) {
		return Regex.Replace(Regex.Replace(text ?? "", " *<color=#00000000>o</color> *", " "), "</?[a-zA-Z]+(=[^>]*)?>", "").Trim();
	}

	static void TypeInto(string field, string text) {
		InputField input = Active<InputField>().LastOrDefault(f => Has(f.gameObject.name, field) || f.placeholder != null && Has(f.placeholder.GetComponent<Text>()?.text, field));
		if (input == null) throw new ArgumentException("No input field " + field);
		input.text = text;
	}

	static bool Has(string s, string part) {
		return s != null && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	static void Press(string label) {
		List<(Button button, string text)> buttons = Active<Button>().Where(b => b.interactable).Select(b => (b, Strip(b.GetComponentInChildren<Text>()?.text))).ToList();
		var pick = buttons.LastOrDefault(b => string.Equals(b.text, label, StringComparison.OrdinalIgnoreCase));
		if (pick.button == null) pick = buttons.LastOrDefault(b => Has(b.text, label));
		if (pick.button == null) pick = buttons.LastOrDefault(b => Has(b.button.gameObject.name, label));
		if (pick.button == null) throw new ArgumentException("No button " + label);
		foreach (IPointerDownHandler handler in pick.button.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(new PointerEventData(EventSystem.current));
		pick.button.onClick.Invoke();
	}

	// The active button on the card or rival card of that name or id (or that object name), a face-down one first.
	static void Click(string name) {
		Button pick = Active<Button>().Where(b => b.interactable && !OffTable(b) && Names(b.gameObject).Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
			.OrderBy(b => b.GetComponent<CardEffects>()?.IsCardBackImageActive() == true ? 0 : 1).FirstOrDefault();
		if (pick == null) throw new ArgumentException("No card " + name);
		pick.onClick.Invoke();
	}

	// What lies under a player's offscreenCards, where the game parks the cards it deals and takes away, is off the table.
	static bool OffTable(Component c) {
		if (GameEngine.instance == null) return false;
		for (Transform t = c.transform; t != null; t = t.parent)
			if (GameEngine.instance.orderedPlayers.Any(p => p.offscreenCards == t)) return true;
		return false;
	}

	static string[] Names(GameObject go) {
		Card card = go.GetComponent<Card>();
		RivalCard rival = go.GetComponent<RivalCard>();
		return new[] { go.name, card?.cardName, card?.cardID, rival?.GetRivalID(), rival == null ? null : GameData.instance.GetRivalByID(rival.GetRivalID())?.rivalName };
	}

	// Type.Method args: a handler on the scene object Type.instance (else the last active one of that type, or a static one).
	static bool CallHandler(List<string> words) {
		string[] parts = words[0].Split('.');
		if (parts.Length != 2) return false;
		Type type = typeof(GameScene).Assembly.GetTypes().FirstOrDefault(t => t.Name == parts[0]);
		if (type == null) return false;
		MethodInfo method = type.GetMethods(all).Where(m => m.Name == parts[1]).OrderBy(m => Math.Abs(m.GetParameters().Length - (words.Count - 1))).FirstOrDefault();
		if (method == null) return false;
		object target = null;
		if (!method.IsStatic) {
			MemberInfo member = type.GetMember("instance", all).FirstOrDefault();
			target = member is FieldInfo f ? f.GetValue(null) : member is PropertyInfo p ? p.GetValue(null) : PlayerLoop.AllGameObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent(type)).LastOrDefault(c => c != null);
			if (target == null || target is UnityEngine.Object o && o == null) throw new InvalidOperationException(parts[0] + ".instance is not there");
		}
		CommandHandlers.Invoke(method, target, CommandHandlers.ParseArgs(method, words.Skip(1).ToList()));
		return true;
	}

	static string Screen() {
		StringBuilder screen = new StringBuilder("--- screen ---\n");
		List<InputField> fields = Active<InputField>().Where(f => f.text != "").ToList();
		foreach (Text t in Active<Text>().Where(t => !OffTable(t))) {
			InputField field = fields.FirstOrDefault(f => f.placeholder == t);
			string text = field == null ? Strip(t.text) : field.contentType == InputField.ContentType.Password ? new string('*', field.text.Length) : field.text;
			if (text.Length == 0) continue;
			Button button = t.GetComponentInParent<Button>();
			screen.Append(button != null && button.isActiveAndEnabled && button.interactable && button.GetComponentInChildren<Text>() == t ? "[" + text + "]\n" : text + "\n");
		}
		return screen.Append("---\n").ToString();
	}
}
