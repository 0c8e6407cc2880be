/*
 * Shows the configured network nodes in a window and tracks whether each node's two addresses are
 * alive. Life signals arrive through NetworkListLifeSignalUpdate, which marks an address up or
 * down and resets its silence counter. CheckNetworkList is polled and ages those counters, marking
 * an address down after ten ticks without a signal. Both report state changes into status memory
 * and repaint the open view. The view is reached through the static thisView, which exists only
 * while a form is loaded.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NetTools;

namespace NetCommon
{
	public class FormViewNodeList : System.Windows.Forms.Form
	{
		/// <summary>
		/// Clock second at the last CheckNetworkList pass, so repeated polls within the same second
		/// do nothing.
		/// </summary>
		private static int old_sec = 0;
		/// <summary>
		/// Set on Load and cleared on FormClosed, so static updates repaint only a form that is
		/// open; null means nothing to repaint.
		/// </summary>
		private static FormViewNodeList thisView = null;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Icon read from an embedded resource of this assembly; it is released in Dispose.
		/// </summary>
		private System.Drawing.Icon hIconComputer = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("NetCommon.Computer.ico"));

		public FormViewNodeList()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				hIconComputer.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormViewNodeList));
			this.SuspendLayout();
			// 
			// FormViewNodeList
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = null;
			this.Icon = null;
			this.Name = "FormViewNodeList";
			this.Load += new System.EventHandler(this.FormViewNodeList_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormViewNodeList_Paint);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormViewNodeList_FormClosed);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Maps a node type to a label in the UI language chosen by NetTools.Tools: 0 is
		/// stand-alone server, 1 primary server, 2 secondary server, 3 client, and any other value
		/// gives "???".
		/// </summary>
		void ConvertTypeToString(out string buf, int type)
		{
			if (NetTools.Tools.IsLangKorean())
			{
				if (type == 0)
					buf = "단독 서버";
				else if (type == 1)
					buf = "이중화 기본 서버";
				else if (type == 2)
					buf = "이중화 보조 서버";
				else if (type == 3)
					buf = "클라이언트";
				else
					buf = "???";
			}
			else if (NetTools.Tools.IsLangChinese())
			{
				if (type == 0)
					buf = "单独服务器";
				else if (type == 1)
					buf = "双重化基本服务器";
				else if (type == 2)
					buf = "双重化辅助服务器";
				else if (type == 3)
					buf = "客户";
				else
					buf = "???";
			}
			else
			{
				if (type == 0)
					buf = "Stand-Alone Server";
				else if (type == 1)
					buf = "Primary Server";
				else if (type == 2)
					buf = "Secondary Server";
				else if (type == 3)
					buf = "Client";
				else
					buf = "???";
			}
		}

		/// <summary>
		/// Draws one 50-pixel row per node in NetLib.blockNode: icon, title and type label on the
		/// left, and both addresses at x=200, blue when that address is alive (flag 1) and red
		/// otherwise.
		/// </summary>
		private void FormViewNodeList_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int y = 5;
			int i;
			string buf;

			NODE_STRUCT pNode;

			Graphics g = e.Graphics;

			for (i = 0; i < NetLib.blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)NetLib.blockNode[i];

				g.DrawIcon(hIconComputer, 5, y);

				buf = pNode.title;
				g.DrawString(buf, this.Font, Brushes.Black, 50, y);

				ConvertTypeToString(out buf, pNode.type);
				g.DrawString(buf, this.Font, Brushes.Black, 50, y + 20);

				Brush color;
				if (pNode.device1.flag == 1)
					color = Brushes.Blue;
				else
					color = Brushes.Red;

				if (NetTools.Tools.IsLangKorean())
				{
					buf = string.Format("기본 IP:{0}", pNode.device1.ip);
				}
				else if (NetTools.Tools.IsLangChinese())
				{
					buf = string.Format("基本 IP:{0}", pNode.device1.ip);

				}
				else
				{
					buf = string.Format("Primary IP:{0}", pNode.device1.ip);
				}

				g.DrawString(buf, this.Font, color, 200, y);
	
				if (pNode.device2.flag == 1)
					color = Brushes.Blue;
				else
					color = Brushes.Red;

				if (NetTools.Tools.IsLangKorean())
				{
					buf = string.Format("예비 IP:{0}", pNode.device2.ip);
				}
				else if (NetTools.Tools.IsLangChinese())
				{
					buf = string.Format("预备 IP:{0}", pNode.device2.ip);

				}
				else
				{
					buf = string.Format("Secondary IP:{0}", pNode.device2.ip);
				}

				g.DrawString(buf, this.Font, color, 200, y + 20);

				// Rows are stacked, so the third node (i=2) starts at y=105.
				y += 50;
			}
		}

		/// <summary>
		/// Safe to call from anywhere; when no view is open the call does nothing.
		/// </summary>
		public static void NetworkListInvalidate()
		{
			if (thisView == null) return;
			thisView.Invalidate();
		}

		/// <summary>
		/// Applies a life signal from an address to every node whose primary or secondary address
		/// equals ip. The node's type is taken from the signal, since types are not stored in the
		/// node file.
		/// </summary>
		public static void NetworkListLifeSignalUpdate(
			string ip,
			int node_type,
			sbyte active
		)
		{
			int i;
			NODE_STRUCT pNode;

			for (i = 0; i < NetLib.blockNode.Count; i++)
			{

				pNode = (NODE_STRUCT)NetLib.blockNode[i];

				if (string.Compare(ip, pNode.device1.ip) == 0)
				{
					pNode.type = node_type;

					// Only a change from down to up sets the flag, the status input and a repaint;
					// a signal for an address already up just restarts its silence counter.
					if (active == 1)
					{
						if (pNode.device1.flag == 0)
						{
							pNode.device1.flag = 1;
							// Status inputs exist only for the first 16 nodes: primary addresses
							// use 256 to 271 and secondary ones 272 to 287.
							if (i < 16) AutoLibLocal.SystemStatusMemory.SetDI(256 + i, 1);
							pNode.device1.nTimeOutSec = 0;
							NetworkListInvalidate();
						}
						else
						{
							pNode.device1.nTimeOutSec = 0;
						}
					}
					else
					{
						// Any active value other than 1 marks the address down at once.
						pNode.device1.flag = 0;
						if (i < 16) AutoLibLocal.SystemStatusMemory.SetDI(256 + i, 0);
						NetworkListInvalidate();
					}
				}
			
				if (string.Compare(ip, pNode.device2.ip) == 0)
				{
					pNode.type = node_type;

					if (active == 1)
					{
						if (pNode.device2.flag == 0)
						{
							pNode.device2.flag = 1;
							if (i < 16) AutoLibLocal.SystemStatusMemory.SetDI(272 + i, 1);
							pNode.device2.nTimeOutSec = 0;
							NetworkListInvalidate();
						}
						else
						{
							pNode.device2.nTimeOutSec = 0;
						}
					}
					else
					{
						pNode.device2.flag = 0;
						if (i < 16) AutoLibLocal.SystemStatusMemory.SetDI(272 + i, 0);
						NetworkListInvalidate();
					}
				}

			}
		}

		
		/// <summary>
		/// Meant to be polled; work happens at most once per change of the clock second. Each pass
		/// increments the silence counter of every address, and an up address whose counter has
		/// reached 10 is marked down. Example: after a signal resets the counter to 0, ten passes
		/// bring it to 10 and the eleventh marks it down.
		/// </summary>
		public static void CheckNetworkList()
		{
			int i;
			NODE_STRUCT pNode;

			DateTime time = DateTime.Now;
			if (old_sec == time.Second) return;
			old_sec = time.Second;

			for (i = 0; i < NetLib.blockNode.Count; i++)
			{
				pNode = (NODE_STRUCT)NetLib.blockNode[i];

				if (pNode.device1.flag == 1 && pNode.device1.nTimeOutSec >= 10)
				{
					pNode.device1.flag = 0;
					if (i < 16) AutoLibLocal.SystemStatusMemory.SetDI(256 + i, 0);
					NetworkListInvalidate();
				}
				else pNode.device1.nTimeOutSec++;

				if (pNode.device2.flag == 1 && pNode.device2.nTimeOutSec >= 10)
				{
					pNode.device2.flag = 0;
					if (i < 16) AutoLibLocal.SystemStatusMemory.SetDI(272 + i, 0);
					NetworkListInvalidate();
				}
				else pNode.device2.nTimeOutSec++;
			}
		}

		private void FormViewNodeList_Load(object sender, System.EventArgs e)
		{
			thisView = this;
		}

		private void FormViewNodeList_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			thisView = null;		
		}
	}

	/// <summary>
	/// One network address of a node: flag is 1 while alive and 0 while down, and nTimeOutSec
	/// counts CheckNetworkList passes since the last signal.
	/// </summary>
	public class DEVICE_STRUCT
	{
		public string ip;
		public sbyte flag;
		public short nTimeOutSec;

		public DEVICE_STRUCT()
		{
		}
	}

	public class NODE_STRUCT
	{
		public string title;
		public int type;
		public DEVICE_STRUCT device1 = new DEVICE_STRUCT();
		public DEVICE_STRUCT device2 = new DEVICE_STRUCT();
		/// <summary>
		/// 1 marks the node that is this machine; NetLib binds its sockets to that node's addresses
		/// and skips it in SendCodeToAllExceptMe.
		/// </summary>
		public sbyte bLocal;
		/// <summary>
		/// Set to 1 when the node file leaves this field blank.
		/// </summary>
		public sbyte bPlcScan;

		public NODE_STRUCT()
		{
		}
	}

	public class NODE_LIST_HEADER
	{
		public sbyte bUseDual;

		public NODE_LIST_HEADER()
		{
		}
	}

	public class ConfigNetCommon
	{
		/// <summary>
		/// Used both as the local bind port and as the destination port of every send.
		/// </summary>
		public static int nServerPort = 7000;

		public ConfigNetCommon()
		{
		}
	}
}
