/*
 * A JSON array node backed by a list: reads past the end return a JSONLazyCreator, writes past the
 * end append, and the array writes itself as binary or as compact or indented JSON text.
 */
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace SimpleJSON
{
	public class JSONArray : JSONNode, IEnumerable
	{
		private List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNodeType Tag { get { return JSONNodeType.Array; } }
		public override bool IsArray { get { return true; } }

		public override JSONNode this[int aIndex]
		{
			get
			{
				// A negative or too large index gives a placeholder that reads as null; writing
				// through it appends to this array.
				if (aIndex < 0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex];
			}
			set
			{
				// Null is stored as a JSONNull node, so the list holds no null references.
				if (value == null)
					value = new JSONNull();
				// Any out-of-range index appends: setting [10] on a two-item list puts the value
				// at index 2.
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey]
		{
			// Arrays have no keys, so a read by string gives a placeholder whose write appends
			// here, and a write by string appends as well.
			get { return new JSONLazyCreator(this); }
			set { Add(value); }
		}

		public override int Count { get { return m_List.Count; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aItem == null)
				aItem = new JSONNull();
			// The key is ignored; items keep insertion order.
			m_List.Add(aItem);
		}

		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			// Returns the node it was given, whether or not it was in the list.
			m_List.Remove(aNode);
			return aNode;
		}

		public override IEnumerable<JSONNode> Children { get { return m_List; } }

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		public override void Serialize(BinaryWriter aWriter)
		{
			// Binary form: the array tag byte, the item count, then each item in order.
			aWriter.Write((byte)JSONNodeType.Array);
			aWriter.Write(m_List.Count);
			foreach (JSONNode n in m_List)
				n.Serialize(aWriter);
		}

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			aSB.Append('[');
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0)
					aSB.Append(',');
				if (aMode == JSONTextMode.Indent)
					aSB.AppendLine().Append(' ', aIndent + aIndentInc);
				m_List[i].WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
			}
			// An empty array stays "[]" in indent mode; [1,2] with step 2 at indent 0 comes out as
			// "[", "  1,", "  2" and "]" on four lines.
			if (aMode == JSONTextMode.Indent && m_List.Count > 0)
				aSB.AppendLine().Append(' ', aIndent);
			aSB.Append(']');
		}
	}
}
