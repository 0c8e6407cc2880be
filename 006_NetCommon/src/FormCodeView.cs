/*
 * Mirrors network traffic into two read-only panes, sent and received, through static calls that
 * need no form reference. A view registers itself in thisView on Load and clears it on FormClosed,
 * so text only lands while a view is loaded, and the most recently loaded view gets it. Each call
 * appends without a line break; the NextLine calls end the line.
 */
using System.Windows.Forms;

namespace NetCommon
{
	/// <summary>
	/// Shows the codes sent and received. Only one open view is tracked, through thisView; the
	/// static calls do nothing while no view is open.
	/// </summary>
	public class FormCodeView : System.Windows.Forms.Form
	{
		private static FormCodeView thisView = null;

		private System.Windows.Forms.GroupBox groupBoxSend;
		private System.Windows.Forms.GroupBox groupBoxRecv;
		private System.Windows.Forms.TextBox textBoxSend;
		private System.Windows.Forms.TextBox textBoxRecv;

		public FormCodeView()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.groupBoxSend = new System.Windows.Forms.GroupBox();
			this.groupBoxRecv = new System.Windows.Forms.GroupBox();
			this.textBoxSend = new System.Windows.Forms.TextBox();
			this.textBoxRecv = new System.Windows.Forms.TextBox();
			this.groupBoxSend.SuspendLayout();
			this.groupBoxRecv.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxSend
			// 
			this.groupBoxSend.Controls.Add(this.textBoxSend);
			this.groupBoxSend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
			this.groupBoxSend.Location = new System.Drawing.Point(4, 4);
			this.groupBoxSend.Name = "groupBoxSend";
			this.groupBoxSend.Size = new System.Drawing.Size(314, 292);
			this.groupBoxSend.Text = "Send";
			// 
			// groupBoxRecv
			// 
			this.groupBoxRecv.Controls.Add(this.textBoxRecv);
			this.groupBoxRecv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxRecv.Location = new System.Drawing.Point(322, 4);
			this.groupBoxRecv.Name = "groupBoxRecv";
			this.groupBoxRecv.Size = new System.Drawing.Size(314, 292);
			this.groupBoxRecv.Text = "Receive";
			// 
			// textBoxSend
			// 
			this.textBoxSend.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSend.Location = new System.Drawing.Point(6, 19);
			this.textBoxSend.Multiline = true;
			this.textBoxSend.Name = "textBoxSend";
			this.textBoxSend.ReadOnly = true;
			this.textBoxSend.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxSend.Size = new System.Drawing.Size(302, 267);
			// 
			// textBoxRecv
			// 
			this.textBoxRecv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxRecv.Location = new System.Drawing.Point(6, 19);
			this.textBoxRecv.Multiline = true;
			this.textBoxRecv.Name = "textBoxRecv";
			this.textBoxRecv.ReadOnly = true;
			this.textBoxRecv.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxRecv.Size = new System.Drawing.Size(302, 267);
			// 
			// FormCodeView
			// 
			this.ClientSize = new System.Drawing.Size(640, 300);
			this.Controls.Add(this.groupBoxRecv);
			this.Controls.Add(this.groupBoxSend);
			this.Name = "FormCodeView";
			this.Text = "Code View";
			this.Load += new System.EventHandler(this.FormCodeView_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormCodeView_FormClosed);
			this.groupBoxSend.ResumeLayout(false);
			this.groupBoxSend.PerformLayout();
			this.groupBoxRecv.ResumeLayout(false);
			this.groupBoxRecv.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private static void Append(bool send, string text)
		{
			if (thisView == null) return;

			if (send)
				thisView.textBoxSend.AppendText(text);
			else
				thisView.textBoxRecv.AppendText(text);
		}

		/// <summary>
		/// Writes the first length bytes as two-digit hex, each followed by a space: {0, 2, 65}
		/// gives "00 02 41 ". A length past the array end throws.
		/// </summary>
		private static string ToHex(byte[] buf, int length)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();

			for (int i = 0; i < length; i++)
				text.AppendFormat("{0:X2} ", buf[i]);
			return text.ToString();
		}

		public static void DisplaySendCode(string text, int length)
		{
			// length must not exceed the text's length, or Substring throws. The trailing space
			// keeps a label such as All IP apart from the hex that follows it.
			Append(true, text.Substring(0, length) + " ");
		}

		public static void DisplaySendCode(byte[] buf, int length)
		{
			Append(true, ToHex(buf, length));
		}

		public static void DisplaySendNextLine()
		{
			Append(true, System.Environment.NewLine);
		}

		public static void DisplayRecvCode(string text, int length)
		{
			Append(false, text.Substring(0, length) + " ");
		}

		public static void DisplayRecvCode(byte[] buf, int length)
		{
			Append(false, ToHex(buf, length));
		}

		public static void DisplayRecvNextLine()
		{
			Append(false, System.Environment.NewLine);
		}

		private void FormCodeView_Load(object sender, System.EventArgs e)
		{
			thisView = this;
		}

		private void FormCodeView_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			thisView = null;
		}
	}
}
