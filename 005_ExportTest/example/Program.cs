using System;
using System.Reflection;
using ExportLib;

namespace ExportHost
{
	/// <summary>
	/// Does the export gate's part for one protocol DLL: each line of standard input is one received
	/// block, and each block the protocol sends is printed as hex bytes on a line.
	/// Usage: ExportHost.exe PROTOCOL.dll [OPTION]
	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			ClassExportLib2 protocol = null;

			foreach (Type type in Assembly.LoadFrom(args[0]).GetTypes())
			{
				if (type.IsSubclassOf(typeof(ClassExportLib2)) && !type.IsAbstract)
				{
					protocol = (ClassExportLib2)Activator.CreateInstance(type);
					break;
				}
			}

			protocol.HostSend = delegate(byte[] block) { Console.WriteLine(BitConverter.ToString(block).Replace('-', ' ')); };
			Console.WriteLine(protocol.ProtocolGetName());
			protocol.ProtocolInit(args.Length > 1 ? args[1] : "");

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				byte[] block = System.Text.Encoding.UTF8.GetBytes(line);
				protocol.ProtocolRecvBytes(block, block.Length);
			}
			protocol.ProtocolUnInit();
		}
	}
}
