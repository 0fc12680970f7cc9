// Stand-in for GameSparks.Core GSData/GSRequestData: a JSON object held as plain dictionaries and lists.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core {
	public class GSData {
		internal readonly Dictionary<string, object> data;

		internal GSData(Dictionary<string, object> data) { this.data = data ?? new Dictionary<string, object>(); }

		public string JSON { get { return JsonConvert.SerializeObject(data); } }

		public bool ContainsKey(string name) { return data.ContainsKey(name); }

		public int? GetInt(string name) {
			object v = Get(name);
			if (v is int i) return i;
			if (v is long l) return l >= int.MinValue && l <= int.MaxValue ? (int)l : (int?)null;
			if (v is double d) return d >= int.MinValue && d <= int.MaxValue ? (int)Math.Round(d) : (int?)null;
			return null;
		}

		/// <summary>
		/// This is internal here, while the SDK's GSData exposes GetLong publicly.
		/// </summary>
		internal long? GetLong(string name) {
			object v = Get(name);
			if (v is int || v is long || v is double) return Convert.ToInt64(v);
			return null;
		}

		public string GetString(string name) { return Get(name) as string; }

		public bool? GetBoolean(string name) {
			object v = Get(name);
			return v is bool b ? b : (bool?)null;
		}

		public List<string> GetStringList(string name) {
			if (!(Get(name) is List<object> list)) return null;
			List<string> result = new List<string>();
			foreach (object o in list) result.Add(o as string ?? o?.ToString());
			return result;
		}

		public GSData GetGSData(string name) {
			return Get(name) is Dictionary<string, object> d ? new GSData(d) : null;
		}

		public List<GSData> GetGSDataList(string name) {
			if (!(Get(name) is List<object> list)) return null;
			List<GSData> result = new List<GSData>();
			foreach (object o in list) if (o is Dictionary<string, object> d) result.Add(new GSData(d));
			return result;
		}

		object Get(string name) {
			object v;
			return name != null && data.TryGetValue(name, out v) ? v : null;
		}

		internal static Dictionary<string, object> Parse(string json) {
			if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, object>();
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				return Plain(JToken.ReadFrom(reader)) as Dictionary<string, object> ?? new Dictionary<string, object>();
			}
		}

		static object Plain(JToken token) {
			switch (token.Type) {
				case JTokenType.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties()) d[p.Name] = Plain(p.Value);
					return d;
				case JTokenType.Array:
					List<object> l = new List<object>();
					foreach (JToken e in (JArray)token) l.Add(Plain(e));
					return l;
				case JTokenType.Integer:
					long n = token.Value<long>();
					return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Boolean: return token.Value<bool>();
				case JTokenType.String: return token.Value<string>();
				case JTokenType.Null:
				case JTokenType.Undefined: return null;
				default: return token.ToString();
			}
		}

		internal static object Copy(object value) {
			if (value is Dictionary<string, object> d) {
				Dictionary<string, object> copy = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> kv in d) copy[kv.Key] = Copy(kv.Value);
				return copy;
			}
			if (value is List<object> l) {
				List<object> copy = new List<object>();
				foreach (object e in l) copy.Add(Copy(e));
				return copy;
			}
			if (value is long n && n >= int.MinValue && n <= int.MaxValue) return (int)n;
			return value;
		}
	}

	public class GSRequestData : GSData {
		public GSRequestData(string json) : base(Parse(json)) { }
	}
}
