/*
 * Confirms making a missing project folder. The caller must set sDirectory before showing the
 * form, because the Load handler builds the question from it. Afterwards the caller reads the
 * dialog result and checkBoxMakeDefault, which starts ticked.
 */
using System.Windows.Forms;
using NetTools;

namespace ProjectSelect
{
	/// <summary>
	/// Asks whether the missing project folder sDirectory is to be made, and whether it gets the
	/// default graphic and tag files.
	/// </summary>
	public class FormCreateDirectory : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMessage;
		public System.Windows.Forms.CheckBox checkBoxMakeDefault;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		public string sDirectory;

		public FormCreateDirectory()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.checkBoxMakeDefault = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(12, 12);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(360, 48);
			// 
			// checkBoxMakeDefault
			// 
			this.checkBoxMakeDefault.Checked = true;
			this.checkBoxMakeDefault.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxMakeDefault.Location = new System.Drawing.Point(12, 64);
			this.checkBoxMakeDefault.Name = "checkBoxMakeDefault";
			this.checkBoxMakeDefault.Size = new System.Drawing.Size(360, 20);
			this.checkBoxMakeDefault.Text = "Make the default graphic and tag files";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(216, 96);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(297, 96);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			// 
			// FormCreateDirectory
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(384, 131);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkBoxMakeDefault);
			this.Controls.Add(this.labelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCreateDirectory";
			this.ShowInTaskbar = false;
			this.Text = "Create Folder";
			this.Load += new System.EventHandler(this.FormCreateDirectory_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void FormCreateDirectory_Load(object sender, System.EventArgs e)
		{
			// The question is in Korean, Chinese or English, as Tools reports the language; the
			// folder path is always its first line.
			if (Tools.IsLangKorean())
				labelMessage.Text = string.Format("{0}\n폴더가 없습니다. 만들까요?", sDirectory);
			else if (Tools.IsLangChinese())
				labelMessage.Text = string.Format("{0}\n文件夹不存在。要创建吗？", sDirectory);
			else
				labelMessage.Text = string.Format("{0}\nThe folder does not exist. Create it?", sDirectory);
		}
	}
}
