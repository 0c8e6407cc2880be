/*
 * Registers components stored under the application's startup folder and shows one list-view row
 * per attempt, holding the name, a localized Success/Failed text and an error description. Main
 * hands off to CallMain, which stores the arguments in the static sArgs, switches the UI culture
 * and runs the form. Registration runs when Register is clicked, or at load time when the first
 * argument is "Auto". RegisterAll runs regsvr32 on an OCX, then regasm on a .NET DLL for x86 and,
 * on 64-bit Windows, also for x64. Every registration method appends its own row and refreshes the
 * list immediately.
 */
#region Using Directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using AutoLibLocal;
using NetTools;

#endregion

namespace RegisterNetDll
{
	public class FormMain : Form
	{
		#region Private Constants And Fields

		private ListView m_list;

		private Button buttonRegister;
		private Button buttonClose;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		/// <summary>
		/// Set by CallMain before Application.Run; FormMain_Load reads its Length, so the form must
		/// be started through CallMain or Load fails on null.
		/// </summary>
		public static string[] sArgs;

		private System.ComponentModel.Container components = null;

		#endregion

		#region Constructors And Destructor

		public FormMain()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Private Instance Methods

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.m_list = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.buttonRegister = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_list
			// 
			this.m_list.AccessibleDescription = null;
			this.m_list.AccessibleName = null;
			resources.ApplyResources(this.m_list, "m_list");
			this.m_list.BackgroundImage = null;
			this.m_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					 this.columnHeader1,
																					 this.columnHeader2,
																					 this.columnHeader3});
			this.m_list.Font = null;
			this.m_list.Name = "m_list";
			this.m_list.UseCompatibleStateImageBehavior = false;
			this.m_list.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// columnHeader3
			// 
			resources.ApplyResources(this.columnHeader3, "columnHeader3");
			// 
			// buttonRegister
			// 
			this.buttonRegister.AccessibleDescription = null;
			this.buttonRegister.AccessibleName = null;
			resources.ApplyResources(this.buttonRegister, "buttonRegister");
			this.buttonRegister.BackgroundImage = null;
			this.buttonRegister.Font = null;
			this.buttonRegister.Name = "buttonRegister";
			this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.AccessibleDescription = null;
			this.buttonClose.AccessibleName = null;
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.BackgroundImage = null;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Font = null;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// FormMain
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this.buttonClose;
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonRegister);
			this.Controls.Add(this.m_list);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMain";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.ResumeLayout(false);

		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Any UI culture change happens before the form is constructed, so ApplyResources in
		/// InitializeComponent reads resources for the culture now in effect.
		/// </summary>
		public static void CallMain(string[] args)
		{
			try
			{
				sArgs = args;

				LanguageTool.ChangeUICulture();				
			
				Application.Run(new FormMain());
			}
			catch( Exception ex )
			{
				// Exceptions from culture setup or from the message loop end here and are shown in
				// a report dialog instead of escaping Main.
				ExceptionReport.FormExceptionReport fm = new ExceptionReport.FormExceptionReport(ex);
				fm.ShowDialog();
			}
		}

		[STAThread]
		private static void Main(string[] args)
		{
			CallMain(args);
		}

		#endregion

		#region Private Instance Methods

		/// <summary>
		/// Registers the assembly in-process through RegistrationServices. Assembly.LoadFrom sits
		/// outside the try, so a missing or unloadable file throws to the caller and adds no row.
		/// </summary>
		private bool RegisterOne(string file, System.Runtime.InteropServices.AssemblyRegistrationFlags regflags)
		{
			string sPath = Application.StartupPath + "\\" + file;
			Assembly a = Assembly.LoadFrom(sPath);
			RegistrationServices reg = new RegistrationServices();
			string sResult;
			string sDesc = "";

			bool bResult = true;

			try
			{				
				if ( reg.RegisterAssembly( a, regflags) == true )
				{
					if ( Tools.IsLangKorean() )
						sResult = "성공";
					else if ( Tools.IsLangJapanese() )
						sResult = "成功";
					else if ( Tools.IsLangChinese() )
						sResult = "成功";
					else
						sResult = "Success";
				}
				else
				{
					bResult = false;

					if ( Tools.IsLangKorean() )
						sResult = "실패";
					else
						sResult = "Failed";
				}
			}
			catch ( Exception e )
			{
				bResult = false;
				
				if ( Tools.IsLangKorean() )
					sResult = "실패";
				else if ( Tools.IsLangJapanese() )
					sResult = "失敗";
				else if ( Tools.IsLangChinese() )
					sResult = "失败";
				else
					sResult = "Failed";
				
				sDesc = e.Message;
			}

			// Row columns are file, result and description; the description stays empty on
			// success.
			ListViewItem li = new ListViewItem(file);
			li.SubItems.Add(sResult);
			li.SubItems.Add(sDesc);

			m_list.Items.Add(li);
			m_list.Update();

			return bResult;
		}

		/// <summary>
		/// Installs the assembly into COM+. The flags create the target application if it is absent
		/// and reconfigure it if it exists.
		/// </summary>
		private bool RegisterOneComPlus(string file)
		{
			string sPath = Application.StartupPath + "\\" + file;

			System.EnterpriseServices.RegistrationHelper reg = new System.EnterpriseServices.RegistrationHelper();
			string sResult;
			string sDesc = "";

			bool bResult = true;

			// Both start as null and are passed by ref so the helper can fill them in; they are
			// not read afterwards.
			string applicationName = null;
			string typelibName = null;

			try
			{				
				reg.InstallAssembly(
					sPath, 
					ref applicationName, 
					ref typelibName, 
					System.EnterpriseServices.InstallationFlags.FindOrCreateTargetApplication |
					System.EnterpriseServices.InstallationFlags.ReconfigureExistingApplication
					);

				if ( Tools.IsLangKorean() )
					sResult = "성공";
				else if ( Tools.IsLangJapanese() )
					sResult = "成功";
				else if ( Tools.IsLangChinese() )
					sResult = "成功";
				else
					sResult = "Success";
			}
			catch ( Exception e )
			{
				bResult = false;

				if ( Tools.IsLangKorean() )
					sResult = "실패";
				else if ( Tools.IsLangJapanese() )
					sResult = "失敗";
				else if ( Tools.IsLangChinese() )
					sResult = "失败";
				else
					sResult = "Failed";

				sDesc = e.Message;
			}

			ListViewItem li = new ListViewItem(file);
			li.SubItems.Add(sResult);
			li.SubItems.Add(sDesc);

			m_list.Items.Add(li);
			m_list.Update();

			return bResult;
		}

		/// <summary>
		/// Returns true when at least one registration failed. Both steps always run, OCX first, so
		/// a failed OCX still lets the DLL be attempted. Example: OCX succeeds, x64 regasm fails,
		/// result is true.
		/// </summary>
		private bool RegisterAll()
		{
			bool anyFailed = false;

			bool bResult = RegisterComComponent("ActiveX\\WebView2AcitveX.ocx");
			if (!bResult) { anyFailed = true; }

			bResult = RegisterDotNetWithUI("ExcelReportData.dll");
			if (!bResult) { anyFailed = true; }

			return anyFailed;
		}

		/// <summary>
		/// Uses &amp;= rather than &amp;&amp;, so the x64 run still happens when the x86 run
		/// failed, and the result is true only if every run succeeded.
		/// </summary>
		private bool RegisterDotNetWithUI(string file)
		{
			string dllFullPath = Application.StartupPath + "\\" + file;
			bool allSucceeded = true;

			string winDir = Environment.GetEnvironmentVariable("WINDIR");

			// 32-bit (Framework) - 항상 등록
			string regasm32 = winDir + @"\Microsoft.NET\Framework\v2.0.50727\regasm.exe";
			allSucceeded &= RunRegasm(regasm32, dllFullPath, file + " (x86)");

			// 64-bit OS면 Framework64도 등록
			bool is64BitOS = false;
			// This variable exists only for a 32-bit process on 64-bit Windows. Otherwise the
			// native PROCESSOR_ARCHITECTURE is checked, and only the value AMD64 counts as 64-bit.
			string arch6432 = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
			if (arch6432 != null)
			{
				is64BitOS = true;
			}
			else
			{
				string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
				if (arch == "AMD64") is64BitOS = true;
			}

			if (is64BitOS)
			{
				string regasm64 = winDir + @"\Microsoft.NET\Framework64\v2.0.50727\regasm.exe";
				allSucceeded &= RunRegasm(regasm64, dllFullPath, file + " (x64)");
			}

			return allSucceeded;
		}

		private bool RunRegasm(string regasmPath, string dllPath, string displayName)
		{
			string sResult;
			string sDesc = "";
			bool bResult = true;

			try
			{
				// A missing regasm becomes a Failed row naming the path, rather than an error from
				// Process.Start.
				if (!File.Exists(regasmPath))
					throw new Exception("regasm not found: " + regasmPath);

				using (Process p = new Process())
				{
					p.StartInfo.FileName = regasmPath;
					// /codebase writes the DLL's file path into the registration and /tlb exports
					// and registers a type library; the path is quoted so spaces survive.
					p.StartInfo.Arguments = "\"" + dllPath + "\" /codebase /tlb";
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.RedirectStandardError = true;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.WorkingDirectory = Path.GetDirectoryName(dllPath);
					p.Start();

					// Both redirected streams are read to the end before waiting; ExitCode is read
					// only after WaitForExit.
					string stdout = p.StandardOutput.ReadToEnd();
					string stderr = p.StandardError.ReadToEnd();
					p.WaitForExit();

					if (p.ExitCode == 0)
					{
						sResult = GetLangText("성공", "成功", "成功", "Success");
					}
					else
					{
						bResult = false;
						sResult = GetLangText("실패", "失敗", "失败", "Failed");
						// Prefers stderr and falls back to stdout, so the row shows whatever text
						// regasm printed.
						sDesc = string.IsNullOrEmpty(stderr) ? stdout : stderr;
					}
				}
			}
			catch (Exception e)
			{
				bResult = false;
				sResult = GetLangText("실패", "失敗", "失败", "Failed");
				sDesc = e.Message;
			}

			ListViewItem li = new ListViewItem(displayName);
			li.SubItems.Add(sResult);
			li.SubItems.Add(sDesc);

			m_list.Items.Add(li);
			m_list.Update();

			return bResult;
		}

		/// <summary>
		/// Checks run in the order Korean, Japanese, Chinese; the first match wins and English is
		/// the fallback.
		/// </summary>
		private string GetLangText(string ko, string ja, string zh, string en)
		{
			if (Tools.IsLangKorean()) return ko;
			if (Tools.IsLangJapanese()) return ja;
			if (Tools.IsLangChinese()) return zh;
			return en;
		}

		private bool RegisterComComponent(string file)
		{
			// The file may hold a subfolder, e.g. "ActiveX\\WebView2AcitveX.ocx" resolves to
			// StartupPath\ActiveX\WebView2AcitveX.ocx.
			string sPath = Application.StartupPath + "\\" + file;
			string sResult;
			string sDesc = "";

			bool bResult = true;

			// OCX는 반드시 32비트 regsvr32(SysWOW64)로 등록해야 합니다.
			// Application.StartupPath가 x86=SysWOW64 / x64에서 실행되어도 dll/ocx가 32비트 올바르게 처리됩니다.
			string winDir = Environment.GetEnvironmentVariable("WINDIR");
			// The OCX is registered through the 32-bit regsvr32, whichever bitness this process
			// runs as: the one under SysWOW64, or under System32 on a 32-bit Windows, which has no
			// SysWOW64.
			string regsvr32Path = winDir + @"\SysWOW64\regsvr32.exe";
			if (!Directory.Exists(winDir + @"\SysWOW64"))
				regsvr32Path = winDir + @"\System32\regsvr32.exe";

			try
			{
				using (Process p = new Process())
				{
					p.StartInfo.FileName = regsvr32Path;
					// /s keeps regsvr32 from showing its own message box, so the outcome is judged
					// only by the exit code.
					p.StartInfo.Arguments = "/s \"" + sPath + "\"";
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.RedirectStandardError = true;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.WorkingDirectory = Path.GetDirectoryName(sPath);
					p.Start();

					string stdout = p.StandardOutput.ReadToEnd();
					string stderr = p.StandardError.ReadToEnd();
					p.WaitForExit();

					if (p.ExitCode == 0)
					{
						sResult = GetLangText("성공", "成功", "成功", "Success");
					}
					else
					{
						bResult = false;
						sResult = GetLangText("실패", "失敗", "失败", "Failed");
						string errText = (stderr + stdout).Trim();
						// The exit code is shown as eight hex digits. Exit code 3 with no output
						// gives "HRESULT=0x00000003"; with output "err" it gives "err
						// (HRESULT=0x00000003)".
						sDesc = string.IsNullOrEmpty(errText) ? "HRESULT=0x" + p.ExitCode.ToString("X8") : errText + " (HRESULT=0x" + p.ExitCode.ToString("X8") + ")";
					}
				}
			}
			catch (Exception e)
			{
				bResult = false;
				sResult = GetLangText("실패", "失敗", "失败", "Failed");
				sDesc = e.Message;
			}

			ListViewItem li = new ListViewItem(file);
			li.SubItems.Add(sResult);
			li.SubItems.Add(sDesc);

			m_list.Items.Add(li);
			m_list.Update();

			return bResult;
		}

		#endregion

		#region Event Handling

		private void buttonRegister_Click(object sender, System.EventArgs e)
		{
			// Clears earlier rows so the list shows only this run.
			m_list.Items.Clear();

			RegisterAll();

			// This message appears whatever RegisterAll returned; the per-file outcome is in the
			// list.
			if ( Tools.IsLangKorean() )
				MessageBox.Show(this, "등록을 마쳤습니다.");
			else if ( Tools.IsLangChinese() )
				MessageBox.Show(this, "登记完成。");
			else 
				MessageBox.Show(this, "Successfully registerd.");
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void FormMain_Load(object sender, System.EventArgs e)
		{
			// "Auto" is matched case-insensitively, so "auto" also qualifies. Registration runs
			// before the form is shown, and the form closes only when nothing failed, leaving
			// failed rows visible.
			if ( (sArgs.Length > 0) && (string.Compare(sArgs[0],"Auto",true)==0))
			{
				bool anyFailed = RegisterAll();

				if ( anyFailed == false )
					this.Close();
			}
		}

		#endregion
	}
}
