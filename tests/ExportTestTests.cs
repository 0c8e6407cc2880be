/*
 * Loads the first ClassExportLib2 subclass from ExportTest.dll beside the tests, and checks its
 * name, its answers and its option call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExportLib;
using Xunit;

namespace Tests
{
	public class ExportTestTests
	{
		[Fact]
		public void AnswersEachBlockWithACounterHighByteFirst()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportTest.dll");
			Type type = Assembly.LoadFrom(path).GetTypes().First(t => t.IsSubclassOf(typeof(ClassExportLib2)));
			ClassExportLib2 protocol = (ClassExportLib2)Activator.CreateInstance(type);
			List<byte[]> sent = new List<byte[]>();
			protocol.HostSend = sent.Add;
			string option = "";

			Assert.Equal("Test", protocol.ProtocolGetName());
			protocol.ProtocolInit("");
			// Each of the 301 single bytes is answered with a two-byte count, high byte first,
			// starting at 0. The last count, 300, is 1 * 256 + 44.
			for (int i = 0; i < 301; i++)
				protocol.ProtocolRecvBytes(new byte[] { 97 }, 1);

			Assert.Equal(new byte[] { 0, 0 }, sent[0]);
			Assert.Equal(new byte[] { 0, 1 }, sent[1]);
			Assert.Equal(new byte[] { 1, 44 }, sent[300]);
			Assert.Equal(0, protocol.ProtocolOption(ref option));
		}
	}
}
