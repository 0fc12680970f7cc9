// Stand-in for the Opencoding debug console's CommandHandlerSystem: no console UI; the host runs typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace Opencoding.CommandHandlerSystem {
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandHandlerAttribute : Attribute {
	}

	public static class CommandHandlers {
		static readonly Dictionary<string, (object target, MethodInfo method)> handlers = new Dictionary<string, (object, MethodInfo)>(StringComparer.OrdinalIgnoreCase);

		public static void RegisterCommandHandlers(object target) {
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (method.IsDefined(typeof(CommandHandlerAttribute), true)) handlers[method.Name] = (method.IsStatic ? null : target, method);
		}

		// Runs "Name arg1 "arg two" ..."; false if no such command (or its object was destroyed).
		public static bool Execute(string line) {
			List<string> words = Split(line);
			if (words.Count == 0 || !handlers.TryGetValue(words[0], out var handler)) return false;
			if (handler.target is UnityEngine.Object o && o == null) {
				handlers.Remove(words[0]);
				return false;
			}
			object[] args;
			try {
				args = ParseArgs(handler.method, words.Skip(1).ToList());
			} catch (ArgumentException e) {
				System.Console.Error.WriteLine(e.Message);
				return true;
			}
			Invoke(handler.method, handler.target, args);
			return true;
		}

		// Words split on whitespace; double quotes group words.
		public static List<string> Split(string line) {
			return Regex.Matches(line ?? "", "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
		}

		// Converts words to the method's parameters (string, numbers, bool, enums; omitted optional ones default).
		public static object[] ParseArgs(MethodInfo method, IList<string> words) {
			ParameterInfo[] parameters = method.GetParameters();
			string usage = method.Name + "(" + string.Join(", ", parameters.Select(p => p.ParameterType.Name + " " + p.Name)) + ")";
			if (words.Count > parameters.Length || parameters.Skip(words.Count).Any(p => !p.HasDefaultValue)) throw new ArgumentException("Usage: " + usage);
			object[] args = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++) {
				Type type = parameters[i].ParameterType;
				try {
					if (i >= words.Count) args[i] = parameters[i].DefaultValue;
					else if (type == typeof(string)) args[i] = words[i];
					else if (type.IsEnum) args[i] = Enum.Parse(type, words[i], true);
					else if (type == typeof(bool)) args[i] = bool.Parse(words[i]);
					else args[i] = Convert.ChangeType(words[i], type, CultureInfo.InvariantCulture);
				} catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException) {
					throw new ArgumentException("Usage: " + usage + " (" + parameters[i].Name + ": " + e.Message + ")");
				}
			}
			return args;
		}

		// Invokes, rethrowing the method's own exception.
		public static object Invoke(MethodInfo method, object target, object[] args) {
			try {
				return method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				return null;
			}
		}
	}
}
