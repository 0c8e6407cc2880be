/*
 * Tests NetLib's node list, sockets and sends over loopback UDP, along with the views that show
 * traffic and node life. NetLib keeps its state in statics, so the constructor and Dispose reset
 * the node list and dual flag, and Dispose closes the sockets and open forms after each test. Peer
 * sockets bound to other nodes' addresses receive what the program sends and, through AckFrom,
 * answer it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using AutoLibLocal;
using NetCommon;
using Xunit;

namespace Tests
{
	public class NetCommonTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		readonly List<Socket> peers = new List<Socket>();

		public NetCommonTests()
		{
			NetLib.blockNode.Clear();
			NetLib.headerNode.bUseDual = 0;
		}

		public void Dispose()
		{
			NetLib.UninitDevice();
			NetLib.blockNode.Clear();
			peers.ForEach(peer => peer.Close());
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				form.Close();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Node n: primary address 127.0.0.n, backup 127.0.0.(n+10).
		/// </summary>
		static NODE_STRUCT Node(int n, sbyte local, sbyte alive, int type = 0)
		{
			// The node is also added to NetLib.blockNode, and the tests change the returned node
			// afterwards and expect NetLib to see it. local goes to bLocal and alive to both
			// devices' flags.
			NODE_STRUCT node = new NODE_STRUCT();
			node.title = "Node " + n;
			node.device1.ip = "127.0.0." + n;
			node.device2.ip = "127.0.0." + (n + 10);
			node.bLocal = local;
			node.device1.flag = node.device2.flag = alive;
			node.type = type;
			NetLib.blockNode.Add(node);
			return node;
		}

		Socket Peer(string ip)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// The socket binds the port the program sends to, so blocks sent to this address
			// arrive here; Dispose closes it.
			socket.Bind(new IPEndPoint(IPAddress.Parse(ip), ConfigNetCommon.nServerPort));
			peers.Add(socket);
			return socket;
		}

		static byte[] Take(Socket socket)
		{
			string ip;
			return Take(socket, out ip);
		}

		static byte[] Take(Socket socket, out string ip)
		{
			ip = null;
			// Waits at most half a second (500000 microseconds) and gives null when nothing came.
			// Otherwise the buffer is cut to the bytes received, 256 at most.
			if (!socket.Poll(500000, SelectMode.SelectRead)) return null;
			byte[] buf = new byte[256];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			int size = socket.ReceiveFrom(buf, ref from);
			ip = ((IPEndPoint)from).Address.ToString();
			return buf.Take(size).ToArray();
		}

		static byte[] Block(int command, ushort trans, string text)
		{
			NetWorkProtocolSend send = new NetWorkProtocolSend();
			send.MakeBlock((EnumNetworkCommand)command, trans, text);
			// Only the first nBufCount bytes of the send buffer are the block. Command 2, trans 5
			// and text "A" give {0, 2, 0, 5, 65}, with numbers high byte first.
			return send.bufSend.Take(send.nBufCount).ToArray();
		}

		/// <summary>
		/// The program's receive check: true when the block waiting on socket is the awaited ACK.
		/// Before it looks, peer answers a block it got with an ACK, as a live node does.
		/// </summary>
		static NetLib.DelegateNetCheckRecvCommand AckFrom(Socket peer)
		{
			return (Socket socket, ref ushort command, ref ushort trans, ref string ip) =>
			{
				string sender = null;
				byte[] got = peer == null ? null : Take(peer, out sender);
				// The ACK carries the trans from bytes 2 and 3 of the block received: bytes 80 01
				// 00 09 give trans 9.
				if (got != null) NetLib.SendCodeACK(peer, sender, (ushort)(got[2] << 8 | got[3]));
				if (socket.Available == 0) return false;
				byte[] buf = Take(socket, out sender);
				// Matches only when command, trans and sender address all equal the awaited ones;
				// a block that does not match is still consumed.
				return (buf[0] << 8 | buf[1]) == command && (buf[2] << 8 | buf[3]) == trans && sender == ip;
			};
		}

		[Fact]
		public void NodeListIsLoadedFromTheOldFileAndSavedToTheNewOne()
		{
			TotalConfig.sDirWorkProject = dir;
			Directory.CreateDirectory(Path.Combine(dir, "network"));
			// The fields of the old file are title, primary, backup, bLocal and bPlcScan. The
			// blank line is skipped, the spaces around Node B are trimmed, and Node A's empty last
			// field is expected to load as 1.
			File.WriteAllText(Path.Combine(dir, "network", "netnode.lst"), "bUseDual,1,\nNodeListMember,Node A,127.0.0.1,127.0.0.11,1,,\n\nNodeListMember, Node B ,127.0.0.2,127.0.0.12,0,0,\n");
			Func<object> read = () => NetLib.blockNode.Cast<NODE_STRUCT>().Select(n => (n.title, n.device1.ip, n.device2.ip, n.bLocal, n.bPlcScan)).ToArray();

			NetLib.LoadNodeStruct();
			object loaded = read();
			Assert.Equal(new[] { ("Node A", "127.0.0.1", "127.0.0.11", (sbyte)1, (sbyte)1), ("Node B", "127.0.0.2", "127.0.0.12", (sbyte)0, (sbyte)0) }, loaded);
			Assert.Equal(1, NetLib.headerNode.bUseDual);

			// After saving, the old file is deleted, so the reload can only come from the file
			// that SaveNodeStruct wrote.
			NetLib.SaveNodeStruct();
			File.Delete(Path.Combine(dir, "network", "netnode.lst"));
			NetLib.blockNode.Clear();
			NetLib.headerNode.bUseDual = 0;
			NetLib.LoadNodeStruct();
			Assert.Equal(loaded, read());
			Assert.Equal(1, NetLib.headerNode.bUseDual);
		}

		[Fact]
		public void InitDeviceOpensTheLocalNodesSockets()
		{
			// With no nodes, and then with no local node, InitDevice only shows its message.
			Assert.Equal(new[] { "Node Error: You must register NODE at Network Connection." }, Dialogs.Run(NetLib.InitDevice));
			Node(2, 0, 0);
			Assert.Equal(new[] { "Local Error: You not set LOCAL at Network Connection." }, Dialogs.Run(NetLib.InitDevice));
			NODE_STRUCT local = Node(1, 1, 0);

			NetLib.InitDevice();
			// Without the dual flag only the local node's primary address is bound. With the flag
			// the backup is bound too, and UninitDevice disposes both sockets.
			Assert.Equal("127.0.0.1:7000", NetLib.socketNetwork1.LocalEndPoint.ToString());
			Assert.Null(NetLib.socketNetwork2);
			NetLib.UninitDevice();
			NetLib.headerNode.bUseDual = 1;
			NetLib.InitDevice();
			Assert.Equal("127.0.0.11:7000", NetLib.socketNetwork2.LocalEndPoint.ToString());
			Socket primary = NetLib.socketNetwork1;
			NetLib.UninitDevice();
			Assert.Throws<ObjectDisposedException>(() => primary.Available);

			// An address that is not on this machine cannot be bound, and InitDevice says so.
			local.device1.ip = "192.0.2.1";
			NetLib.headerNode.bUseDual = 0;
			Assert.StartsWith("Socket Bind Error: Address=192.0.2.1:7000\n", Assert.Single(Dialogs.Run(NetLib.InitDevice)));
		}

		[Fact]
		public void BroadcastReachesEveryAddressAndTheCodeViewShowsIt()
		{
			NetLib.headerNode.bUseDual = 1;
			Node(1, 1, 0);
			Node(2, 0, 0);
			NetLib.InitDevice();
			FormCodeView view = new FormCodeView();
			view.Show();
			byte[] block = Block(0x0002, 5, "A");
			// The program's own two sockets are among the receivers, because the broadcast goes to
			// both addresses of every node, the local one included.
			Socket[] receivers = { Peer("127.0.0.2"), Peer("127.0.0.12"), NetLib.socketNetwork1, NetLib.socketNetwork2 };

			NetLib.SendCodeToBroadcast(block, block.Length);
			NetLib.DisplayRecvCode("127.0.0.2", block, 4);

			foreach (Socket socket in receivers)
				Assert.Equal(new byte[] { 0, 2, 0, 5, 65 }, Take(socket));
			// The send pane shows the label All IP and the whole block in hex. The receive pane
			// shows the sender and only the 4 bytes passed.
			Assert.Equal("All IP 00 02 00 05 41 \n", view.Controls.Find("textBoxSend", true)[0].Text);
			Assert.Equal("127.0.0.2 00 02 00 05 \n", view.Controls.Find("textBoxRecv", true)[0].Text);
		}
	
		[Fact]
		public void SendToAllServerWaitsForTheAckOfEachLiveServer()
		{
			NetLib.headerNode.bUseDual = 1;
			Node(1, 1, 0);
			Node(2, 0, 1);
			Node(3, 0, 1, 3);
			NetLib.InitDevice();
			Socket primary = Peer("127.0.0.2"), backup = Peer("127.0.0.12"), client = Peer("127.0.0.3");
			NetLib.procDelegateNetCheckRecvCommand = AckFrom(primary);
			byte[] block = Block(0x8001, 9, "");

			// Node 2's backup and node 3 must receive nothing. Only the live server's primary is
			// sent to, and its ACK ends the wait, so no Network message window opens.
			NetLib.SendCodeToAllServer((EnumNetworkCommand)0x8001, 9, block, block.Length);

			Assert.Null(Take(backup));
			Assert.Null(Take(client));
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form.Text.StartsWith("Network"));
		}

		[Fact]
		public void WithoutAnAckTheMessageShowsAndTheBackupIsTried()
		{
			NetLib.headerNode.bUseDual = 1;
			Node(1, 1, 1);
			Node(2, 0, 1, 3);
			NetLib.InitDevice();
			Socket primary = Peer("127.0.0.2"), backup = Peer("127.0.0.12");
			NetLib.procDelegateNetCheckRecvCommand = AckFrom(backup);
			byte[] block = Block(0x8001, 9, "");

			// No ACK comes on the primary, so the timeout message shows the command, trans and
			// address. The backup, which does answer, is tried next.
			NetLib.SendCodeToAllExceptMe((EnumNetworkCommand)0x8001, 9, block, block.Length);

			Assert.Equal(block, Take(primary));
			Form message = Application.OpenForms.Cast<Form>().Single(form => form.Text == "Network Communication Timeouted on ACK waiting");
			Assert.Equal("Command=8001, Trans=0009, SendIP=127.0.0.2", message.Controls[0].Text);
			Assert.Null(Take(NetLib.socketNetwork1));

			NetLib.procDelegateNetCheckRecvCommand = AckFrom(null);
			block = Block(0x0002, 10, "");
			// Command 0x0002 is expected to reach both addresses without waiting for an ACK, so
			// the whole send must take under a second.
			DateTime start = DateTime.Now;
			NetLib.SendCodeToAllExceptMe((EnumNetworkCommand)0x0002, 10, block, block.Length);
			Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(1));
			Assert.Equal(block, Take(primary));
			Assert.Equal(block, Take(backup));
		}

		static bool Drawn(Form form, int y, Func<Color, bool> color)
		{
			using (Bitmap bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
			{
				form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
				// Looks for a pixel of the given colour in columns 200 to 349 and rows y to y + 14
				// of the drawn window.
				return Enumerable.Range(200, 150).Any(x => Enumerable.Range(y, 15).Any(row => color(bitmap.GetPixel(x, row))));
			}
		}

		[Fact]
		public void LifeSignalsMarkAddressesAliveUntilTenSecondsPassWithoutOne()
		{
			Node(1, 1, 0);
			NODE_STRUCT node = Node(2, 0, 0);
			FormViewNodeList view = new FormViewNodeList();
			view.Show();
			// old_sec is private and static; resetting it to -1 lets the next CheckNetworkList
			// call count one more second.
			FieldInfo lastSecond = typeof(FormViewNodeList).GetField("old_sec", BindingFlags.NonPublic | BindingFlags.Static);
			Func<Color, bool> blue = c => c.B > 150 && c.R < 100, red = c => c.R > 150 && c.B < 100;

			// A life signal from node 2's backup address is expected to mark only device2 alive,
			// set the type to 1 and set arrayDI[273].
			FormViewNodeList.NetworkListLifeSignalUpdate("127.0.0.12", 1, 1);

			Assert.Equal((1, 0, 1, 1), (node.device2.flag, node.device1.flag, node.type, SystemStatusMemory.arrayDI[273]));
			Assert.True(Drawn(view, 75, blue) && !Drawn(view, 75, red));
			Assert.True(Drawn(view, 55, red) && !Drawn(view, 55, blue));
			// Starting from 9 seconds without a signal, the first check keeps the address alive.
			// The second check, at ten, marks it dead and clears arrayDI[273].
			node.device2.nTimeOutSec = 9;
			lastSecond.SetValue(null, -1);
			FormViewNodeList.CheckNetworkList();
			Assert.Equal(1, node.device2.flag);
			lastSecond.SetValue(null, -1);
			FormViewNodeList.CheckNetworkList();
			Assert.Equal((0, 0), (node.device2.flag, SystemStatusMemory.arrayDI[273]));
		}
	}
}
