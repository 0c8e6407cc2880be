/*
 * Keeps a list of project folders in the registry and builds zip backups of a project. Lib creates
 * a project folder after the user confirms in a dialog, and can seed it with an empty graphic file
 * and a starter tag file. Lib also reads the project list from registry subkeys into projectBlock
 * and writes it back, with each project's platform number kept in the project's
 * ProjectConfig.inix. FormBackUp reads the project title when it is constructed and proposes a
 * target name when it loads. On OK it checks the options, then writes the project folder, program
 * folder, registry dump and a config summary into one zip stream that is closed in a finally
 * block.
 */
using NetTools;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AutoLibLocal;
using ICSharpCode.SharpZipLib.Zip;

namespace ProjectSelect
{
	/// <summary>
	/// Holds the project list and the folder-creation helpers; projectBlock is filled by
	/// LoadProjectListFile and read back by SaveProjectListFile.
	/// </summary>
	public class Lib
	{
		// 프로젝트 리스트. ArrayList 형이며 PROJECT_STRUCT 포인터를 가진다.
		public System.Collections.ArrayList		projectBlock = new System.Collections.ArrayList();

		public Lib()
		{
		}

		/// <summary>
		/// 프로젝트 폴더가 존재하는지 확인하고 만들어주는 함수.
		/// </summary>
		/// return : 폴더가 만들어졌거나 폴더가 있으면 true. 아니면 false.
		public bool CheckExistProjectDirectory(string directory)
		{
			FormCreateDirectory form;

			// An existing folder returns true without prompting.
			if(Directory.Exists(directory)) return true;

			// The confirmation dialog runs before anything is created, so a cancel returns false
			// and leaves the disk untouched.
			form = new FormCreateDirectory();
			form.sDirectory = directory;
			form.StartPosition = FormStartPosition.CenterParent;
			if(form.ShowDialog(Form.ActiveForm) != DialogResult.OK) return false;
			
			try
			{
				// CreateDirectory also creates any missing parent folders of the given path.
				Directory.CreateDirectory(directory);
			}

			catch
			{
				// Message language is picked Korean first, then Chinese, then English; the failing
				// path is passed as the message box caption.
				if(Tools.IsLangKorean())
				{
					MessageBox.Show("폴더를 만들 수 없습니다.", directory);
				}
				else
				{
					if(Tools.IsLangChinese())
					{
						MessageBox.Show("不能创建文件夹。", directory);
					}

					else
					{
						MessageBox.Show("Can't make directory.", directory);
					}
				}
				return false;
			}

			// Default files are written only when the dialog's checkbox is ticked. The graphic
			// step runs first, and its failure skips the tag step. The project folder stays
			// created even when this returns false.
			if(form.checkBoxMakeDefault.Checked)
			{
				if(!MakeDefaultGraphic(directory)) return false;

				if(!MakeDefaultTag(directory)) return false;
			}
			return true;
		}

		/// <summary>
		/// 프로젝트가 오픈되어 있다면 모두 닫는다. 프로젝트를 삭제하거나, 카피하거나, 이름을 바꾸기 전에 실행.
		/// </summary>
		public void CloseAllAutoBaseProgram()
		{
		}

		/// <summary>
		/// 프로젝트를 만들 때 기본 그래픽 파일을 만든다.
		/// </summary>
		private bool MakeDefaultGraphic(string project_dir)
		{
			string filename;
			TextWriter writer;

			// Paths are joined with literal backslashes, so project_dir is expected without a
			// trailing separator.
			filename = string.Format("{0}\\graphic", project_dir);
			try
			{
				Directory.CreateDirectory(filename);
			}

			catch
			{
				if(Tools.IsLangKorean())
				{
					MessageBox.Show("폴더를 만들 수 없습니다.", filename);
				}
				else
				{
					if(Tools.IsLangChinese())
					{
						MessageBox.Show("不能创建文件夹。", filename);
					}
					else
					{
						MessageBox.Show("Can't Make Directory.", filename);
					}
				}
				return false;
			}

			filename = string.Format("{0}\\graphic\\StartUp.MODX", project_dir);
			// StreamWriter creates the file, or empties it if it already exists.
			writer = new StreamWriter(filename);
			if(writer == null)
			{
				MessageBox.Show("파일을 쓸 수 없습니다.", filename);
				return false;
			}

			// Closing at once leaves StartUp.MODX as a zero-length file.
			writer.Close();
			return true;
		}

		/// <summary>
		/// 프로젝트를 만들 때 기본 태그 파일을 만든다.
		/// </summary>
		private bool MakeDefaultTag(string project_dir)
		{
			string filename;
			TextWriter writer;

			filename = string.Format("{0}\\Tag", project_dir);
			try
			{
				Directory.CreateDirectory(filename);
			}

			catch
			{
				if(Tools.IsLangKorean())
				{
					MessageBox.Show("폴더를 만들 수 없습니다.", filename);
				}
				else
				{
					if(Tools.IsLangChinese())
					{
						MessageBox.Show("不能创建文件夹。", filename);
					}
					else
					{
						MessageBox.Show("Can't Make Directory.", filename);
					}
				}
				return false;
			}

			// Local.tagx receives six rows, one starter tag for each data type listed below.
			filename = string.Format("{0}\\Tag\\Local.tagx", project_dir);
			writer = new StreamWriter(filename);
			if(writer == null)
			{
				MessageBox.Show("파일을 쓸 수 없습니다.", filename);
				return false;
			}

			//Name,Title,Data type,Memo

			writer.WriteLine("AI,AI_0000,Analog Input,");
			writer.WriteLine("AO,AO_0000,Analog Output,");
			writer.WriteLine("DI,DI_0000,Digital Input,");
			writer.WriteLine("DO,DO_0000,Digital Output,");
			writer.WriteLine("ST,ST_0000,String Tag,");
			writer.WriteLine("GR,GR_0000,Group Tag,");
			// Close flushes the buffered rows to disk; without it the file could stay empty.
			writer.Close();
			return true;
		}

		// 프로젝트 리스트를 읽어들인다.
		public void LoadProjectListFile()
		{
			Microsoft.Win32.RegistryKey root, key, subkey;
			string subkey_name;
			PROJECT_STRUCT p;
			string full_filename;
			string[] names;
			int i;
			string buffer;

			root = TotalConfig.GetRootRegistryKey();
			subkey_name = string.Format("Software\\{0}\\ProjectList", TotalConfig.sRootRegistryName);
			// OpenSubKey returns null when the list key is missing, and then projectBlock is left
			// as it was. Entries are appended and the list is not cleared here, so a second call
			// adds every project again.
			key = root.OpenSubKey(subkey_name);
			if(key != null)
			{
				names = key.GetSubKeyNames();
				for(i=0; i<names.Length; i++)
				{
					subkey = key.OpenSubKey(names[i]);
					if(subkey != null)
					{
						p = new PROJECT_STRUCT();
						// The subkey name itself is the project title; its Directory value gives
						// the folder.
						p.title = names[i];
						p.directory = (string)subkey.GetValue("Directory");

						full_filename = p.directory + "\\Config\\ProjectConfig.inix";
						buffer = "";
						// An ini file without the key gives an empty Last Used string.
						Profile.GetPrivateProfileStringW("Date Information", "Last Used", "", ref buffer, full_filename);
						p.used_date = buffer;
						// An ini file without the key gives platform 0.
						p.nPlatform = Profile.GetPrivateProfileIntW("Config", "Platform", 0, full_filename);

						projectBlock.Add(p);
						subkey.Close();
					}
				}
				key.Close();
			}
		}

		// 프로젝트 리스트를 파일에 저장
		public void SaveProjectListFile()
		{
			int i;
			PROJECT_STRUCT p;
			string full_filename;
			
			// 현재 설정된 레지스트리 삭제.
			try
			{
				// The whole list key is dropped first, so projects removed from projectBlock
				// vanish from the registry. The empty catch lets the rewrite go on when the key
				// does not exist yet.
				TotalConfig.GetRootRegistryKey().DeleteSubKeyTree(string.Format("Software\\{0}\\ProjectList", TotalConfig.sRootRegistryName));
			}
			catch
			{
			}

			// 전체를 다시 쓴다.

			for(i=0; i<projectBlock.Count; i++)
			{
				p = (PROJECT_STRUCT)projectBlock[i];
				// Only title and directory go back to the registry; used_date is not saved, and
				// the platform goes to each project's own ini file.
				TotalConfig.SaveRegAutoBaseConfig("ProjectList", p.title, "Directory", p.directory);

				full_filename = p.directory + "\\Config\\ProjectConfig.inix";
				Profile.WritePrivateProfileIntW("Config", "Platform", p.nPlatform, full_filename);
			}
		}
	}

	/// <summary>
	/// 프로젝트 백업 대화상자 창.
	/// </summary>
	public class FormBackUp : System.Windows.Forms.Form
	{

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.CheckBox checkBoxProject;
		private System.Windows.Forms.CheckBox checkBoxProgram;
		private System.Windows.Forms.CheckBox checkBoxRegistry;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxTargetFilename;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Field initializers run before the constructor body, so the constructor reads the title
		/// from this default folder; changing sProjectDir after construction does not reload
		/// sProjectTitle.
		/// </summary>
		public string sProjectDir = TotalConfig.sDirWorkProject;
		public string sProjectTitle;
		/// <summary>
		/// Not set in this class; its value is only copied into Config.txt.
		/// </summary>
		public int nPlatform;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormBackUp()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			string filename;

			filename = sProjectDir + "\\Config\\ProjectConfig.inix";
			// The title read here names the default backup file in FormBackUp_Load and is written
			// to Config.txt.
			Profile.GetPrivateProfileStringW("Information", "Title", "", ref sProjectTitle, filename);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBackUp));
			this.buttonOK = new System.Windows.Forms.Button();
			this.checkBoxProject = new System.Windows.Forms.CheckBox();
			this.checkBoxProgram = new System.Windows.Forms.CheckBox();
			this.checkBoxRegistry = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxTargetFilename = new System.Windows.Forms.TextBox();
			this.labelStatus = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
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
			// checkBoxProject
			// 
			this.checkBoxProject.AccessibleDescription = null;
			this.checkBoxProject.AccessibleName = null;
			resources.ApplyResources(this.checkBoxProject, "checkBoxProject");
			this.checkBoxProject.BackgroundImage = null;
			this.checkBoxProject.Checked = true;
			this.checkBoxProject.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxProject.Font = null;
			this.checkBoxProject.Name = "checkBoxProject";
			// 
			// checkBoxProgram
			// 
			this.checkBoxProgram.AccessibleDescription = null;
			this.checkBoxProgram.AccessibleName = null;
			resources.ApplyResources(this.checkBoxProgram, "checkBoxProgram");
			this.checkBoxProgram.BackgroundImage = null;
			this.checkBoxProgram.Font = null;
			this.checkBoxProgram.Name = "checkBoxProgram";
			// 
			// checkBoxRegistry
			// 
			this.checkBoxRegistry.AccessibleDescription = null;
			this.checkBoxRegistry.AccessibleName = null;
			resources.ApplyResources(this.checkBoxRegistry, "checkBoxRegistry");
			this.checkBoxRegistry.BackgroundImage = null;
			this.checkBoxRegistry.Checked = true;
			this.checkBoxRegistry.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxRegistry.Font = null;
			this.checkBoxRegistry.Name = "checkBoxRegistry";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// textBoxTargetFilename
			// 
			this.textBoxTargetFilename.AccessibleDescription = null;
			this.textBoxTargetFilename.AccessibleName = null;
			resources.ApplyResources(this.textBoxTargetFilename, "textBoxTargetFilename");
			this.textBoxTargetFilename.BackgroundImage = null;
			this.textBoxTargetFilename.Font = null;
			this.textBoxTargetFilename.Name = "textBoxTargetFilename";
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
			// FormBackUp
			// 
			this.AcceptButton = this.buttonOK;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.textBoxTargetFilename);
			this.Controls.Add(this.checkBoxRegistry);
			this.Controls.Add(this.checkBoxProject);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxProgram);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormBackUp";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.FormBackUp_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		/// <summary>
		/// 파일을 통째로 읽어서 압축하는 방식.
		/// </summary>
		private void ZipOneFileWithOneMemory(ZipOutputStream s, FileInfo fi, string root, string title)
		{
			// The buffer is sized to the whole file; if the allocation throws
			// OutOfMemoryException, Recurse falls back to the chunked method.
			byte[] buffer = new byte[fi.Length];	// 읽어들인 파일이 여기에 저장된다.
			ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
			FileStream fileStream = File.OpenRead(fi.FullName);
			string name;
			ZipEntry entry;

			fileStream.Read(buffer, 0, buffer.Length);
			// The entry name is the title plus the path relative to root; Length + 1 skips the
			// separator. Example: root C:\P, file C:\P\Tag\Local.tagx, title Project gives
			// Project\Tag\Local.tagx.
			name = title + "\\" + fi.FullName.Substring(root.Length + 1);

			// ZipEntry object
			labelStatus.Text = fi.FullName;
			// Update repaints the label at once, because the click handler keeps the UI thread
			// busy until the backup ends.
			labelStatus.Update();
			entry = new ZipEntry(name);
			entry.DateTime = fi.LastWriteTime;
			entry.Size = fi.Length;
			entry.ExternalFileAttributes = (int)fi.Attributes;
			fileStream.Close();

			// ZipOutputStream's insert method
			crc32.Reset();
			// The CRC is set before PutNextEntry so it goes into the entry header.
			crc32.Update(buffer);
			entry.Crc = crc32.Value;
			s.PutNextEntry(entry);
			s.Write(buffer, 0, buffer.Length);
		}
		
		/// <summary>
		/// 파일을 나누어서 읽어서 압축하는 방식
		/// </summary>
		private void ZipOneFileWithSmallMemory(ZipOutputStream s, FileInfo fi, string root, string title)
		{
			byte[] buffer;
			// Files are handled in 100000-byte chunks, so memory use stays fixed whatever the file
			// size.
			const int len = 100000;
			int size;
			ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
			FileStream fileStream;
			string name;
			ZipEntry entry;

			buffer = new byte[len];
			name = title + "\\" + fi.FullName.Substring(root.Length + 1);

			// ZipEntry object
			labelStatus.Text = fi.FullName;
			labelStatus.Update();
			entry = new ZipEntry(name);
			entry.DateTime = fi.LastWriteTime;
			entry.Size = fi.Length;
			entry.ExternalFileAttributes = (int)fi.Attributes;
			
			// ZipOutputStream's insert method
			fileStream = File.OpenRead(fi.FullName);
			// The file is read twice: the first pass only computes the CRC, which must be in the
			// entry before PutNextEntry; the second pass writes the data.
			fileStream.Seek(0, SeekOrigin.Begin);

			// calculate crc32
			crc32.Reset();
			while(true)
			{
				labelStatus.Text = fi.FullName + " " + fileStream.Position.ToString();
				labelStatus.Update();
				
				size = fileStream.Read(buffer, 0, len);
				if(size == 0) break;
				// The segment covers only the bytes actually read, so a short last chunk does not
				// add stale buffer bytes to the CRC.
				crc32.Update(new ArraySegment<byte>(buffer, 0, size));
			}
			entry.Crc = crc32.Value;
			s.PutNextEntry(entry);


			// The stream is rewound so the second pass starts again from the first byte.
			fileStream.Seek(0, SeekOrigin.Begin);
			while(true)
			{
				labelStatus.Text = fi.FullName + " " + fileStream.Position.ToString();
				labelStatus.Update();
				size = fileStream.Read(buffer, 0, len);
				if(size == 0) break;
				s.Write(buffer, 0, size);
			}
			
			fileStream.Close();
		}

		/// <summary>
		/// Walks the tree depth first: each subfolder is handled before the files of the current
		/// folder. root and title stay fixed through the recursion, so every entry name stays
		/// relative to the top folder. Empty folders produce no entries.
		/// </summary>
		private void Recurse(ZipOutputStream s, string directory, string root, string title)
		{
			DirectoryInfo dirinfo = new DirectoryInfo(directory);
			DirectoryInfo subdirinfo;
			FileInfo fileinfo;
			DirectoryInfo[] dirs;
			FileInfo[] files;
			int i;

			// sub directory
			dirs = dirinfo.GetDirectories();
			for(i=0; i<dirs.Length; i++)
			{
				subdirinfo = dirs[i];
				Recurse(s, subdirinfo.FullName, root, title);
			}
			
			// file
			files = dirinfo.GetFiles();
			for(i=0; i<files.Length; i++)
			{
				fileinfo = files[i];
				try
				{
					ZipOneFileWithOneMemory(s, fileinfo, root, title);
				}
				catch(OutOfMemoryException)
				{
					// Chunked retry for files too large for one buffer.
					ZipOneFileWithSmallMemory(s, fileinfo, root, title);
				}
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			string name;
			ZipOutputStream s;
			string dir_program;

			// A true result from the 260-character limit check ends the click here.
			if(TextBoxTool.CheckTextBoxLimitOver(textBoxTargetFilename, 260)) return;
			
			// Fails only when all three boxes are unchecked.
			if(!checkBoxProject.Checked && !checkBoxProgram.Checked && !checkBoxRegistry.Checked)
			{
				if(Tools.IsLangKorean()) MessageBox.Show("백업할 항목을 적어도 하나 이상 선택해야 합니다.", "선택 오류");
				else
				{
					if(Tools.IsLangChinese()) MessageBox.Show("请选择一个以上的备份项。", "选择错误");
					else MessageBox.Show("CheckBox not checked.", "Check Needed");
				}
				return;
			}
			else
			{
				if(textBoxTargetFilename.Text.Length == 0)
				{
					if(Tools.IsLangKorean()) MessageBox.Show("백업 파일명을 입력해야 합니다.", "입력 오류");
					else
					{
						if(Tools.IsLangChinese()) MessageBox.Show("请输入备份文件名。", "输入错误");
						else MessageBox.Show("You must input the backup filename", "Input error");
					}
					
					return;
				}
				else
				{
					if(File.Exists(textBoxTargetFilename.Text))
					{
						if(Tools.IsLangKorean())
						{
							if(MessageBox.Show("백업할 파일명이 이미 존재합니다.\n기존 파일에 덮어쓸까요?", textBoxTargetFilename.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
						}
						else
						{
							if(Tools.IsLangChinese())
							{
								if(MessageBox.Show("要备份的文件名已存在。\n是否替换现有的?", textBoxTargetFilename.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
							}
							else
							{
								if(MessageBox.Show("File is already exist.\nOverwrite to file?", textBoxTargetFilename.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
							}
						}
					}

					// This message has Korean and English text only; a Chinese setting gets the
					// English one.
					if(textBoxTargetFilename.Text.IndexOfAny(Path.GetInvalidPathChars()) != -1)
					{
						if(Tools.IsLangKorean()) MessageBox.Show("파일명에 잘못된 문자가 있습니다.", "파일명에 오류");
						else MessageBox.Show("The filename contains invalid char", "Filename error");
						return;
					}

					// GetDirectoryName returns an empty string for a bare file name, and then no
					// folder is created.
					name = Path.GetDirectoryName(textBoxTargetFilename.Text);
					if(!Directory.Exists(name) && !string.IsNullOrEmpty(name)) Directory.CreateDirectory(name);
					// File.Create overwrites an existing file, which the user has already
					// confirmed above.
					s = new ZipOutputStream(File.Create(textBoxTargetFilename.Text));

					// The zip is closed in finally, also when a file cannot be read and the exception
					// leaves this handler.
					try
					{
						// 0 is store only, 9 is best compression.
						s.SetLevel(6); // 0 - store only to 9 - means best compression

						dir_program = Application.StartupPath;

						// 프로젝트 압축
						if(checkBoxProject.Checked)
						{
							// A missing project folder only shows a notice; the other ticked items
							// and the config entry are still written.
							if(!Directory.Exists(sProjectDir))
							{
								if(Tools.IsLangKorean()) MessageBox.Show("백업할 프로젝트 폴더가 존재하지 않습니다.\n프로젝트는 제외하고 백업합니다.", sProjectDir);
								else MessageBox.Show("Folder is not exist", sProjectDir);
							}
							else
							{
								// Project files are stored under Project\, and program files under
								// Program\, so the two trees cannot collide inside the zip.
								Recurse(s, sProjectDir, sProjectDir, "Project");
							}
						}

						// 프로그램 압축
						if(checkBoxProgram.Checked)
						{
							Recurse(s, dir_program, dir_program, "Program");
						}

						// 레지스터리 압축
						if(checkBoxRegistry.Checked)
						{
							BackUpRegistry(s);
						}

						// 설정여부 기록
						SaveConfig(s, sProjectTitle, sProjectDir, dir_program);

						// Finish writes the zip's central directory; an archive closed without it
						// cannot be read.
						s.Finish();
					}
					finally
					{
						s.Close();
					}

					// Reached only when no exception left the try block, so the success message
					// means the whole zip was written.
					if(Tools.IsLangKorean()) MessageBox.Show("백업이 성공적으로 완료되었습니다.", "백업완료");
					else
					{
						if(Tools.IsLangChinese()) MessageBox.Show("成功地完成了备份。", "备份完成");
						else MessageBox.Show("Backup finished.", "O.K");
					}
					labelStatus.Text = "";
				}
			}
		}

		/// <summary>
		/// Writes depth tab characters, which indent the registry dump by nesting level.
		/// </summary>
		private void Tab(CommaTextWriter writer, int depth)
		{
			int i;

			for(i=0; i<depth; i++)
			{
				writer.Write("\t");
			}
		}

		/// <summary>
		/// Dumps a key as a BEGIN line, one VALUE line per value, its subkeys nested one tab
		/// deeper, then an END line. A key that cannot be opened writes nothing at all.
		/// </summary>
		private void RecurseReadRegistry(CommaTextWriter writer, Microsoft.Win32.RegistryKey parent, string name, int depth)
		{
			Microsoft.Win32.RegistryKey key = parent.OpenSubKey(name);
			string[] value;
			object val;
			int i, j;
			Byte[] bytes;
			string[] strings;
			string[] subnames;
			
			if(key != null)
			{
				Tab(writer, depth);
				writer.WriteLine("BEGIN,{0}", name);
				value = key.GetValueNames();
				
				for(i=0; i<value.Length; i++)
				{
					val = key.GetValue(value[i]);

					Tab(writer, depth+1);
					// Binary values are written as two-digit hex bytes, each followed by a comma;
					// bytes 0x0A and 0xFF give 0A,FF, after the type and value name.
					if(val.GetType() == typeof(Byte[]))
					{
						writer.Write("VALUE,{0},{1},", val.GetType(), value[i]);
						bytes = (Byte[])val;
						for(j=0; j<bytes.Length; j++)
						{
							writer.Write("{0:X02},", bytes[j]);
						}
						writer.WriteLine();
					}
					else
					{
						if(val.GetType() == typeof(string[]))
						{
							// Multi-string values list each string followed by a comma, on one
							// line.
							writer.Write("VALUE,{0},{1},", val.GetType(), value[i]);
							strings = (string[])val;
							for(j=0; j<strings.Length; j++)
							{
								writer.Write("{0},", strings[j]);
							}
							writer.WriteLine();
						}
						else
						{
							// Other values use ToString; a DWORD of 5 named N gives
							// VALUE,System.Int32,N,5.
							writer.WriteLine("VALUE,{0},{1},{2}", val.GetType(), value[i], val.ToString());
						}
					}
				}

				subnames = key.GetSubKeyNames();
				for(i=0; i<subnames.Length; i++)
				{
					RecurseReadRegistry(writer, key, subnames[i], depth+1);
				}
				Tab(writer, depth);
				writer.WriteLine("END,{0}", name);
				// Each opened key is closed after its subkeys are done.
				key.Close();
			}
		}

		/// <summary>
		/// Stores an in-memory buffer as one zip entry; disp_name is only shown on the status
		/// label, and name is the path inside the archive.
		/// </summary>
		private void AddOneEntry(
			ZipOutputStream s, byte[] buffer, 
			string disp_name, string name,
			DateTime t, FileAttributes attr
			)
		{
			ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
			ZipEntry entry;

			labelStatus.Text = disp_name;
			labelStatus.Update();
			entry = new ZipEntry(name);
			entry.DateTime = t;
			entry.Size = buffer.Length;
			entry.ExternalFileAttributes = (int)attr;

			// ZipOutputStream's insert method
			crc32.Reset();
			crc32.Update(buffer);
			entry.Crc = crc32.Value;
			s.PutNextEntry(entry);
			s.Write(buffer, 0, buffer.Length);
		}

		public void BackUpRegistry(ZipOutputStream s)
		{
			string subkey_name;
			
			Microsoft.Win32.RegistryKey root = TotalConfig.GetRootRegistryKey();
			MemoryStream memstream = new MemoryStream();
			CommaTextWriter commawriter = new CommaTextWriter(memstream);

			// The dump starts from a fixed subkey name under the root key that TotalConfig
			// returns.
			subkey_name = string.Format("Software\\AutoBase");

			RecurseReadRegistry(commawriter, root, subkey_name, 0);
			// MemoryStream.ToArray still works after the stream is closed, so the writer can be
			// closed before the bytes are taken.
			commawriter.Close();

			byte[] buffer = memstream.ToArray();
			string name = "Registry\\RegistryInfo.txt";
			AddOneEntry(s, buffer, "Registry", name, DateTime.Now, FileAttributes.Archive);
			memstream.Close();
		}

		private void SaveConfig(ZipOutputStream s, string project_title, string dir_project, string dir_program)
		{
			MemoryStream memstream = new MemoryStream();
			CommaTextWriter commawriter = new CommaTextWriter(memstream);

			// Config.txt is written on every backup, whichever boxes are ticked, and records the
			// title, both source folders and the platform.
			commawriter.WriteLine("ProjectTitle,{0}", project_title);
			commawriter.WriteLine("ProjectDirectory,{0}", dir_project);
			commawriter.WriteLine("ProgramDirectory,{0}", dir_program);
			commawriter.WriteLine("ProjectPlatform,{0}", nPlatform);

			commawriter.Close();
			byte[] buffer = memstream.ToArray();
			string name = "Config\\Config.txt";
			
			AddOneEntry(s, buffer, "Config", name, DateTime.Now, FileAttributes.Archive);
			memstream.Close();
		}

		private void FormBackUp_Load(object sender, System.EventArgs e)
		{
			DateTime t = DateTime.Now;
			string name;

			// Only arguments 0 to 3 appear in the format, so hour, minute and second are ignored.
			// Title Line1 gives C:\Backup\Line1_ followed by the year in four digits, month and
			// day in two digits each, and .zip.
			name = string.Format(
				"C:\\Backup\\{0}_{1:0000}{2:00}{3:00}.zip",
				Tools.ConvertToAbleFilename(this.sProjectTitle, ' '),
				t.Year, t.Month, t.Day,
				t.Hour, t.Minute, t.Second
			);
			textBoxTargetFilename.Text = name;
		}
	}
	
}
