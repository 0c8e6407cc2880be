using System.Globalization;
using System.IO;

namespace NetTools
{
	/// <summary>
	/// Reads the fields of one line in turn. Fields are split at the block code (',' unless set
	/// otherwise); spaces and tabs around a field are trimmed, and a missing field reads as an
	/// empty string or 0.
	/// </summary>
	public class CommaBlockString
	{
		private string sLine = "";
		private int nPos = 0;
		private char cBlockCode = ',';

		public void SetBlockCode(char code)
		{
			cBlockCode = code;
		}

		public void Set(string line)
		{
			sLine = line;
			nPos = 0;
		}

		/// <summary>
		/// True when no field is left on the line.
		/// </summary>
		public bool IsEOS()
		{
			return nPos >= sLine.Length;
		}

		protected string GetField()
		{
			if (IsEOS())
				return "";

			int end = sLine.IndexOf(cBlockCode, nPos);
			if (end < 0)
				end = sLine.Length;

			string field = sLine.Substring(nPos, end - nPos);
			nPos = end + 1;
			return field.Trim(' ', '\t');
		}

		public void GetString(ref string value)
		{
			value = GetField();
		}

		public void GetInt(ref int value)
		{
			int.TryParse(GetField(), out value);
		}

		public void GetBYTE(ref byte value)
		{
			byte.TryParse(GetField(), out value);
		}

		public void GetChar(ref sbyte value)
		{
			sbyte.TryParse(GetField(), out value);
		}
	}

	/// <summary>
	/// The same field reading, for files that also hold two-digit hex bytes.
	/// </summary>
	public class CommaTextReader : CommaBlockString
	{
		public void GetHexBYTE(ref byte value)
		{
			byte.TryParse(GetField(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
		}
	}

	/// <summary>
	/// Writes comma separated text lines into a stream.
	/// </summary>
	public class CommaTextWriter : StreamWriter
	{
		public CommaTextWriter(Stream stream)
			: base(stream)
		{
		}
	}
}
