using System;
using System.Text;

namespace NetCommon
{
	/// <summary>
	/// Commands of the node network. A command whose 0x8000 bit is set waits for an ACK.
	/// </summary>
	public enum EnumNetworkCommand : ushort
	{
		ACK = 0x0001
	}

	/// <summary>
	/// Builds one block to send. A block is the command and the transaction number, two bytes
	/// each with the high byte first, then the text's bytes (UTF-8).
	/// </summary>
	public class NetWorkProtocolSend
	{
		public byte[] bufSend = new byte[0];
		public int nBufCount = 0;

		public void MakeBlock(EnumNetworkCommand command, ushort trans, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);

			bufSend = new byte[4 + bytes.Length];
			bufSend[0] = (byte)((ushort)command >> 8);
			bufSend[1] = (byte)command;
			bufSend[2] = (byte)(trans >> 8);
			bufSend[3] = (byte)trans;
			bytes.CopyTo(bufSend, 4);
			nBufCount = bufSend.Length;
		}
	}

	/// <summary>
	/// Counts the time from when it is made.
	/// </summary>
	public class TimeOutClass
	{
		private DateTime timeStart = DateTime.Now;

		public bool IsTimeOut(int seconds)
		{
			return (DateTime.Now - timeStart).TotalSeconds >= seconds;
		}
	}
}
