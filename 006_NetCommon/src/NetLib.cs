/*
 * Holds the node list and the two UDP sockets used to reach the nodes, and sends commands to them.
 * LoadNodeStruct fills blockNode and headerNode from the project file, InitDevice then binds one
 * socket per network to the local node's addresses, and the send methods walk blockNode. Commands
 * whose code has bit 0x8000 set wait for an ACK through procDelegateNetCheckRecvCommand, which
 * must be assigned before such a command is sent. When dual networks are on, the second network is
 * used for a node only if the first gave no ACK.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Windows.Forms;
using NetTools;
using AutoLibLocal;
using DialogCommon;

namespace NetCommon
{
	public class NetLib
	{
		public NetLib()
		{
		}

		public static Socket socketNetwork1 = null;
		public static Socket socketNetwork2 = null;

		/// <summary>
		/// Holds NODE_STRUCT entries in file order; their index is also the status-input offset
		/// used by FormViewNodeList.
		/// </summary>
		public static ArrayList blockNode = new ArrayList();
		public static NODE_LIST_HEADER headerNode = new NODE_LIST_HEADER();

		public static DelegateNetCheckRecvCommand procDelegateNetCheckRecvCommand = null;

		public static IPAddress ChangeAddress(string ip)
		{
			byte[] addr = new byte[4];
			CommaBlockString b_ip = new CommaBlockString();

			b_ip.SetBlockCode('.');
			b_ip.Set(ip);
			b_ip.GetBYTE(ref addr[0]);
			b_ip.GetBYTE(ref addr[1]);
			b_ip.GetBYTE(ref addr[2]);
			b_ip.GetBYTE(ref addr[3]);
			
			long longAddress = addr[3] * 0x1000000L + addr[2] * 0x10000L + addr[1] * 0x100L + addr[0];

			return new IPAddress(longAddress);
		}

		/// <summary>
		/// Sends nothing when the socket is null, as after UninitDevice or before InitDevice.
		/// </summary>
		static void SendTo(Socket socket, byte[] buf, int size, string ip)
		{
			if (socket == null) return;
			
			IPEndPoint destination = new System.Net.IPEndPoint(ChangeAddress(ip), ConfigNetCommon.nServerPort);

			socket.SendTo(buf, size, SocketFlags.None, destination);
		}

		/// <summary>
		/// Logs the address text, the payload bytes and a line break to the send view.
		/// </summary>
		public static void DisplaySendCode(string ip, byte[] buf, int length)
		{
			FormCodeView.DisplaySendCode(ip, ip.Length);
			FormCodeView.DisplaySendCode(buf, length);
			FormCodeView.DisplaySendNextLine();
		}

		public static void DisplayRecvCode(string ip, byte[] buf, int length)
		{
			FormCodeView.DisplayRecvCode(ip, ip.Length);
			FormCodeView.DisplayRecvCode(buf, length);
			FormCodeView.DisplayRecvNextLine();
		}

		/// <summary>
		/// Sends to every node's primary address regardless of its flag, and to its secondary
		/// address when dual networks are on; no ACK is awaited and the log shows "All IP" once.
		/// </summary>
		public static void SendCodeToBroadcast(byte[] buf, int size)
		{
			NODE_STRUCT pNode;

			DisplaySendCode("All IP", buf, size);

			for (int i = 0; i < blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)blockNode[i];
				SendTo(socketNetwork1, buf, size, pNode.device1.ip);
				if (headerNode.bUseDual == 1)
				{
					SendTo(socketNetwork2, buf, size, pNode.device2.ip);
				}
			}
		}

		/// <summary>
		/// Sends only to live addresses of nodes with type below 3, meaning servers. If the primary
		/// gives no ACK, including when the command needs none or the primary is down, the
		/// secondary is tried on dual networks.
		/// </summary>
		public static void SendCodeToAllServer(EnumNetworkCommand command, ushort trans, byte[] buf, int size)
		{
			NODE_STRUCT pNode;
			bool bDualBlock = false;

			for (int i = 0; i < blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)blockNode[i];

				// Reset per node so one node's ACK never suppresses another node's secondary send.
				bDualBlock = false;

				if (pNode.device1.flag == 1 && pNode.type < 3)
				{
					SendTo(socketNetwork1, buf, size, pNode.device1.ip);
					DisplaySendCode(pNode.device1.ip, buf, size);
					if (WaitACK(socketNetwork1, command, trans, pNode.device1.ip))
					{
						bDualBlock = true;
					}
				}

				if ((headerNode.bUseDual == 1 && bDualBlock == false) && pNode.device2.flag == 1 && pNode.type < 3)
				{
					SendTo(socketNetwork2, buf, size, pNode.device2.ip);
					DisplaySendCode(pNode.device2.ip, buf, size);
					if (WaitACK(socketNetwork2, command, trans, pNode.device2.ip))
					{
						bDualBlock = true;
					}
				}
			}
		}

		/// <summary>
		/// Like SendCodeToAllServer but skips the local node and does not filter by type, so
		/// clients are included.
		/// </summary>
		public static void SendCodeToAllExceptMe(EnumNetworkCommand command, ushort trans, byte[] buf, int size)
		{
			NODE_STRUCT pNode;

			bool bDualBlock = false;

			for (int i = 0; i < blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)blockNode[i];

				if (pNode.bLocal == 1)
				{
					continue;
				}
				else
				{
					bDualBlock = false;

					if (pNode.device1.flag == 1)
					{
						SendTo(socketNetwork1, buf, size, pNode.device1.ip);
						DisplaySendCode(pNode.device1.ip, buf, size);
						if (WaitACK(socketNetwork1, command, trans, pNode.device1.ip))
							bDualBlock = true;
					}
			
					if ((headerNode.bUseDual == 1 && bDualBlock == false) && pNode.device2.flag == 1)
					{
						SendTo(socketNetwork2, buf, size, pNode.device2.ip);
						DisplaySendCode(pNode.device2.ip, buf, size);
						if (WaitACK(socketNetwork2, command, trans, pNode.device2.ip))
							bDualBlock = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns false at once for commands without bit 0x8000, which expect no ACK. Otherwise
		/// polls the receive callback with the expected ACK command, transaction and address until
		/// it returns true or tm.IsTimeOut(5) reports a timeout, which is shown as a message.
		/// </summary>
		static bool WaitACK(Socket socket, EnumNetworkCommand send_command, ushort send_trans, string send_ip)
		{
			TimeOutClass tm = new TimeOutClass();

			if (((int)send_command & 0x8000) == 0)
				return false;

			ushort recv_command = (ushort)EnumNetworkCommand.ACK;
			ushort recv_trans = send_trans;
			string recv_ip = send_ip;

			while(true)
			{
				if (tm.IsTimeOut(5))
				{
					MessageDisplay.Show("Network Communication Timeouted on ACK waiting", "Command={0:X04}, Trans={1:X04}, SendIP={2}", (ushort)send_command, send_trans, send_ip);
					return false;
				}

				if (procDelegateNetCheckRecvCommand(socket, ref recv_command, ref recv_trans, ref recv_ip) == true)
					return true;

				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Replies with an ACK carrying the received transaction number and an empty body.
		/// </summary>
		public static void SendCodeACK(Socket socket, string ip, ushort trans)
		{
			NetWorkProtocolSend send = new NetWorkProtocolSend();

			send.MakeBlock(EnumNetworkCommand.ACK, trans, "");
			SendTo(socket, send.bufSend, send.nBufCount, ip);
			DisplaySendCode(ip, send.bufSend, send.nBufCount);
		}

		/// <summary>
		/// Reads lines of comma-separated fields: a "bUseDual" line sets the header, and each
		/// "NodeListMember" line gives title, primary IP, secondary IP, local flag and PLC scan
		/// field. Keys are compared case-insensitively and other lines are ignored. Nodes are
		/// appended, so entries already in blockNode are kept.
		/// </summary>
		public static void LoadNodeStruct()
		{
			NODE_STRUCT pNode;
			string buf;

			CommaBlockString msg = new CommaBlockString();
			TextReader tr;
			string key = "";
			string loc = "";

			tr = TotalConfig.OpenOldNew("network", "netnode.lst", "netnode.lstx");
			if (tr == null) return;

			while (true)
			{
				buf = tr.ReadLine();

				if (buf == null) break;
				if (buf.Length == 0) continue;

				msg.Set(buf);
				msg.GetString(ref key);

				if (string.Compare(key, "bUseDual", true) == 0)
				{
					msg.GetChar(ref headerNode.bUseDual);
				}
				else if (string.Compare(key, "NodeListMember", true) == 0)
				{
					pNode = new NODE_STRUCT();
					msg.GetString(ref pNode.title);
					msg.GetString(ref pNode.device1.ip);
					msg.GetString(ref pNode.device2.ip);
					msg.GetChar(ref pNode.bLocal);
					msg.GetString(ref loc);
					if (loc.Length == 0)
					{
						pNode.bPlcScan = 1;
					}
					else
					{
						pNode.bPlcScan = ConvertTool.ToSByte(loc);
					}
					blockNode.Add(pNode);
				}
				else
				{
					continue;
				}
			}

			tr.Close();
		}

		/// <summary>
		/// Writes the same line format that LoadNodeStruct reads, creating the network folder if
		/// needed; the node type and alive state are not saved.
		/// </summary>
		public static void SaveNodeStruct()
		{
			NODE_STRUCT pNode;
			
			string buffer = string.Format(@"{0}\network", TotalConfig.sDirWorkProject);
			Directory.CreateDirectory(buffer);

			buffer = string.Format(@"{0}\network\netnode.lstx", TotalConfig.sDirWorkProject);
			TextWriter tx = new StreamWriter(buffer);

			if (tx == null) return;

			tx.WriteLine("bUseDual,{0},", headerNode.bUseDual);

			for (int i = 0; i < blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)blockNode[i];

				tx.Write("NodeListMember,");
				tx.Write("{0},", pNode.title);
				tx.Write("{0},", pNode.device1.ip);
				tx.Write("{0},", pNode.device2.ip);
				tx.Write("{0},", pNode.bLocal);
				tx.Write("{0},", pNode.bPlcScan);
				tx.WriteLine();
			}

			tx.Close();
		}

		/// <summary>
		/// Creates a UDP socket bound to the local address on the server port. A bind failure, such
		/// as an address that is not on this machine, is shown in a message, and the socket is
		/// returned unbound.
		/// </summary>
		static Socket InitDeviceOne(string ip)
		{
			IPEndPoint source = new IPEndPoint(ChangeAddress(ip), ConfigNetCommon.nServerPort);
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.Bind(source);
			}
			catch (System.Exception err)
			{
				MessageBox.Show(string.Format("Address={0}\nError={1}", source, err.Message), "Socket Bind Error");
			}

			return socket;
		}

		/// <summary>
		/// Binds sockets for the first node marked local: its primary address on network 1 and,
		/// with dual networks, its secondary address on network 2. An empty list or no local node
		/// is reported in a message and leaves the sockets unchanged.
		/// </summary>
		public static void InitDevice()
		{
			NODE_STRUCT pNode;

			if (blockNode.Count == 0)
			{
				if (NetTools.Tools.IsLangKorean())
				{
					MessageBox.Show("네트워크 연결 설정에서 노드를 등록해야 합니다.", "노드 오류");
				}
				else if (NetTools.Tools.IsLangChinese())
				{
					MessageBox.Show("在设置网络连接时，要登记节点。", "节点错误");
				}
				else
				{
					MessageBox.Show("You must register NODE at Network Connection.", "Node Error");
				}
				return;
			}

			for (int i=0; i<blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)blockNode[i];
				if (pNode.bLocal == 1)
				{
					socketNetwork1 = InitDeviceOne(pNode.device1.ip);
					if (headerNode.bUseDual == 1)
						socketNetwork2 = InitDeviceOne(pNode.device2.ip);
					return;
				}
			}

			if (NetTools.Tools.IsLangKorean())
			{
				MessageBox.Show("네트워크 설정에서 로컬을 설정하지 않았습니다.", "로컬 오류");
			}
			else
			{
				MessageBox.Show("You not set LOCAL at Network Connection.", "Local Error");
			}
		}

		/// <summary>
		/// Nulling the sockets after closing makes later sends do nothing.
		/// </summary>
		public static void UninitDevice()
		{
			if (socketNetwork1 != null) socketNetwork1.Close();
			if (socketNetwork2 != null) socketNetwork2.Close();

			socketNetwork1 = null;
			socketNetwork2 = null;
		}

		/// <summary>
		/// Receive check used by WaitACK; the expected command, transaction and address are passed
		/// by reference, and true ends the wait.
		/// </summary>
		public delegate bool DelegateNetCheckRecvCommand(Socket socket, ref ushort recv_command, ref ushort recv_trans, ref string recv_ip);
	}
}
