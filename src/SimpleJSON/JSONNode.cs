/*
 * The common base of the JSON node types, together with the text parser. Every node answers the
 * same indexers, Value, As* conversions and Add/Remove calls; the base versions return neutral
 * results so callers can chain lookups on any node, and each subclass overrides what its kind
 * supports. Implicit conversions let plain strings, numbers and bools stand in for nodes and back,
 * and equality treats JSONNull and JSONLazyCreator as null. Parse reads text by recursive descent
 * into object, array, string, number, bool and null nodes, and ToString writes them back as text.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

namespace SimpleJSON
{
	/// <summary>
	/// Each number is the tag byte that Serialize writes for its kind, so changing one changes the
	/// binary form.
	/// </summary>
	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
	}

	public enum JSONTextMode
	{
		Compact,
		Indent
	}

	public abstract class JSONNode
	{
		public abstract JSONNodeType Tag { get; }

		/// <summary>
		/// Defaults for kinds without children or text: reads give null and writes do nothing.
		/// </summary>
		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public virtual bool IsNumber { get { return false; } }
		public virtual bool IsString { get { return false; } }
		public virtual bool IsBool { get { return false; } }
		public virtual bool IsNull { get { return false; } }
		public virtual bool IsArray { get { return false; } }
		public virtual bool IsObject { get { return false; } }

		public virtual void Add(string aKey, JSONNode aItem) { }
		public virtual void Add(JSONNode aItem) { Add("", aItem); }
		public virtual JSONNode Remove(string aKey) { return null; }
		public virtual JSONNode Remove(int aIndex) { return null; }
		public virtual JSONNode Remove(JSONNode aNode) { return aNode; }
		public virtual IEnumerable<JSONNode> Children { get { yield break; } }

		public virtual double AsDouble
		{
			get
			{
				double v;
				// Parses the text form in the invariant culture, so "1.5" works under any device
				// locale; text that is not a number gives 0.
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
			}
		}
		/// <summary>
		/// Truncates toward zero: "3.9" gives 3 and "-3.9" gives -3.
		/// </summary>
		public virtual int AsInt { get { return (int)AsDouble; } }
		public virtual float AsFloat { get { return (float)AsDouble; } }
		public virtual long AsLong
		{
			get
			{
				long v;
				// Trying an integer parse first keeps exact long values that a double would round,
				// such as 9007199254740993.
				return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)AsDouble;
			}
		}
		public virtual bool AsBool
		{
			get
			{
				bool v;
				// "true" and "false" parse in any letter case; otherwise any non-zero number is
				// true and non-numeric text is false.
				return bool.TryParse(Value, out v) ? v : AsDouble != 0.0;
			}
		}
		public JSONArray AsArray { get { return this as JSONArray; } }
		public JSONObject AsObject { get { return this as JSONObject; } }

		internal abstract void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode);

		public virtual void Serialize(BinaryWriter aWriter)
		{
			// Kinds without their own binary form, such as JSONNull and JSONLazyCreator, write
			// only the null tag.
			aWriter.Write((byte)JSONNodeType.NullValue);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteToStringBuilder(sb, 0, 0, JSONTextMode.Compact);
			return sb.ToString();
		}

		/// <summary>
		/// Indent mode starts at column 0 and adds aIndent spaces per nesting level.
		/// </summary>
		public string ToString(int aIndent)
		{
			StringBuilder sb = new StringBuilder();
			WriteToStringBuilder(sb, 0, aIndent, JSONTextMode.Indent);
			return sb.ToString();
		}

		// --- conversions

		public static implicit operator JSONNode(string s) { return s == null ? (JSONNode)new JSONNull() : new JSONString(s); }
		/// <summary>
		/// Objects and arrays convert to their compact JSON text, other nodes to their Value.
		/// </summary>
		public static implicit operator string(JSONNode d) { return d == null ? null : d.IsObject || d.IsArray ? d.ToString() : d.Value; }
		public static implicit operator JSONNode(int n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(long n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(float n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(double n) { return new JSONNumber(n); }
		public static implicit operator JSONNode(bool b) { return new JSONBool(b); }
		/// <summary>
		/// A null reference converts to 0, 0f or false instead of throwing.
		/// </summary>
		public static implicit operator int(JSONNode d) { return d == null ? 0 : d.AsInt; }
		public static implicit operator float(JSONNode d) { return d == null ? 0f : d.AsFloat; }
		public static implicit operator bool(JSONNode d) { return d != null && d.AsBool; }

		// A JSONNull or a JSONLazyCreator (missing key) compares equal to null.
		public static bool operator ==(JSONNode a, object b)
		{
			// Two distinct nodes that are not null-like are never equal, even with the same
			// content; equality holds only for the same reference or when both sides are
			// null-like.
			if (ReferenceEquals(a, b))
				return true;
			bool aNull = ReferenceEquals(a, null) || a is JSONNull || a is JSONLazyCreator;
			bool bNull = ReferenceEquals(b, null) || b is JSONNull || b is JSONLazyCreator;
			return aNull && bNull;
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// --- text

		public static string Escape(string aText)
		{
			StringBuilder sb = new StringBuilder(aText.Length + 2);
			foreach (char c in aText)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("X4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		// Returns null for an empty text; throws FormatException on malformed JSON.
		public static JSONNode Parse(string aJSON)
		{
			if (aJSON == null)
				return null;
			int pos = 0;
			SkipSpace(aJSON, ref pos);
			// Null, empty or whitespace-only text returns null instead of a node.
			if (pos >= aJSON.Length)
				return null;
			JSONNode node = ParseValue(aJSON, ref pos);
			SkipSpace(aJSON, ref pos);
			// Text after the first complete value is an error: "{} x" throws at position 3.
			if (pos < aJSON.Length)
				throw new FormatException("JSON: unexpected '" + aJSON[pos] + "' at " + pos);
			return node;
		}

		private static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		private static void Expect(string s, ref int pos, char c)
		{
			// Skips whitespace first, so a ':' or a closing bracket may follow spaces.
			SkipSpace(s, ref pos);
			if (pos >= s.Length || s[pos] != c)
				throw new FormatException("JSON: expected '" + c + "' at " + pos);
			pos++;
		}

		private static JSONNode ParseValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON: unexpected end");
			char c = s[pos];
			if (c == '{')
			{
				JSONObject obj = new JSONObject();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == '}')
				{
					pos++;
					return obj;
				}
				while (true)
				{
					SkipSpace(s, ref pos);
					// Keys must be quoted, so a trailing comma as in {"a":1,} fails here, because
					// the next thing is '}'.
					if (pos >= s.Length || s[pos] != '\"')
						throw new FormatException("JSON: expected key at " + pos);
					string key = ParseString(s, ref pos);
					Expect(s, ref pos, ':');
					obj.Add(key, ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',')
					{
						pos++;
						continue;
					}
					Expect(s, ref pos, '}');
					return obj;
				}
			}
			if (c == '[')
			{
				JSONArray arr = new JSONArray();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ']')
				{
					pos++;
					return arr;
				}
				while (true)
				{
					// A trailing comma as in "[1,]" fails here: the bare token before ']' is
					// empty, so ParseValue throws.
					arr.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',')
					{
						pos++;
						continue;
					}
					Expect(s, ref pos, ']');
					return arr;
				}
			}
			if (c == '\"')
				return new JSONString(ParseString(s, ref pos));
			int start = pos;
			// A bare token runs up to the next delimiter or whitespace character and must be true,
			// false or null (case-sensitive) or an invariant-culture number, such as 1e3 giving
			// 1000.
			while (pos < s.Length && "{}[],:\" \t\r\n".IndexOf(s[pos]) < 0)
				pos++;
			string token = s.Substring(start, pos - start);
			if (token == "true")
				return new JSONBool(true);
			if (token == "false")
				return new JSONBool(false);
			if (token == "null")
				return new JSONNull();
			double d;
			if (token.Length > 0 && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return new JSONNumber(d);
			throw new FormatException("JSON: bad token '" + token + "' at " + start);
		}

		private static string ParseString(string s, ref int pos)
		{
			StringBuilder sb = new StringBuilder();
			// On entry pos points at the opening quote; on return it points just past the closing
			// quote.
			pos++;
			while (pos < s.Length)
			{
				char c = s[pos++];
				if (c == '\"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				// A backslash at the very end leaves the loop and throws as unterminated.
				if (pos >= s.Length)
					break;
				char e = s[pos++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (pos + 4 > s.Length)
							throw new FormatException("JSON: bad escape at " + pos);
						// Reads exactly four hex digits; non-hex text makes int.Parse throw a
						// FormatException.
						sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
						pos += 4;
						break;
					// Any other escaped character is kept as it is, which covers \", \\ and \/.
					default: sb.Append(e); break;
				}
			}
			// Reached when the text ends before a closing quote.
			throw new FormatException("JSON: unterminated string");
		}
	}
}
