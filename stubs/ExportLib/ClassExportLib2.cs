// Stand-in for the export gate's base class of protocol plug-ins. The gate program that owns it
// is not part of this tree; this keeps only the members the plug-ins use, so that they build and
// can be driven by a small host.
using System;

namespace ExportLib
{
	public abstract class ClassExportLib2
	{
		/// <summary>
		/// Set by the host: receives each block that the plug-in sends.
		/// </summary>
		public Action<byte[]> HostSend;

		public abstract String ProtocolGetName();
		public abstract void ProtocolInit(String option);
		public abstract void ProtocolUnInit();
		public abstract void ProtocolRecvBytes(byte[] buf, int size);
		public abstract int ProtocolOption(ref string option);

		/// <summary>
		/// Hands the first size bytes of buf on to the host as one block.
		/// </summary>
		public void SendBytes(byte[] buf, int size)
		{
			byte[] block = new byte[size];

			Array.Copy(buf, block, size);
			if (HostSend != null)
				HostSend(block);
		}
	}
}
