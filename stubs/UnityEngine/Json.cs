// Stand-in for UnityEngine.JsonUtility on Newtonsoft.Json, with Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	public static class JsonUtility {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new UnityContractResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Formatting = Formatting.None,
			FloatFormatHandling = FloatFormatHandling.DefaultValue
		};

		public static string ToJson(object obj) {
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, settings);
		}
		public static T FromJson<T>(string json) {
			if (string.IsNullOrEmpty(json)) return default(T);
			object target = Activator.CreateInstance(typeof(T), true);
			JsonConvert.PopulateObject(json, target, settings);
			return (T)target;
		}

		class UnityContractResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				List<MemberInfo> list = new List<MemberInfo>();
				// Fields that hold UnityEngine objects are left out of the JSON in this stub,
				// where Unity's ToJson records each such reference by its instance ID.
				foreach (FieldInfo f in Serialization.Fields(objectType, false)) list.Add(f);
				return list;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				FieldInfo field = (FieldInfo)member;
				property.Readable = true;
				property.Writable = true;
				property.ValueProvider = new DefaultingValueProvider(field);
				return property;
			}
			protected override JsonContract CreateContract(Type objectType) {
				if (objectType != typeof(string) && !objectType.IsPrimitive && !objectType.IsEnum && !objectType.IsArray
					&& !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)) && objectType != typeof(decimal)) {
					return CreateObjectContract(objectType);
				}
				return base.CreateContract(objectType);
			}
		}

		class DefaultingValueProvider : IValueProvider {
			readonly FieldInfo field;
			public DefaultingValueProvider(FieldInfo field) { this.field = field; }
			public void SetValue(object target, object value) { field.SetValue(target, value); }
			public object GetValue(object target) {
				object value = field.GetValue(target);
				if (value != null) return value;
				Type type = field.FieldType;
				if (type == typeof(string)) return "";
				if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
				if (type != field.DeclaringType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(type, true);
				return null;
			}
		}
	}

	internal static class Serialization {
		static readonly Dictionary<(Type, bool), List<FieldInfo>> cache = new Dictionary<(Type, bool), List<FieldInfo>>();

		// Unity's rule: public instance fields, not readonly or [NonSerialized], of a serializable type; base class fields first.
		internal static List<FieldInfo> Fields(Type type, bool objectRefs) {
			List<FieldInfo> list;
			if (cache.TryGetValue((type, objectRefs), out list)) return list;
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
			list = new List<FieldInfo>();
			foreach (Type t in chain) {
				if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private fields are skipped even when marked [SerializeField], which Unity
					// does serialize.
					if (!f.IsPublic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!SerializableType(f.FieldType, objectRefs, true)) continue;
					list.Add(f);
				}
			}
			cache[(type, objectRefs)] = list;
			return list;
		}
		static bool SerializableType(Type t, bool objectRefs, bool allowCollection) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return objectRefs;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object) || t.IsPointer) return false;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), objectRefs, false);
			if (t.IsGenericType) {
				return allowCollection && t.GetGenericTypeDefinition() == typeof(List<>) && SerializableType(t.GetGenericArguments()[0], objectRefs, false);
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// Instantiate's copy: serialized fields of game types; every field of the stand-in's own types. Delegates are not copied.
		internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			Type type = from.GetType();
			if (StandIn(type)) CopyAll(type, from, to, map, 0);
			else foreach (FieldInfo f in Fields(type, true)) f.SetValue(to, Copy(f.GetValue(from), map, 0));
		}
		static bool StandIn(Type t) {
			string ns = t.Namespace ?? "";
			return ns.StartsWith("UnityEngine") || ns.StartsWith("DG.");
		}
		static void CopyAll(Type type, object from, object to, Dictionary<Object, Object> map, int depth) {
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(to, Copy(f.GetValue(from), map, depth));
				}
			}
		}
		static object Copy(object v, Dictionary<Object, Object> map, int depth) {
			// A null stays null in the copy, where Unity's serializer gives an empty string or a
			// new instance of a serializable class.
			if (v == null) return null;
			if (v is Object o) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			// The copy keeps the value's runtime type, where Unity's serializer writes a subclass
			// value as the field's declared type.
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (v is Array a) {
				Type elementType = t.GetElementType();
				if (typeof(Delegate).IsAssignableFrom(elementType)) return Array.CreateInstance(elementType, 0);
				Array copy = Array.CreateInstance(elementType, a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(t);
				if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return copy;
				foreach (object e in (IList)v) copy.Add(Copy(e, map, depth + 1));
				return copy;
			}
			if (typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return v;
			bool standIn = StandIn(t);
			if (!standIn && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
			if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
			object made = Activator.CreateInstance(t, true);
			if (standIn) CopyAll(t, v, made, map, depth + 1);
			else foreach (FieldInfo f in Fields(t, true)) f.SetValue(made, Copy(f.GetValue(v), map, depth + 1));
			return made;
		}
	}
}
