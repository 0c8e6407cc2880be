using System;
using System.Collections.Generic;
using System.IO;

namespace NetTools
{
	/// <summary>
	/// Reads and writes ini files with the rules of the Windows profile functions: section and key
	/// names compare without case, a missing file, section or key gives the default, and a write
	/// keeps every other line.
	/// </summary>
	public class Profile
	{
		public static void GetPrivateProfileStringW(string section, string key, string def, ref string result, string filename)
		{
			string value = ReadValue(section, key, filename);

			result = value == null ? def : value;
		}

		public static int GetPrivateProfileIntW(string section, string key, int def, string filename)
		{
			string value = ReadValue(section, key, filename);
			int number;

			if (value == null)
				return def;
			// Like atoi, the leading digits count and text that is no number gives 0.
			int length = 0;
			while (length < value.Length && (char.IsDigit(value[length]) || (length == 0 && value[0] == '-')))
				length++;
			int.TryParse(value.Substring(0, length), out number);
			return number;
		}

		/// <summary>
		/// A file in a folder that does not exist is not written; no folder is made.
		/// </summary>
		public static void WritePrivateProfileIntW(string section, string key, int value, string filename)
		{
			List<string> lines = new List<string>();
			int sectionLine, keyLine, endLine;

			try
			{
				if (File.Exists(filename))
					lines.AddRange(File.ReadAllLines(filename));

				Find(lines, section, key, out sectionLine, out keyLine, out endLine);
				string text = string.Format("{0}={1}", key, value);
				if (keyLine >= 0)
				{
					lines[keyLine] = text;
				}
				else if (sectionLine >= 0)
				{
					lines.Insert(endLine, text);
				}
				else
				{
					lines.Add(string.Format("[{0}]", section));
					lines.Add(text);
				}
				File.WriteAllLines(filename, lines.ToArray());
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		private static string ReadValue(string section, string key, string filename)
		{
			int sectionLine, keyLine, endLine;

			if (!File.Exists(filename))
				return null;

			List<string> lines = new List<string>(File.ReadAllLines(filename));
			Find(lines, section, key, out sectionLine, out keyLine, out endLine);
			if (keyLine < 0)
				return null;

			string line = lines[keyLine];
			return line.Substring(line.IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// Finds the section's header line, the key's line in it, and the line after the section's
		/// last entry; -1 where not found.
		/// </summary>
		private static void Find(List<string> lines, string section, string key, out int sectionLine, out int keyLine, out int endLine)
		{
			sectionLine = keyLine = endLine = -1;

			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();

				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					if (sectionLine >= 0)
						return;
					if (string.Compare(line.Substring(1, line.Length - 2).Trim(), section, true) == 0)
					{
						sectionLine = i;
						endLine = i + 1;
					}
				}
				else if (sectionLine >= 0 && line.Length > 0)
				{
					endLine = i + 1;
					int equal = line.IndexOf('=');
					if (keyLine < 0 && equal > 0 && string.Compare(line.Substring(0, equal).Trim(), key, true) == 0)
						keyLine = i;
				}
			}
		}
	}
}
