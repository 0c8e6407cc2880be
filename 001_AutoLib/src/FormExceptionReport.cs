/*
 * Builds a read-only report from one exception: its message, a blank line, then its stack trace.
 * Close or Escape ends it with Cancel, and the text box grows with the window.
 */
using System;
using System.Windows.Forms;

namespace ExceptionReport
{
	/// <summary>
	/// Shows an exception that escaped the program: its message and stack trace, read-only.
	/// </summary>
	public class FormExceptionReport : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBoxReport;
		private System.Windows.Forms.Button buttonClose;

		public FormExceptionReport(Exception ex)
		{
			InitializeComponent();

			textBoxReport.Text = ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBoxReport = new System.Windows.Forms.TextBox();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxReport
			// 
			this.textBoxReport.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxReport.Location = new System.Drawing.Point(12, 12);
			this.textBoxReport.Multiline = true;
			this.textBoxReport.Name = "textBoxReport";
			this.textBoxReport.ReadOnly = true;
			this.textBoxReport.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxReport.Size = new System.Drawing.Size(520, 300);
			this.textBoxReport.WordWrap = false;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(457, 324);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.Text = "Close";
			// 
			// FormExceptionReport
			// 
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(544, 359);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.textBoxReport);
			this.Name = "FormExceptionReport";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Exception Report";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
