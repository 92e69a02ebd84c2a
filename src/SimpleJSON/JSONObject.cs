/*
 * Holds a JSON object's named child nodes in a dictionary and exposes them by key, by position and
 * by enumeration. Reading a missing key returns a JSONLazyCreator bound to this object instead of
 * adding the key. Any null value stored through the indexers or Add becomes a JSONNull, so every
 * entry is a node. Positional access follows the dictionary's enumeration order. Serialize writes
 * a binary form, and WriteToStringBuilder writes text. The inline flag forces compact text for
 * this object and everything nested in it. JSON.Parse forwards to JSONNode.Parse.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SimpleJSON
{
	public class JSONObject : JSONNode, IEnumerable
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public bool inline;

		public override JSONNodeType Tag { get { return JSONNodeType.Object; } }
		public override bool IsObject { get { return true; } }

		public override JSONNode this[string aKey]
		{
			get
			{
				// A missing key yields a JSONLazyCreator for this object and key rather than null,
				// and the dictionary is left unchanged.
				if (m_Dict.ContainsKey(aKey))
					return m_Dict[aKey];
				else
					return new JSONLazyCreator(this, aKey);
			}
			set
			{
				// Null becomes a JSONNull, so later reads never find a null entry.
				if (value == null)
					value = new JSONNull();
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = value;
				else
					m_Dict.Add(aKey, value);
			}
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				// Out-of-range positions return null, unlike the string indexer, which never
				// returns null.
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				// ElementAt walks the dictionary's enumeration, so positional access takes linear
				// time and follows that order.
				return m_Dict.ElementAt(aIndex).Value;
			}
			set
			{
				if (value == null)
					value = new JSONNull();
				// A write to an out-of-range position is ignored without error.
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				// The key at that position is kept and only its value is replaced.
				string key = m_Dict.ElementAt(aIndex).Key;
				m_Dict[key] = value;
			}
		}

		public override int Count
		{
			get { return m_Dict.Count; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aItem == null)
				aItem = new JSONNull();
			// A null or empty key gets a fresh GUID string as its key, so the item is still stored
			// and never overwrites another entry.
			if (!string.IsNullOrEmpty(aKey))
			{
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = aItem;
				else
					m_Dict.Add(aKey, aItem);
			}
			else
				m_Dict.Add(Guid.NewGuid().ToString(), aItem);
		}

		public override JSONNode Remove(string aKey)
		{
			if (!m_Dict.ContainsKey(aKey))
				return null;
			JSONNode tmp = m_Dict[aKey];
			m_Dict.Remove(aKey);
			return tmp;
		}

		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_Dict.Count)
				return null;
			var item = m_Dict.ElementAt(aIndex);
			m_Dict.Remove(item.Key);
			return item.Value;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			try
			{
				// First throws when no value matches, and the catch turns that into null. Only the
				// first match in enumeration order is removed.
				var item = m_Dict.Where(k => k.Value == aNode).First();
				m_Dict.Remove(item.Key);
				return aNode;
			}
			catch
			{
				return null;
			}
		}

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach(KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}

		/// <summary>
		/// Yields KeyValuePair entries, not nodes as Children does.
		/// </summary>
		public IEnumerator GetEnumerator ()
		{
			foreach(KeyValuePair<string, JSONNode> N in m_Dict)
				yield return N;
		}

		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			// Written as the Object tag, then the count, then key and value pairs; reading must follow the
			// same order.
			aWriter.Write((byte)JSONNodeType.Object);
			aWriter.Write(m_Dict.Count);
			// Each value serializes itself after its key, so nested objects and arrays recurse.
			foreach (string key in m_Dict.Keys)
			{
				aWriter.Write(key);
				m_Dict[key].Serialize(aWriter);
			}
		}

		internal override void WriteToStringBuilder (StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			aSB.Append('{');
			bool first = true;
			// Because aMode is passed down to the children, an inline object prints its whole
			// subtree on one line.
			if (inline)
				aMode = JSONTextMode.Compact;
			foreach (var k in m_Dict)
			{
				if (!first)
					aSB.Append(',');
				first = false;
				// In Indent mode each entry starts on its own line, one aIndentInc deeper than the
				// braces.
				if (aMode == JSONTextMode.Indent)
					aSB.AppendLine();
				if (aMode == JSONTextMode.Indent)
					aSB.Append(' ', aIndent + aIndentInc);
				aSB.Append('\"').Append(Escape(k.Key)).Append('\"');
				// Compact writes "key":value; other modes write "key" : value.
				if (aMode == JSONTextMode.Compact)
					aSB.Append(':');
				else
					aSB.Append(" : ");
                k.Value.WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
			}
			// The closing brace goes on its own line at the object's own indent. An empty object
			// at indent 0 prints as "{", a newline and "}".
			if (aMode == JSONTextMode.Indent)
					aSB.AppendLine().Append(' ', aIndent);
			aSB.Append('}');
		}

    }
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) {
            return JSONNode.Parse(aJSON);
        }
    }
}
