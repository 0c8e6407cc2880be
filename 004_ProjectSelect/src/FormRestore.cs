/*
 * A restore dialog that reads a zip backup and puts its parts back: project files, program files
 * and registry values. Picking a file scans the archive's entry names, reads its config entry into
 * the form, and enables only the parts that are present. OK confirms with the user, checks the
 * title and folder against listParent, then extracts in a fixed order. The caller reads
 * DialogResult.OK, bAddFlag and projectAdd afterwards. nPlatform is set while the archive is
 * scanned and copied into projectAdd later, and listParent must be assigned before OK is pressed
 * with project restore checked.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Text;
using NetTools;
using AutoLibLocal;
using ICSharpCode.SharpZipLib.Zip;

namespace ProjectSelect
{
	public class FormRestore : System.Windows.Forms.Form
	{
		/// <summary>
		/// Values read from the config entry. Each field starts null and stays null when its tag is
		/// absent; the text boxes then show empty text.
		/// </summary>
		class BACKUP_CONFIG
		{
			public string sProjectTitle;
			public string sProjectDirectory;
			public string sProgramDirectory;
		}
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxFilename;
		private System.Windows.Forms.Button buttonFilename;
		private System.Windows.Forms.CheckBox checkBoxRestoreProject;
		private System.Windows.Forms.CheckBox checkBoxRestoreRegistry;
		private System.Windows.Forms.CheckBox checkBoxRestoreProgram;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox textBoxDirProject;
		private System.Windows.Forms.Button buttonDirProject;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button buttonDirProgram;
		private System.Windows.Forms.TextBox textBoxDirProgram;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxProjectTitle;
        /// <summary>
        /// Existing projects. CheckUsedTitleDir reads sub item 0 as the title and sub item 1 as the
        /// folder.
        /// </summary>
        public ListView listParent;
        /// <summary>
        /// Filled only when CheckUsedTitleDir finds no matching entry, from the form's title and
        /// folder and from nPlatform.
        /// </summary>
        public PROJECT_STRUCT projectAdd;

        private System.ComponentModel.Container components = null;

		/// <summary>
		/// Platform number from the ProjectPlatform tag. LoadConfig resets it to 0 before each
		/// read.
		/// </summary>
		public int	nPlatform = 0;
		/// <summary>
		/// Set to true by CheckUsedTitleDir when a new project entry is needed, and to false when
		/// an existing item already has the same title and folder.
		/// </summary>
		public bool	bAddFlag = false;
		public FormRestore()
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
				if(components != null)
				{
					components.Dispose();
				}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRestore));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxFilename = new System.Windows.Forms.TextBox();
            this.buttonFilename = new System.Windows.Forms.Button();
            this.checkBoxRestoreProject = new System.Windows.Forms.CheckBox();
            this.checkBoxRestoreRegistry = new System.Windows.Forms.CheckBox();
            this.checkBoxRestoreProgram = new System.Windows.Forms.CheckBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxProjectTitle = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonDirProject = new System.Windows.Forms.Button();
            this.textBoxDirProject = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonDirProgram = new System.Windows.Forms.Button();
            this.textBoxDirProgram = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleDescription = null;
            this.buttonOK.AccessibleName = null;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackgroundImage = null;
            this.buttonOK.Font = null;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleDescription = null;
            this.buttonCancel.AccessibleName = null;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackgroundImage = null;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = null;
            this.buttonCancel.Name = "buttonCancel";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // textBoxFilename
            // 
            this.textBoxFilename.AccessibleDescription = null;
            this.textBoxFilename.AccessibleName = null;
            resources.ApplyResources(this.textBoxFilename, "textBoxFilename");
            this.textBoxFilename.BackgroundImage = null;
            this.textBoxFilename.Font = null;
            this.textBoxFilename.Name = "textBoxFilename";
            // 
            // buttonFilename
            // 
            this.buttonFilename.AccessibleDescription = null;
            this.buttonFilename.AccessibleName = null;
            resources.ApplyResources(this.buttonFilename, "buttonFilename");
            this.buttonFilename.BackgroundImage = null;
            this.buttonFilename.Font = null;
            this.buttonFilename.Name = "buttonFilename";
            this.buttonFilename.Click += new System.EventHandler(this.buttonFilename_Click);
            // 
            // checkBoxRestoreProject
            // 
            this.checkBoxRestoreProject.AccessibleDescription = null;
            this.checkBoxRestoreProject.AccessibleName = null;
            resources.ApplyResources(this.checkBoxRestoreProject, "checkBoxRestoreProject");
            this.checkBoxRestoreProject.BackgroundImage = null;
            this.checkBoxRestoreProject.Font = null;
            this.checkBoxRestoreProject.Name = "checkBoxRestoreProject";
            this.checkBoxRestoreProject.CheckedChanged += new System.EventHandler(this.checkBoxRestoreProject_CheckedChanged);
            // 
            // checkBoxRestoreRegistry
            // 
            this.checkBoxRestoreRegistry.AccessibleDescription = null;
            this.checkBoxRestoreRegistry.AccessibleName = null;
            resources.ApplyResources(this.checkBoxRestoreRegistry, "checkBoxRestoreRegistry");
            this.checkBoxRestoreRegistry.BackgroundImage = null;
            this.checkBoxRestoreRegistry.Font = null;
            this.checkBoxRestoreRegistry.Name = "checkBoxRestoreRegistry";
            // 
            // checkBoxRestoreProgram
            // 
            this.checkBoxRestoreProgram.AccessibleDescription = null;
            this.checkBoxRestoreProgram.AccessibleName = null;
            resources.ApplyResources(this.checkBoxRestoreProgram, "checkBoxRestoreProgram");
            this.checkBoxRestoreProgram.BackgroundImage = null;
            this.checkBoxRestoreProgram.Font = null;
            this.checkBoxRestoreProgram.Name = "checkBoxRestoreProgram";
            this.checkBoxRestoreProgram.CheckedChanged += new System.EventHandler(this.checkBoxRestoreProgram_CheckedChanged);
            // 
            // labelStatus
            // 
            this.labelStatus.AccessibleDescription = null;
            this.labelStatus.AccessibleName = null;
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelStatus.Font = null;
            this.labelStatus.Name = "labelStatus";
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.textBoxProjectTitle);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.buttonDirProject);
            this.groupBox1.Controls.Add(this.textBoxDirProject);
            this.groupBox1.Controls.Add(this.checkBoxRestoreProject);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // textBoxProjectTitle
            // 
            this.textBoxProjectTitle.AccessibleDescription = null;
            this.textBoxProjectTitle.AccessibleName = null;
            resources.ApplyResources(this.textBoxProjectTitle, "textBoxProjectTitle");
            this.textBoxProjectTitle.BackgroundImage = null;
            this.textBoxProjectTitle.Font = null;
            this.textBoxProjectTitle.Name = "textBoxProjectTitle";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // buttonDirProject
            // 
            this.buttonDirProject.AccessibleDescription = null;
            this.buttonDirProject.AccessibleName = null;
            resources.ApplyResources(this.buttonDirProject, "buttonDirProject");
            this.buttonDirProject.BackgroundImage = null;
            this.buttonDirProject.Font = null;
            this.buttonDirProject.Name = "buttonDirProject";
            this.buttonDirProject.Click += new System.EventHandler(this.buttonDirProject_Click);
            // 
            // textBoxDirProject
            // 
            this.textBoxDirProject.AccessibleDescription = null;
            this.textBoxDirProject.AccessibleName = null;
            resources.ApplyResources(this.textBoxDirProject, "textBoxDirProject");
            this.textBoxDirProject.BackgroundImage = null;
            this.textBoxDirProject.Font = null;
            this.textBoxDirProject.Name = "textBoxDirProject";
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = null;
            this.groupBox2.AccessibleName = null;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackgroundImage = null;
            this.groupBox2.Controls.Add(this.buttonDirProgram);
            this.groupBox2.Controls.Add(this.textBoxDirProgram);
            this.groupBox2.Controls.Add(this.checkBoxRestoreProgram);
            this.groupBox2.Font = null;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // buttonDirProgram
            // 
            this.buttonDirProgram.AccessibleDescription = null;
            this.buttonDirProgram.AccessibleName = null;
            resources.ApplyResources(this.buttonDirProgram, "buttonDirProgram");
            this.buttonDirProgram.BackgroundImage = null;
            this.buttonDirProgram.Font = null;
            this.buttonDirProgram.Name = "buttonDirProgram";
            this.buttonDirProgram.Click += new System.EventHandler(this.buttonDirProgram_Click);
            // 
            // textBoxDirProgram
            // 
            this.textBoxDirProgram.AccessibleDescription = null;
            this.textBoxDirProgram.AccessibleName = null;
            resources.ApplyResources(this.textBoxDirProgram, "textBoxDirProgram");
            this.textBoxDirProgram.BackgroundImage = null;
            this.textBoxDirProgram.Font = null;
            this.textBoxDirProgram.Name = "textBoxDirProgram";
            // 
            // FormRestore
            // 
            this.AcceptButton = this.buttonOK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.checkBoxRestoreRegistry);
            this.Controls.Add(this.buttonFilename);
            this.Controls.Add(this.textBoxFilename);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormRestore";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormRestore_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// Parses the "Tag,value" lines of the config entry into `config` and `nPlatform`. The
		/// whole entry is read to its end, as its size is -1 when the archive gives it only after
		/// the data. If the size is known and fewer bytes come back, it returns early, leaving the
		/// config fields as they were and nPlatform at 0.
		/// </summary>
		void LoadConfig(ZipInputStream s, ZipEntry entry, BACKUP_CONFIG config)
		{
			// The reset means an archive whose config has no ProjectPlatform line yields 0.
			this.nPlatform	= 0;
			MemoryStream	stream = new MemoryStream();
			// A ZipInputStream reads only up to the end of the current entry, so the copy holds
			// just the config text and leaves the outer loop at the next entry.
			s.CopyTo(stream);
			if (entry.Size >= 0 && stream.Length != entry.Size)
			{
				return;
			}
			stream.Position = 0;
			TextReader		reader = new StreamReader(stream);
			CommaBlockString	range = new CommaBlockString();
			string	sTag = "";

			while (true)
			{
				string	sLine = reader.ReadLine();
				if (sLine == null)
					break;
				range.Set(sLine);
				// The first field is the tag and the rest is its value. For example,
				// ProjectPlatform,3 sets nPlatform to 3. Unknown tags are skipped, and when a tag
				// repeats, the later line wins.
				range.GetString(ref sTag);
				if (sTag == "ProjectTitle")
					range.GetString(ref config.sProjectTitle);
				else if (sTag == "ProjectDirectory")
					range.GetString(ref config.sProjectDirectory);
				else if (sTag == "ProgramDirectory")
					range.GetString(ref config.sProgramDirectory);
				else
				if (sTag == "ProjectPlatform")
					range.GetInt(ref this.nPlatform);
			}
			reader.Close();
			stream.Close();
		}
		/// <summary>
		/// Matching is case-insensitive and accepts both path separators. For example,
		/// program/bin/a.exe counts as program content because its first 8 characters equal
		/// Program/ when case is ignored.
		/// </summary>
		private void buttonFilename_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog	dlg = new OpenFileDialog();
			dlg.Filter = "Backup files (*.zip)|*.zip";
			dlg.InitialDirectory = "C:\\Backup";
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				textBoxFilename.Text = dlg.FileName;
				ZipInputStream	zipInputStream = new ZipInputStream(File.OpenRead(dlg.FileName));
				ZipEntry		entry;
				bool	bFindProject = false;
				bool	bFindProgram = false;
				bool	bFindRegistry = false;
				bool	bFindConfig = false;
				BACKUP_CONFIG	config = new BACKUP_CONFIG();
				// The file is closed in finally, also when it is not a zip and GetNextEntry throws.
				try
				{
					while ((entry = zipInputStream.GetNextEntry()) != null)
					{
						if (string.Compare(entry.Name, "Registry\\RegistryInfo.txt", true) == 0
							|| string.Compare(entry.Name, "Registry/RegistryInfo.txt", true) == 0)
						{
							bFindRegistry = true;
						}
						else if (string.Compare(entry.Name, 0, "Project\\", 0, 8, true) == 0
							|| string.Compare(entry.Name, 0, "Project/", 0, 8, true) == 0)
						{
							bFindProject = true;
						}
						else if (string.Compare(entry.Name, 0, "Program\\", 0, 8, true) == 0
							|| string.Compare(entry.Name, 0, "Program/", 0, 8, true) == 0)
						{
							bFindProgram = true;
						}
						else if (string.Compare(entry.Name, "Config\\Config.txt", true) == 0
							|| string.Compare(entry.Name, "Config/Config.txt", true) == 0)
						{
							bFindConfig = true;
							// Must run while the stream is positioned on this entry. LoadConfig
							// consumes the entry's data.
							this.LoadConfig(zipInputStream, entry, config);
						}
					}
				}
				finally
				{
					zipInputStream.Close();
				}
				// An archive without a config entry is not treated as a backup, so all three
				// options end up disabled.
				if (bFindConfig == false)
				{
					bFindProgram	= bFindProject	= bFindRegistry = false;
				}
				// Project restore is pre-checked when present. Program and registry restore start
				// unchecked, so the user must opt in. Setting Checked raises CheckedChanged, which
				// also enables or disables the folder boxes.
				this.checkBoxRestoreProgram.Enabled		= bFindProgram;
				this.checkBoxRestoreProgram.Checked		= false;
				this.checkBoxRestoreProject.Enabled		= bFindProject;	
				this.checkBoxRestoreProject.Checked		= bFindProject;
				this.checkBoxRestoreRegistry.Enabled	= bFindRegistry;
				this.checkBoxRestoreRegistry.Checked	= false;
				
				// With no config entry these fields are null, and assigning null to a TextBox's
				// Text leaves it empty.
				textBoxProjectTitle.Text		= config.sProjectTitle;
				textBoxDirProgram.Text			= config.sProgramDirectory;
				textBoxDirProject.Text			= config.sProjectDirectory;
				if (bFindConfig == false)
				{
					if (NetTools.Tools.IsLangKorean())
						MessageBox.Show("이 파일은 정식 백업 파일이 아닙니다.", "복원 오류");
					else
                    if (NetTools.Tools.IsLangChinese())
						MessageBox.Show("此文件不是正式备份文件。", "还原错误");
					else
						MessageBox.Show("This file is not a Backuped file.", "Not Backup file");
				}
			}
		}

		/// <summary>
		/// Extracts each entry whose name starts with `what` (case-insensitive) into `directory`,
		/// with the prefix removed. With what Project and directory D:\P, the entry
		/// Project\sub\a.txt becomes D:\P\sub\a.txt. ProjectX\a.txt becomes D:\PX\a.txt, which
		/// IsInsideDirectory rejects. Returns false only when the user picks Abort; files already
		/// written stay in place.
		/// </summary>
		private bool Restore(string zip_filename, string what, string directory)
		{
			byte[]	buffer = new byte [2048];
			ZipInputStream	zipInputStream = new ZipInputStream(File.OpenRead(zip_filename));
			ZipEntry		entry;

			// The zip is closed in finally, also when a folder cannot be made or a write fails.
			try
			{
				while ((entry = zipInputStream.GetNextEntry()) != null)
				{
					if (string.Compare(entry.Name, 0, what, 0, what.Length, true) == 0)
					{
						string	name = directory + entry.Name.Substring(what.Length);
						if (IsInsideDirectory(directory, name) == false)
							continue;
						string	sDirectory = Path.GetDirectoryName(name);
					
						// The loop runs on the UI thread without pumping messages, so Update
						// forces the label to repaint for each file.
						labelStatus.Text = name;
						labelStatus.Update();
						if (Directory.Exists(sDirectory) == false)
						{
							Directory.CreateDirectory(sDirectory);
						}
						// A folder entry only makes its folder; it has no file to create.
						if (entry.IsDirectory)
							continue;
						FileStream	outputStream;
						// Retry tries File.Create again and Ignore skips this entry. Any other
						// answer (Abort) ends the restore and returns false.
						while (true)
						{
							try
							{
								outputStream = File.Create(name);
								break;
							}
							catch( System.Exception err )
							{
								DialogResult rv;

								if (NetTools.Tools.IsLangKorean())
								{
									rv = MessageBox.Show(string.Format("파일명={0}\n오류내용={1}", name, err.Message), "File Create Error", MessageBoxButtons.AbortRetryIgnore);
								}
								else
								{
									if (NetTools.Tools.IsLangChinese())
									{
										rv = MessageBox.Show(string.Format("文件名={0}\n错误内容={1}", name, err.Message), "File Create Error", MessageBoxButtons.AbortRetryIgnore);
									}
									else
									{
										rv = MessageBox.Show(string.Format("Filename={0}\nError={1}", name, err.Message), "File Create Error", MessageBoxButtons.AbortRetryIgnore);
									}
								}
								if (rv == DialogResult.Ignore)
								{
									outputStream = null;
									break;
								}
								if (rv == DialogResult.Retry)
									continue;
								return false;
							}
						}
						if (outputStream == null)
							continue;
						try
						{
							// Read returns 0 at the end of the current entry, which ends the copy
							// for this file.
							while (true)
							{
								int size = zipInputStream.Read(buffer, 0, buffer.Length);
								if (size > 0)
								{
									outputStream.Write(buffer, 0, size);
								}
								else
								{
									break;
								}
							}
						}
						finally
						{
							outputStream.Close();
						}
						// Sets the archive's timestamp on the file only after it is closed, so the
						// earlier writes cannot replace it.
						File.SetLastWriteTime(name, entry.DateTime);
					}
				}
			}
			finally
			{
				zipInputStream.Close();
			}
			return true;
		}

		/// <summary>
		/// Appending a separator before normalising keeps a sibling folder from matching. With
		/// directory D:\P, the path D:\Project2\x does not start with D:\P\, and D:\P\..\x.txt
		/// resolves to D:\x.txt, so both are rejected. The comparison ignores case.
		/// </summary>
		private static bool IsInsideDirectory(string directory, string path)
		{
			string	baseDir = Path.GetFullPath(directory + Path.DirectorySeparatorChar);
			string	fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads lines of the form BEGIN,subkey ... END and VALUE,type,name,data. Each BEGIN opens
		/// or creates a child key and recurses, and that call consumes lines up to its matching
		/// END. A call returns at END or at the end of the input, so unbalanced BEGINs simply stop
		/// at the end of the text. An unknown type shows a message and parsing goes on with the
		/// next line.
		/// </summary>
		private void RecurseRestoreRegistry(TextReader reader, RegistryKey parent)
		{
			CommaTextReader		range = new CommaTextReader();
			string	sTag = "";
			string	type = "";
			string	subkey = "";
			for (;;)
			{
				string	line = reader.ReadLine();
				if (line == null)
					return;
				range.Set(line);
				range.GetString(ref sTag);
				if (sTag == "BEGIN")
				{
					string	sSubkey = "";
					range.GetString(ref sSubkey);
					// The child handle is closed once its block has been read, so only the keys on
					// the current nesting path stay open.
					RegistryKey	child = parent.CreateSubKey(sSubkey);
					RecurseRestoreRegistry(reader, child);
					child.Close();
				}
				else if (sTag == "END")
				{
					return;
				}
				else if (sTag == "VALUE")
				{
					range.GetString(ref type);
					range.GetString(ref subkey);
					if (string.Compare(type, "System.String", true) == 0)
					{
						string	val = "";
						range.GetString(ref val);
						parent.SetValue(subkey, val);
					}
					else if (string.Compare(type, "System.Int32", true) == 0)
					{
						int	val = 0;
						range.GetInt(ref val);
						parent.SetValue(subkey, val);
					}
					else if (string.Compare(type, "System.Byte[]", true) == 0)
					{
						ArrayList	list = new ArrayList();
						byte	val = 0;
						// Binary values are a run of hex bytes that last to the end of the line;
						// an empty run gives an empty array.
						while (!range.IsEOS())
						{
							range.GetHexBYTE(ref val);
							list.Add(val);
						}
						// The list is copied into a typed array because RegistryKey.SetValue picks
						// the registry kind from the value's type: byte[] is stored as binary,
						// string[] as a multi-string, int as a DWORD and string as a string.
						byte[]	b = new byte[list.Count];
						for (int i = 0; i < list.Count; i++)
						{
							b[i] = (byte)list[i];
						}
						parent.SetValue(subkey, b);
					}
					else if (string.Compare(type, "System.String[]", true) == 0)
					{
						ArrayList	list = new ArrayList();
						string	val = "";
						while (!range.IsEOS())
						{
							range.GetString(ref val);
							list.Add(val);
						}
						string[]	strings = new string[list.Count];
						for (int i = 0; i < list.Count; i++)
						{
							strings[i] = (string)list[i];
						}
						parent.SetValue(subkey, strings);
					}
					else
					{
						MessageBox.Show("Unknowned type\nType=" + type, "Type Error");
					}
				}
			}
		}

		/// <summary>
		/// Buffers the whole registry entry in memory and hands it to the parser, starting at the
		/// program's root key. Only the first matching entry is applied because of the break.
		/// </summary>
		private void RestoreRegistry(string zip_filename)
		{
			ZipInputStream	zipInputStream = new ZipInputStream(File.OpenRead(zip_filename));
			ZipEntry		entry;

			while ((entry = zipInputStream.GetNextEntry()) != null)
			{
				if (string.Compare(entry.Name, "Registry\\RegistryInfo.txt", true) == 0
					|| string.Compare(entry.Name, "Registry/RegistryInfo.txt", true) == 0)
				{
					byte[]	buffer = new byte [2048];
					MemoryStream	stream = new MemoryStream();
					for (;;)
					{
						int size = zipInputStream.Read(buffer, 0, buffer.Length);
						if (size == 0)
							break;
						stream.Write(buffer, 0, size);
					}
					stream.Seek(0, SeekOrigin.Begin);
					TextReader	reader = new StreamReader(stream);
					RecurseRestoreRegistry(reader, TotalConfig.GetRootRegistryKey());
					reader.Close();
					stream.Close();
					break;
				}
			}
			zipInputStream.Close();
		}

		/// <summary>
		/// Walks listParent in order. The first item matching both title and folder is selected and
		/// scrolled into view, bAddFlag becomes false and true is returned. An item matching only
		/// the title or only the folder shows a message and returns false. The walk stops there, so
		/// an exact match further down the list is never reached. When no item matches, a new
		/// projectAdd is prepared and bAddFlag becomes true.
		/// </summary>
		private bool CheckUsedTitleDir(string title, string dir)
		{
			for (int i = 0; i < this.listParent.Items.Count; i++)
			{
				ListViewItem	item = this.listParent.Items[i];
				if (string.Compare(item.SubItems[0].Text, title, true) == 0 && string.Compare(item.SubItems[1].Text, dir, true) == 0)
				{
					item.Selected = true;
					item.EnsureVisible();
					this.bAddFlag = false;
					return true;
				}
				if (string.Compare(item.SubItems[0].Text, title, true) == 0)
				{
					if (NetTools.Tools.IsLangKorean())
					{
						MessageBox.Show("같은 제목의 프로젝트가 이미 존재합니다.", "제목중복");
					}
					else
					{
						MessageBox.Show("Same title is already exist.", "Title error");
					}
					return false;
				}
				if (string.Compare(item.SubItems[1].Text, dir, true) == 0)
				{
					if (NetTools.Tools.IsLangKorean())
					{
						MessageBox.Show("지정한 폴더는 이미 다른 프로젝트에서 사용중입니다.", "폴더오류");
					}
					else
					{
						if (NetTools.Tools.IsLangChinese())
						{
							MessageBox.Show("您指定的文件夹在别的项目中正在使用。", "文件夹");
						}
						else
						{
							MessageBox.Show("Same folder is already used by another project.", "Folder error");
						}
					}
					return false;
				}
			}
			this.bAddFlag = true;
			this.projectAdd		= new PROJECT_STRUCT();
			this.projectAdd.title = textBoxProjectTitle.Text;
			this.projectAdd.directory = textBoxDirProject.Text;
			this.projectAdd.nPlatform	= this.nPlatform;
			return true;
		}
		/// <summary>
		/// Checks run in a set order: title length, file name, at least one option, then a general
		/// confirmation followed by one more per option that overwrites an existing folder or the
		/// registry. A No at any prompt leaves the dialog open with nothing restored.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Returns at once when the title check reports that the box holds more than 50
			// characters.
			if (NetTools.TextBoxTool.CheckTextBoxLimitOver(this.textBoxProjectTitle, 50))
				return;
			if (textBoxFilename.Text.Length == 0)
			{
				if (NetTools.Tools.IsLangKorean())
					MessageBox.Show("복원할 파일명을 입력해야 합니다.", "복원 파일명 오류");
				else
				if (NetTools.Tools.IsLangChinese())
					MessageBox.Show("请输入要还原的文件名。", "输入错误");
				else
					MessageBox.Show("You must input the filename to restore.", "Filename error");
			}
			else if (this.checkBoxRestoreProgram.Checked == false
				&& this.checkBoxRestoreProject.Checked == false
				&& this.checkBoxRestoreRegistry.Checked == false)
			{
				if (NetTools.Tools.IsLangKorean())
					MessageBox.Show("복원할 종류를 적어도 하나 이상을 선택해야 합니다.", "선택 오류");
				else
				if (NetTools.Tools.IsLangChinese())
					MessageBox.Show("请选择一个以上的还原类型。", "选择错误");
				else
					MessageBox.Show("You must check the type to restore.", "Not checked");
			}
			else
			{
				if (NetTools.Tools.IsLangKorean())
				{
					if (MessageBox.Show("복원을 시작할까요?", "복원", MessageBoxButtons.YesNo) != DialogResult.Yes)
						return;
				}
				else
				if (NetTools.Tools.IsLangChinese())
				{
					if (MessageBox.Show("要开始还原吗？", "还原", MessageBoxButtons.YesNo) != DialogResult.Yes)
						return;
				}
				else
				{
					if (MessageBox.Show("Restore Now?", "Restore", MessageBoxButtons.YesNo) != DialogResult.Yes)
						return;
				}
				// Asks before overwriting only when the target folder already exists; a missing
				// folder is created later without a prompt.
				if (checkBoxRestoreProject.Checked
					&& Directory.Exists(this.textBoxDirProject.Text))
				{
					if (NetTools.Tools.IsLangKorean())
					{
						if (MessageBox.Show("프로젝트 폴더가 이미 존재합니다.\n기존 폴더에 덮어쓸까요?", "폴더 존재", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
					else
					if (NetTools.Tools.IsLangChinese())
					{
						if (MessageBox.Show("项目文件夹已经存在。\n是否替换现有的?", "文件夹已存在", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
					else
					{
						if (MessageBox.Show("Project directory already exists.\nOverwrite to exist directory?", "Directory exists", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
				}
				if (checkBoxRestoreRegistry.Checked)
				{
					if (NetTools.Tools.IsLangKorean())
					{
						if (MessageBox.Show("레지스트리 복원을 선택하였습니다.\n모든 프로젝트의 환경및 프로그램 환경이 재설정 됩니다.\n레지스트리를 복원할까요?", "레지스트리 복원", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
					else
					if (NetTools.Tools.IsLangChinese())
					{
						if (MessageBox.Show("您选择了注册表，\n就所有的项目及程序环境重新设置。\n要还原注册表吗？", "还原注册表", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
					else
					{
						if (MessageBox.Show("Registry restore option is checked.\nAll Project Configuration will restore and overwrite.\nAre you sure you want to restore to registry?", "Registry Restore", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
				}
				if (checkBoxRestoreProgram.Checked
					&& Directory.Exists(this.textBoxDirProgram.Text))
				{
					if (NetTools.Tools.IsLangKorean())
					{
						if (MessageBox.Show("프로그램 폴더가 이미 존재합니다.\n기존 프로그램에 덮어쓸까요?\n프로그램이 사용중이면 다른 폴더로 복원하시기 바랍니다.", "프로그램 폴더 존재", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
					else
					if (NetTools.Tools.IsLangChinese())
					{
						if (MessageBox.Show("程序文件夹已经存在。\n是否替换现有的? \n要是正在使用程序，请还原为别的文件夹。", "程序文件夹已存在", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
					else
					{
						if (MessageBox.Show("Program directory already exists.\nAre you sure you want to overwrite to exist directory?", "Directory exists", MessageBoxButtons.YesNo) != DialogResult.Yes)
							return;
					}
				}
				if (this.checkBoxRestoreProject.Checked)
				{
					// Runs after every confirmation and before any extraction, so projectAdd and
					// bAddFlag are set even if a later Abort stops the file copy.
					if (CheckUsedTitleDir(this.textBoxProjectTitle.Text, this.textBoxDirProject.Text) == false)
						return;
					if (Directory.Exists(this.textBoxDirProject.Text) == false)
					{
						try
						{
							Directory.CreateDirectory (this.textBoxDirProject.Text);
						}
						catch (System.Exception err)
						{
							MessageBox.Show(err.Message, "Cannot create the Foler.");
							return;
						}
					}
					// The order is project files, then program files, then registry. An Abort at a
					// file error stops the restore there, without the success message.
					if (Restore (textBoxFilename.Text, "Project", textBoxDirProject.Text) == false)
						return;
				}
				if (this.checkBoxRestoreProgram.Checked)
				{
					if (Restore (textBoxFilename.Text, "Program", textBoxDirProgram.Text) == false)
						return;
				}
				if (this.checkBoxRestoreRegistry.Checked)
				{
					// Registry restore has no failure result, so reaching the next line counts as
					// success.
					RestoreRegistry (textBoxFilename.Text);
				}
				if (NetTools.Tools.IsLangKorean())
					MessageBox.Show("복원이 성공적으로 완료 되었습니다.", "복원 완료");
				else
				if (NetTools.Tools.IsLangChinese())
					MessageBox.Show("成功地完成了还原。", "还原完成");
				else
					MessageBox.Show("Restore completed.", "Restore O.K");
				// DialogResult.OK tells the caller to read bAddFlag and projectAdd.
				this.labelStatus.Text	= "";
				this.DialogResult		= DialogResult.OK;
				this.Close();
			}
		}

		/// <summary>
		/// The project folder and title can be edited only while project restore is checked.
		/// </summary>
		private void EnableDisableProject()
		{
			bool	enable = this.checkBoxRestoreProject.Checked;
			textBoxDirProject.Enabled	= enable;
			this.buttonDirProject.Enabled = enable;
			textBoxProjectTitle.Enabled	= enable;
		}
		/// <summary>
		/// Applies the initial checkbox state to the related controls. For one OEM type the path
		/// boxes become read-only, so paths can then come only from the browse dialogs.
		/// </summary>
		private void FormRestore_Load(object sender, System.EventArgs e)
		{
			EnableDisableProject();
			EnableDisableProgram();
			if (TotalConfig.eOemType == EnumOemType.FENBETO)
			{
				this.textBoxFilename.ReadOnly		= true;
				this.textBoxDirProgram.ReadOnly		= true;
				this.textBoxDirProject.ReadOnly		= true;
			}
		}

		private void checkBoxRestoreProject_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableDisableProject();
		}
		private void EnableDisableProgram()
		{
			bool	enable = this.checkBoxRestoreProgram.Checked;
			this.textBoxDirProgram.Enabled		= enable;
			buttonDirProgram.Enabled			= enable;
		}
		private void checkBoxRestoreProgram_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableDisableProgram();
		}

		/// <summary>
		/// Opens the folder picker with a title for the current UI language, seeded with the
		/// current path. The box is changed only when the picker returns OK.
		/// </summary>
		private void buttonDirProject_Click(object sender, System.EventArgs e)
		{
			string	title;
			if (NetTools.Tools.IsLangKorean())
			{
				title = "작업 폴더 선택";
			}
			else
			if (NetTools.Tools.IsLangJapanese())
			{
				title = "プロジェクト フォルダ選択";
			}
			else
			if (NetTools.Tools.IsLangChinese())
			{
				title = "选择项目文件夹";
			}
			else
			{
				title = "Select project directory";
			}
			NetTools.FormDirectorySelect	dirSelect = new NetTools.FormDirectorySelect();
			dirSelect.FileName				= this.textBoxDirProject.Text;
			dirSelect.Text					= title;
			dirSelect.StartPosition			= FormStartPosition.CenterParent;

			if (dirSelect.ShowDialog(this) == DialogResult.OK)
			{
				this.textBoxDirProject.Text = dirSelect.FileName;
			}
		}

		/// <summary>
		/// Works the same way as the project folder picker, but for the program folder box.
		/// </summary>
		private void buttonDirProgram_Click(object sender, System.EventArgs e)
		{
			string	title;
			if (NetTools.Tools.IsLangKorean())
			{
				title = "프로그램 폴더 선택";
			}
			else
			if (NetTools.Tools.IsLangJapanese())
			{
				title = "プログラム フォルダ選択";
			}
			else
			if (NetTools.Tools.IsLangChinese())
			{
				title = "选择程序文件夹";
			}
			else
			{
				title = "Select program directory";
			}

			NetTools.FormDirectorySelect	dirSelect = new NetTools.FormDirectorySelect();
			dirSelect.FileName				= this.textBoxDirProgram.Text;
			dirSelect.Text					= title;
			dirSelect.StartPosition			= FormStartPosition.CenterParent;

			if (dirSelect.ShowDialog(this) == DialogResult.OK)
			{
				this.textBoxDirProgram.Text = dirSelect.FileName;
			}
		}
	}
}
