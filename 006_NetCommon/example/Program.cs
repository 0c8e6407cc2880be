using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using AutoLibLocal;
using NetCommon;

namespace NetNode
{
	/// <summary>
	/// Does the program's part for the node network: loads the project's node list, opens the
	/// sockets, and every second broadcasts a life signal carrying this node's type, marks the
	/// senders of the signals it receives alive and answers them with an ACK.
	/// Usage: NetNode.exe PROJECT_FOLDER NODE_TYPE
	/// </summary>
	static class Program
	{
		// Life signal; its 0x8000 bit asks the receiver for an ACK.
		const EnumNetworkCommand LifeSignal = (EnumNetworkCommand)0x8002;
		static string sNodeType;
		static ushort nTrans = 0;

		[STAThread]
		static void Main(string[] args)
		{
			TotalConfig.sDirWorkProject = args[0];
			sNodeType = args[1];

			NetLib.LoadNodeStruct();
			NetLib.InitDevice();
			NetLib.procDelegateNetCheckRecvCommand = CheckRecvCommand;

			FormViewNodeList viewNodeList = new FormViewNodeList();
			viewNodeList.Text += " " + args[0];
			new FormCodeView().Show();

			Timer timer = new Timer();
			timer.Interval = 1000;
			timer.Tick += delegate { OnSecond(); };
			timer.Start();
			Application.Run(viewNodeList);
			NetLib.UninitDevice();
		}

		static void OnSecond()
		{
			NetWorkProtocolSend send = new NetWorkProtocolSend();

			send.MakeBlock(LifeSignal, nTrans++, sNodeType);
			NetLib.SendCodeToBroadcast(send.bufSend, send.nBufCount);

			foreach (Socket socket in new Socket[] { NetLib.socketNetwork1, NetLib.socketNetwork2 })
			{
				while (socket != null && socket.Available > 0)
				{
					ushort command, trans;
					string ip;
					string text = Receive(socket, out command, out trans, out ip);

					if (command == (ushort)LifeSignal)
						FormViewNodeList.NetworkListLifeSignalUpdate(ip, int.Parse(text), 1);
					if ((command & 0x8000) != 0)
						NetLib.SendCodeACK(socket, ip, trans);
				}
			}
			FormViewNodeList.CheckNetworkList();
		}

		/// <summary>
		/// Reads one block, shows it, and splits it into command, transaction and text.
		/// </summary>
		static string Receive(Socket socket, out ushort command, out ushort trans, out string ip)
		{
			byte[] buf = new byte[2048];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			int size = socket.ReceiveFrom(buf, ref from);

			ip = ((IPEndPoint)from).Address.ToString();
			NetLib.DisplayRecvCode(ip, buf, size);
			command = (ushort)(buf[0] << 8 | buf[1]);
			trans = (ushort)(buf[2] << 8 | buf[3]);
			return Encoding.UTF8.GetString(buf, 4, size - 4);
		}

		/// <summary>
		/// True when a block waiting on the socket is the ACK from recv_ip for recv_trans.
		/// </summary>
		static bool CheckRecvCommand(Socket socket, ref ushort recv_command, ref ushort recv_trans, ref string recv_ip)
		{
			ushort command, trans;
			string ip;

			if (socket.Available == 0)
				return false;
			Receive(socket, out command, out trans, out ip);
			return command == recv_command && trans == recv_trans && ip == recv_ip;
		}
	}
}
