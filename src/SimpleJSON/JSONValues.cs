/*
 * The leaf node kinds and the placeholder for missing entries. JSONString, JSONNumber and JSONBool
 * each hold one value, convert it through the base As* and Value members, and write it either as a
 * tag byte plus data or as JSON text; JSONNull writes null. JSONLazyCreator is what a read of a
 * missing index or key returns: it behaves as null, and the first write through it creates the
 * matching container and adds it to its parent.
 */
using System.Text;
using System.IO;
using System.Globalization;

namespace SimpleJSON
{
	public class JSONString : JSONNode
	{
		private string m_Data;

		/// <summary>
		/// Null becomes the empty string here and in the Value setter, so m_Data is never null.
		/// </summary>
		public JSONString(string aData) { m_Data = aData ?? ""; }

		public override JSONNodeType Tag { get { return JSONNodeType.String; } }
		public override bool IsString { get { return true; } }
		public override string Value { get { return m_Data; } set { m_Data = value ?? ""; } }

		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)Tag);
			aWriter.Write(m_Data);
		}

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			// Escape makes quotes, backslashes and control characters safe inside the quotes.
			aSB.Append('\"').Append(Escape(m_Data)).Append('\"');
		}
	}

	public class JSONNumber : JSONNode
	{
		private double m_Data;

		public JSONNumber(double aData) { m_Data = aData; }
		/// <summary>
		/// Text that is not a number leaves the value at 0.
		/// </summary>
		public JSONNumber(string aData) { Value = aData; }

		public override JSONNodeType Tag { get { return JSONNodeType.Number; } }
		public override bool IsNumber { get { return true; } }
		public override double AsDouble { get { return m_Data; } }
		/// <summary>
		/// Casts the double, so fractions are cut and values beyond 2^53 are already rounded.
		/// </summary>
		public override long AsLong { get { return (long)m_Data; } }
		public override bool AsBool { get { return m_Data != 0.0; } }

		public override string Value
		{
			// "R" gives text that parses back to the same double in the invariant culture: 41000
			// gives "41000" and 0.1 gives "0.1".
			get { return m_Data.ToString("R", CultureInfo.InvariantCulture); }
			set
			{
				double v;
				if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					m_Data = v;
			}
		}

		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)Tag);
			aWriter.Write(m_Data);
		}

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			aSB.Append(Value);
		}
	}

	public class JSONBool : JSONNode
	{
		private bool m_Data;

		public JSONBool(bool aData) { m_Data = aData; }

		public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }
		public override bool IsBool { get { return true; } }
		public override bool AsBool { get { return m_Data; } }
		public override double AsDouble { get { return m_Data ? 1.0 : 0.0; } }
		/// <summary>
		/// Unparsable text leaves the value unchanged.
		/// </summary>
		public override string Value { get { return m_Data ? "true" : "false"; } set { bool v; if (bool.TryParse(value, out v)) m_Data = v; } }

		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)Tag);
			aWriter.Write(m_Data);
		}

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			aSB.Append(Value);
		}
	}

	public class JSONNull : JSONNode
	{
		public override JSONNodeType Tag { get { return JSONNodeType.NullValue; } }
		public override bool IsNull { get { return true; } }

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			aSB.Append("null");
		}
	}

	// A missing key or index: reads as null with default values; a write through it adds the new
	// node to its parent.
	public class JSONLazyCreator : JSONNode
	{
		private JSONNode m_Node;
		private string m_Key;

		public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; m_Key = null; }
		public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

		public override JSONNodeType Tag { get { return JSONNodeType.None; } }
		/// <summary>
		/// Counts as null for IsNull and for the == operator, while Tag None tells it apart from a
		/// real JSON null.
		/// </summary>
		public override bool IsNull { get { return true; } }

		/// <summary>
		/// Attaches aVal to the parent under the key, or appends it when there is no key, then
		/// forgets the parent, so only the first write attaches anything.
		/// </summary>
		private T Set<T>(T aVal) where T : JSONNode
		{
			if (m_Node != null)
			{
				if (m_Key == null)
					m_Node.Add(aVal);
				else
					m_Node.Add(m_Key, aVal);
				m_Node = null;
			}
			return aVal;
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this); }
			// Example: reading index 5 of a two-item array and then setting [0] on the result
			// appends a new array to the first one, holding the value.
			set { Set(new JSONArray()).Add(value); }
		}

		public override JSONNode this[string aKey]
		{
			// Chained reads nest placeholders, so a write at the end builds every missing level on
			// its way back up to the real parent.
			get { return new JSONLazyCreator(this, aKey); }
			set { Set(new JSONObject()).Add(aKey, value); }
		}

		public override string Value { get { return ""; } set { Set(new JSONString(value)); } }

		public override void Add(JSONNode aItem)
		{
			Set(new JSONArray()).Add(aItem);
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			Set(new JSONObject()).Add(aKey, aItem);
		}

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			// Writes null, since an unfilled placeholder stands for no value.
			aSB.Append("null");
		}
	}
}
