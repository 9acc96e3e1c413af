// Stand-in for UnityEngine.JsonUtility (engine host not available here): JSON of serialized fields (public or [SerializeField]) of [Serializable] types, arrays and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var b = new StringBuilder();
			WriteObj(b, obj, prettyPrint, 0);
			return b.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			object node = new Reader(json).Top();
			// Any type is created here, Object subclasses included; Unity throws an
			// ArgumentException instead of creating a new MonoBehaviour or ScriptableObject from
			// JSON.
			object o = New(type);
			// A top-level array or scalar is not a Dictionary, so the new object comes back with
			// its default field values; Unity throws an ArgumentException because the JSON must
			// represent an object.
			return Fill(o, node as Dictionary<string, object>);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			// A top-level array or scalar leaves the target unchanged here, where Unity throws an
			// ArgumentException.
			Fill(objectToOverwrite, new Reader(json).Top() as Dictionary<string, object>);
		}

		// ---- which fields ----
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Fields(Type t)
		{
			FieldInfo[] r;
			if (cache.TryGetValue(t, out r)) return r;
			var chain = new List<Type>();
			for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType) && !Object.IsCore(b); b = b.BaseType) chain.Insert(0, b);
			var l = new List<FieldInfo>();
			foreach (Type b in chain)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Ok(f.FieldType, true))
						l.Add(f);
			return cache[t] = l.ToArray();
		}

		static Type Elem(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}

		static bool Ok(Type t, bool listOk)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
			Type e = Elem(t);
			if (e != null) return listOk && Ok(e, false);
			if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") || t.IsValueType && t.Namespace == "UnityEngine";
		}

		static object New(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// ---- writing ----
		static void Nl(StringBuilder b, bool pretty, int depth)
		{
			if (pretty) b.Append('\n').Append(' ', depth * 4);
		}

		static void WriteObj(StringBuilder b, object o, bool pretty, int depth)
		{
			b.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				if (!first) b.Append(',');
				first = false;
				Nl(b, pretty, depth + 1);
				Str(b, f.Name);
				b.Append(pretty ? ": " : ":");
				WriteVal(b, f.GetValue(o), f.FieldType, pretty, depth + 1);
			}
			if (!first) Nl(b, pretty, depth);
			b.Append('}');
		}

		static void WriteVal(StringBuilder b, object v, Type t, bool pretty, int depth)
		{
			if (t == typeof(string)) Str(b, (string)v ?? "");
			else if (t == typeof(bool)) b.Append((bool)v ? "true" : "false");
			else if (t == typeof(float)) b.Append(((float)v).ToString("R", Inv));
			else if (t == typeof(double)) b.Append(((double)v).ToString("R", Inv));
			else if (t.IsEnum) b.Append(Convert.ToInt64(v, Inv).ToString(Inv));
			else if (t == typeof(char)) b.Append((int)(char)v);
			else if (t.IsPrimitive) b.Append(Convert.ToString(v, Inv));
			else if (Elem(t) != null)
			{
				Type e = Elem(t);
				b.Append('[');
				int n = 0;
				if (v != null)
					foreach (object x in (IEnumerable)v)
					{
						if (n++ > 0) b.Append(',');
						Nl(b, pretty, depth + 1);
						WriteVal(b, x, e, pretty, depth + 1);
					}
				if (n > 0) Nl(b, pretty, depth);
				b.Append(']');
			}
			else if (depth > 10) b.Append("{}");
			else WriteObj(b, v ?? New(t), pretty, depth);
		}

		static void Str(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': b.Append("\\\""); break;
					case '\\': b.Append("\\\\"); break;
					case '\n': b.Append("\\n"); break;
					case '\r': b.Append("\\r"); break;
					case '\t': b.Append("\\t"); break;
					case '\b': b.Append("\\b"); break;
					case '\f': b.Append("\\f"); break;
					default:
						if (c < 0x20) b.Append("\\u").Append(((int)c).ToString("x4")); else b.Append(c);
						break;
				}
			}
			b.Append('"');
		}

		// ---- reading: node tree of Dictionary / List / string / Num / bool / null ----
		sealed class Num { public string s; }

		static object Fill(object o, Dictionary<string, object> d)
		{
			if (d == null) return o;
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				object node;
				if (d.TryGetValue(f.Name, out node)) f.SetValue(o, Conv(node, f.FieldType, f.GetValue(o)));
			}
			return o;
		}

		static object Conv(object n, Type t, object old)
		{
			Num num = n as Num;
			if (t == typeof(string)) return n == null ? null : num != null ? num.s : n is bool ? ((bool)n ? "true" : "false") : n as string;
			if (t == typeof(bool)) return n is bool ? (bool)n : num != null ? double.Parse(num.s, Inv) != 0 : false;
			if (t.IsEnum)
			{
				if (n is string) return Enum.Parse(t, (string)n, true);
				return Enum.ToObject(t, num == null ? 0L : (long)double.Parse(num.s, Inv));
			}
			if (t.IsPrimitive)
			{
				if (num == null) return Activator.CreateInstance(t);
				long l;
				if (t != typeof(float) && t != typeof(double) && long.TryParse(num.s, NumberStyles.Integer, Inv, out l)) return Convert.ChangeType(l, t, Inv);
				return Convert.ChangeType(double.Parse(num.s, Inv), t, Inv);
			}
			Type e = Elem(t);
			if (e != null)
			{
				var items = n as List<object> ?? new List<object>();
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(e, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(Conv(items[i], e, null), i);
					return a;
				}
				var list = (IList)Activator.CreateInstance(t);
				foreach (object x in items) list.Add(Conv(x, e, null));
				return list;
			}
			return Fill(old ?? New(t), n as Dictionary<string, object>);
		}

		sealed class Reader
		{
			readonly string s;
			int i;

			public Reader(string s) { this.s = s; }

			public object Top()
			{
				object v = Val();
				Ws();
				if (i < s.Length) throw Err();
				return v;
			}

			Exception Err() { return new ArgumentException("JSON parse error at " + i); }

			void Ws() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

			object Val()
			{
				Ws();
				if (i >= s.Length) throw Err();
				char c = s[i];
				if (c == '{')
				{
					var d = new Dictionary<string, object>();
					i++; Ws();
					if (s[i] == '}') { i++; return d; }
					while (true)
					{
						Ws();
						if (s[i] != '"') throw Err();
						string k = Text();
						Ws();
						if (s[i++] != ':') throw Err();
						d[k] = Val();
						Ws();
						if (s[i] == ',') { i++; continue; }
						if (s[i++] == '}') return d;
						throw Err();
					}
				}
				if (c == '[')
				{
					var l = new List<object>();
					i++; Ws();
					if (s[i] == ']') { i++; return l; }
					while (true)
					{
						l.Add(Val());
						Ws();
						if (s[i] == ',') { i++; continue; }
						if (s[i++] == ']') return l;
						throw Err();
					}
				}
				if (c == '"') return Text();
				if (Word("true")) return true;
				if (Word("false")) return false;
				if (Word("null")) return null;
				int st = i;
				while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
				if (i == st) throw Err();
				return new Num { s = s.Substring(st, i - st) };
			}

			bool Word(string w)
			{
				if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
				i += w.Length;
				return true;
			}

			string Text()
			{
				var b = new StringBuilder();
				i++;
				while (true)
				{
					char c = s[i++];
					if (c == '"') return b.ToString();
					if (c != '\\') { b.Append(c); continue; }
					c = s[i++];
					switch (c)
					{
						case 'n': b.Append('\n'); break;
						case 'r': b.Append('\r'); break;
						case 't': b.Append('\t'); break;
						case 'b': b.Append('\b'); break;
						case 'f': b.Append('\f'); break;
						case 'u': b.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
						default: b.Append(c); break;
					}
				}
			}
		}
	}
}
