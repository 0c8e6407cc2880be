/*
 * Runs the program in a child mono process from a temporary copy of the test binaries, then checks
 * the lines that process prints. Each test gets its own folder. Run fills that folder, optionally
 * adds a blank ocx, blanks or removes ExcelReportData.dll, and deletes one named file. It then
 * starts Tests.exe with WINDIR, PROCESSOR_ARCHITECTURE and LANG set, and returns the non-empty
 * output lines. The facts compare the "row", "said" and "report" lines that Main and Answer write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RegisterNetDll;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The program looks for its components in its own folder, so each test runs a copy of this
	/// assembly there as the driver below: it starts the program through FormMain.CallMain, clicks
	/// Register when the window shows no rows, and prints each row and each message.
	/// </summary>
	public class RegisterNetDllTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets a fresh GUID-named folder,
		/// created at construction.
		/// </summary>
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{
			// Recursive delete, because the folder holds copied binaries and any stub tree a test
			// built.
			Directory.Delete(dir, true);
		}

		static void Main(string[] args)
		{
			// UTF-8 here matches StandardOutputEncoding in Run, so Korean and Chinese results
			// reach the parent intact.
			Console.OutputEncoding = System.Text.Encoding.UTF8;
			// Every string yielded by Dialogs.Run is flattened onto one line so the parent can
			// split output by newline.
			foreach (string said in Dialogs.Run(() => FormMain.CallMain(args), Answer, false))
				Console.WriteLine("said " + said.Replace("\n", " "));
		}

		static DialogResult Answer(Form form)
		{
			if (form is FormMain)
			{
				// m_list is private, so reflection reads it.
				FieldInfo field = typeof(FormMain).GetField("m_list", BindingFlags.NonPublic | BindingFlags.Instance);
				ListView list = (ListView)field.GetValue(form);
				// The click happens only on an empty list, and the rows are printed after it, so
				// they show its outcome.
				if (list.Items.Count == 0)
					((Button)form.Controls["buttonRegister"]).PerformClick();
				foreach (ListViewItem item in list.Items)
					Console.WriteLine("row " + string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
				form.Close();
				return DialogResult.None;
			}
			// Any other form prints just the first line of each TextBox; the exception test relies
			// on this.
			foreach (TextBox box in form.Controls.OfType<TextBox>())
				Console.WriteLine("report " + box.Text.Split('\n')[0]);
			return DialogResult.OK;
		}

		string[] Run(bool ocx, bool dll, string lang, string arg, string missing = null, string windir32 = null)
		{
			// CodeBase is a URI, so it is converted to a local path before taking the folder.
			string bin = Path.GetDirectoryName(new Uri(typeof(RegisterNetDllTests).Assembly.CodeBase).LocalPath);
			// Every dll and exe is copied, overwriting, so the child finds its components beside
			// itself.
			foreach (string file in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
			Directory.CreateDirectory(Path.Combine(dir, "ActiveX"));
			if (ocx) File.WriteAllText(Path.Combine(dir, "ActiveX", "WebView2AcitveX.ocx"), "");
			if (!dll) File.Delete(Path.Combine(dir, "ExcelReportData.dll"));
			else File.WriteAllText(Path.Combine(dir, "ExcelReportData.dll"), "");
			// Runs after copying, so the named file is really gone.
			if (missing != null) File.Delete(Path.Combine(dir, missing));

			ProcessStartInfo start = new ProcessStartInfo("mono", "Tests.exe " + arg);
			start.WorkingDirectory = dir;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.StandardOutputEncoding = System.Text.Encoding.UTF8;
			// With no windir32, the repository stub tree and AMD64 are used; otherwise the given
			// folder and x86.
			start.EnvironmentVariables["WINDIR"] = windir32 ?? Path.Combine(Root(), "stubs", "windir");
			start.EnvironmentVariables["PROCESSOR_ARCHITECTURE"] = windir32 == null ? "AMD64" : "x86";
			start.EnvironmentVariables["LANG"] = lang;
			using (Process process = Process.Start(start))
			{
				// Reading all output before WaitForExit keeps a full pipe from blocking the child.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// RemoveEmptyEntries drops the empty piece after the final newline.
				return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		public static string Root()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up parent folders until one holds Automation.slnx.
			while (!File.Exists(Path.Combine(root, "Automation.slnx")))
				root = Path.GetDirectoryName(root);
			return root;
		}

		[Fact]
		public void RegisterShowsARowPerRegistrationThenTheMessage()
		{
			// With no ocx, the ocx row fails while both regasm rows succeed.
			string[] lines = Run(false, true, "C", "x");

			Assert.Equal(new[]
			{
				"row ActiveX\\WebView2AcitveX.ocx|Failed|HRESULT=0x00000003",
				"row ExcelReportData.dll (x86)|Success|",
				"row ExcelReportData.dll (x64)|Success|",
				"said : Successfully registerd.",
			}, lines.Where(l => !l.StartsWith("said Register")));
		}
	
		[Fact]
		public void AutoClosesWhenAllSucceedAndStaysOpenWhenOneFails()
		{
			// "Auto" with everything succeeding produces no output at all.
			Assert.Empty(Run(true, true, "C", "Auto"));

			// With the dll removed, both regasm rows fail and the window stays, so rows are
			// printed.
			Assert.Equal(new[]
			{
				"row ActiveX\\WebView2AcitveX.ocx|Success|",
				"row ExcelReportData.dll (x86)|Failed|regasm: assembly not found: " + dir + "/ExcelReportData.dll",
				"row ExcelReportData.dll (x64)|Failed|regasm: assembly not found: " + dir + "/ExcelReportData.dll",
			}, Run(true, false, "C", "Auto").Where(l => !l.StartsWith("said")));
		}

		[Fact]
		public void A32BitWindowsRegistersTheOcxThroughSystem32()
		{
			// A 32-bit Windows has no SysWOW64: its regsvr32 is under System32, and only the x86
			// regasm is there.
			string stubs = Path.Combine(Root(), "stubs", "windir"), windir = Path.Combine(dir, "windir");
			string framework = Path.Combine("Microsoft.NET", "Framework", "v2.0.50727");
			Directory.CreateDirectory(Path.Combine(windir, "System32"));
			Directory.CreateDirectory(Path.Combine(windir, framework));
			// The stub regsvr32 is copied from SysWOW64 into System32.
			File.Copy(Path.Combine(stubs, "SysWOW64", "regsvr32.exe"), Path.Combine(windir, "System32", "regsvr32.exe"));
			File.Copy(Path.Combine(stubs, framework, "regasm.exe"), Path.Combine(windir, framework, "regasm.exe"));

			// Only the x86 regasm exists, so only one assembly row is expected.
			Assert.Equal(new[]
			{
				"row ActiveX\\WebView2AcitveX.ocx|Success|",
				"row ExcelReportData.dll (x86)|Success|",
			}, Run(true, true, "C", "x", windir32: windir).Where(l => l.StartsWith("row")));
		}

		[Theory]
		[InlineData("ko_KR.UTF-8", "성공", "실패", "said : 등록을 마쳤습니다.")]
		[InlineData("zh_CN.UTF-8", "成功", "失败", "said : 登记完成。")]
		public void ResultsAndMessageFollowTheUsersLanguage(string lang, string success, string failed, string message)
		{
			string[] lines = Run(true, false, lang, "x");

			// Only the leading columns are checked.
			Assert.StartsWith("row ActiveX\\WebView2AcitveX.ocx|" + success + "|", lines[0]);
			Assert.StartsWith("row ExcelReportData.dll (x86)|" + failed + "|", lines[1]);
			Assert.Equal(message, lines.Last());
		}

		[Fact]
		public void AnExceptionEscapingCallMainShowsTheReport()
		{
			// Without this library beside the program the window cannot read its resources.
			string[] lines = Run(true, true, "C", "x", "System.Resources.Extensions.dll");

			Assert.StartsWith("report Could not load type 'System.Resources.Extensions.DeserializingResourceReader'", lines[0]);
			// The message follows the report line.
			Assert.Equal("said Exception Report: ", lines[1]);
		}
	}
}
