using System.IO;
using Microsoft.Win32;

namespace AutoLibLocal
{
	public enum EnumOemType
	{
		Default,
		FENBETO
	}

	public enum EnumDefineMode
	{
		Runtime,
		DefineByDialog
	}

	/// <summary>
	/// Settings the whole program shares: where its registry settings live, the working project
	/// folder and the mode it runs in. The program sets them at its start.
	/// </summary>
	public class TotalConfig
	{
		public static string sRootRegistryName = "AutoBase";
		public static string sDirWorkProject = "";
		public static EnumOemType eOemType = EnumOemType.Default;
		public static EnumDefineMode defineMode = EnumDefineMode.Runtime;

		public static RegistryKey GetRootRegistryKey()
		{
			return Registry.CurrentUser;
		}

		/// <summary>
		/// Writes value under Software\root\section\subkey.
		/// </summary>
		public static void SaveRegAutoBaseConfig(string section, string subkey, string name, string value)
		{
			RegistryKey key = GetRootRegistryKey().CreateSubKey(string.Format("Software\\{0}\\{1}\\{2}", sRootRegistryName, section, subkey));

			key.SetValue(name, value);
			key.Close();
		}

		/// <summary>
		/// Opens the project's file under its new name, else under its old one; null when neither
		/// exists.
		/// </summary>
		public static TextReader OpenOldNew(string folder, string oldName, string newName)
		{
			string filename = string.Format("{0}\\{1}\\{2}", sDirWorkProject, folder, newName);

			if (!File.Exists(filename))
				filename = string.Format("{0}\\{1}\\{2}", sDirWorkProject, folder, oldName);
			if (!File.Exists(filename))
				return null;
			return new StreamReader(filename);
		}
	}

	/// <summary>
	/// The system status memory: digital inputs that the rest of the program reads.
	/// </summary>
	public class SystemStatusMemory
	{
		public static int[] arrayDI = new int[1024];

		public static void SetDI(int address, int value)
		{
			arrayDI[address] = value;
		}
	}
}
