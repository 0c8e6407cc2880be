/*
 * Tests the project list, ini reading and writing, folder creation, and the backup and restore
 * dialogs, driving each dialog through Dialogs as a user would. Every test gets a new temporary
 * folder. Dispose deletes that folder and the registry tree the project list writes under the
 * current user, and resets the OEM type, because all tests share these.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AutoLibLocal;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using NetTools;
using ProjectSelect;
using Xunit;

namespace Tests
{
	public class ProjectSelectTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{
			Directory.Delete(dir, true);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\AutoBase", false);
			TotalConfig.eOemType = EnumOemType.Default;
		}

		public static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested controls too and takes the first match; a name that is not found
			// throws IndexOutOfRangeException.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// A listed project "line a" with a graphic file and its title in its config.
		/// </summary>
		string MakeProject()
		{
			string folder = Path.Combine(dir, "a");
			Directory.CreateDirectory(Path.Combine(folder, "Config"));
			Directory.CreateDirectory(Path.Combine(folder, "graphic"));
			// The config title differs in case from the listed title, so a test can tell which of
			// the two a result came from.
			File.WriteAllText(Path.Combine(folder, "Config", "ProjectConfig.inix"), "[Information]\nTitle=Line A\n[Date Information]\nLast Used=2026-12-01\n");
			File.WriteAllText(Path.Combine(folder, "graphic", "StartUp.MODX"), "screen");
			Lib lib = new Lib();
			lib.projectBlock.Add(new PROJECT_STRUCT { title = "line a", directory = folder, nPlatform = 2 });
			// Saving writes the folder under a registry key named after the listed title, and
			// writes the platform into the project's config file.
			lib.SaveProjectListFile();
			return folder;
		}

		[Fact]
		public void ProjectListIsSavedAndLoadedBack()
		{
			string folder = MakeProject();

			Assert.Equal(folder, Registry.CurrentUser.OpenSubKey(@"Software\AutoBase\ProjectList\line a").GetValue("Directory"));
			Assert.Contains("Platform=2", File.ReadAllLines(Path.Combine(folder, "Config", "ProjectConfig.inix")));
			Lib lib = new Lib();
			lib.LoadProjectListFile();
			PROJECT_STRUCT p = lib.projectBlock.Cast<PROJECT_STRUCT>().Single();
			// The title loaded is the listed one, not the config's, while the last-used date comes
			// from the project's config file.
			Assert.Equal(("line a", folder, "2026-12-01", 2), (p.title, p.directory, p.used_date, p.nPlatform));
		}

		[Fact]
		public void IniFilesFollowTheWindowsRules()
		{
			string file = Path.Combine(dir, "x.ini");
			Assert.Equal(7, Profile.GetPrivateProfileIntW("Config", "Platform", 7, file));
			// Section and key names match regardless of case, and spaces around a key are ignored.
			// A missing file, section or key gives the default.
			File.WriteAllText(file, "[Config]\n platform = 3\n[Other]\nKey=x\n");

			Assert.Equal(3, Profile.GetPrivateProfileIntW("config", "PLATFORM", 0, file));
			Assert.Equal(7, Profile.GetPrivateProfileIntW("Config", "Missing", 7, file));
			string value = null;
			Profile.GetPrivateProfileStringW("None", "Key", "default", ref value, file);
			Assert.Equal("default", value);
			Profile.WritePrivateProfileIntW("CONFIG", "Platform", 5, file);
			Profile.WritePrivateProfileIntW("Config", "New", 1, file);
			Profile.WritePrivateProfileIntW("Added", "K", 2, file);
			// Writing keeps the existing section's spelling and replaces the value in place. A new
			// key goes at the end of its section, and a new section goes at the end of the file.
			Assert.Equal(new[] { "[Config]", "Platform=5", "New=1", "[Other]", "Key=x", "[Added]", "K=2" }, File.ReadAllLines(file));
			// Writing into a folder that does not exist does not create the folder.
			Profile.WritePrivateProfileIntW("Config", "Platform", 1, Path.Combine(dir, "missing", "x.ini"));
			Assert.False(Directory.Exists(Path.Combine(dir, "missing")));
		}

		[Fact]
		public void MissingProjectFolderIsMadeOnlyAfterOK()
		{
			Lib lib = new Lib();
			string made = Path.Combine(dir, "made"), plain = Path.Combine(dir, "plain"), cancelled = Path.Combine(dir, "cancelled");
			// answer ticks or clears the default-files box of the create dialog, then presses OK.
			Func<bool, Func<Form, DialogResult>> answer = tick => form =>
			{
				((FormCreateDirectory)form).checkBoxMakeDefault.Checked = tick;
				return DialogResult.OK;
			};

			// With the box ticked the default graphic and tag files are made; with it cleared the
			// new folder stays empty.
			Assert.Single(Dialogs.Run(() => Assert.True(lib.CheckExistProjectDirectory(made)), answer(true)));
			Assert.True(File.Exists(Path.Combine(made, "graphic", "StartUp.MODX")));
			Assert.Equal("DI,DI_0000,Digital Input,", File.ReadAllLines(Path.Combine(made, "Tag", "Local.tagx"))[2]);
			Dialogs.Run(() => Assert.True(lib.CheckExistProjectDirectory(plain)), answer(false));
			Assert.Empty(Directory.GetFileSystemEntries(plain));
			// Cancel gives false and makes nothing, and a folder that already exists gives true
			// without any dialog.
			Dialogs.Run(() => Assert.False(lib.CheckExistProjectDirectory(cancelled)), DialogResult.Cancel);
			Assert.False(Directory.Exists(cancelled));
			Assert.Empty(Dialogs.Run(() => Assert.True(lib.CheckExistProjectDirectory(made))));
		}

		/// <summary>
		/// Backs the working project up through FormBackUp as the user would; gives the messages.
		/// </summary>
		static List<string> Backup(string target, bool project, bool program, bool registry, DialogResult reply = DialogResult.OK)
		{
			FormBackUp backup = new FormBackUp();
			backup.nPlatform = 2;
			// Skip(1) drops the backup form's own entry, leaving only the messages its OK click
			// raised.
			return Dialogs.Run(() => backup.ShowDialog(), form =>
			{
				// Message boxes raised by the OK click get reply. The backup form itself is filled
				// and OK is pressed, then Cancel closes it whatever happened.
				if (form != backup) return reply;
				Find<TextBox>(form, "textBoxTargetFilename").Text = target;
				Find<CheckBox>(form, "checkBoxProject").Checked = project;
				Find<CheckBox>(form, "checkBoxProgram").Checked = program;
				Find<CheckBox>(form, "checkBoxRegistry").Checked = registry;
				Find<Button>(form, "buttonOK").PerformClick();
				return DialogResult.Cancel;
			}).Skip(1).ToList();
		}

		static string Read(ZipFile zip, string name)
		{
			return new StreamReader(zip.GetInputStream(zip.GetEntry(name))).ReadToEnd();
		}

		[Fact]
		public void BackupHoldsTheCheckedParts()
		{
			TotalConfig.sDirWorkProject = MakeProject();
			string target = Path.Combine(dir, "backup", "line.zip");

			Assert.Equal(new[] { "O.K: Backup finished." }, Backup(target, true, true, true));

			using (ZipFile zip = new ZipFile(target))
			{
				Assert.NotNull(zip.GetEntry("Project/graphic/StartUp.MODX"));
				Assert.NotNull(zip.GetEntry("Program/" + Path.GetFileName(Application.ExecutablePath)));
				// The zip holds Project, Program, Registry and Config parts. The registry dump
				// starts at the program's registry tree, and the config lines give the config
				// file's title, both folders and the platform.
				string registry = Read(zip, "Registry/RegistryInfo.txt");
				Assert.StartsWith("BEGIN,Software\\AutoBase", registry);
				Assert.Contains("\t\t\tVALUE,System.String,Directory," + TotalConfig.sDirWorkProject + "\n", registry);
				Assert.Equal(string.Format("ProjectTitle,Line A\nProjectDirectory,{0}\nProgramDirectory,{1}\nProjectPlatform,2\n", TotalConfig.sDirWorkProject, Application.StartupPath), Read(zip, "Config/Config.txt"));
			}
		}

		[Fact]
		public void BackupStopsWithItsMessage()
		{
			TotalConfig.sDirWorkProject = MakeProject();
			string existing = Path.Combine(dir, "old.zip");
			File.WriteAllText(existing, "old");

			// Each call trips one check: nothing ticked, no file name, an existing file the user
			// will not overwrite, or a name longer than 260 characters.
			Assert.Equal(new[] { "Check Needed: CheckBox not checked." }, Backup(existing, false, false, false));
			Assert.Equal(new[] { "Input error: You must input the backup filename" }, Backup("", true, false, false));
			Assert.Equal(new[] { existing + ": File is already exist.\nOverwrite to file?" }, Backup(existing, true, false, false, DialogResult.No));
			Assert.Equal("old", File.ReadAllText(existing));
			Assert.Equal(new[] { "Input error: Up to 260 characters can be entered." }, Backup(new string('x', 261), true, false, false));
		}
	
		/// <summary>
		/// Writes a zip whose entries each hold the single byte 65. A name ending in / is a folder
		/// entry.
		/// </summary>
		string Zip(string name, params string[] entries)
		{
			string zip = Path.Combine(dir, name);
			using (ZipOutputStream stream = new ZipOutputStream(File.Create(zip)))
			{
				foreach (string entry in entries)
				{
					stream.PutNextEntry(new ZipEntry(entry));
					stream.WriteByte(65);
				}
			}
			return zip;
		}

		/// <summary>
		/// Builds a one-row list of title and folder, given to FormRestore as the existing
		/// projects.
		/// </summary>
		static ListView List(string title, string folder)
		{
			ListView list = new ListView();
			list.Items.Add(new ListViewItem(new[] { title, folder }));
			return list;
		}

		/// <summary>
		/// Chooses zip in FormRestore through its file dialog, lets set fill the dialog and clicks
		/// OK, answering Yes to every question; gives the messages.
		/// </summary>
		static List<string> Restore(FormRestore restore, string zip, Action<Form> set)
		{
			return Dialogs.Run(() => restore.ShowDialog(), form =>
			{
				// The file dialog's type is named DialogForm. Its focused box gets the zip path
				// and its accept button is clicked, while None leaves the dialog to close itself.
				if (form.GetType().Name == "DialogForm")
				{
					form.ActiveControl.Text = zip;
					((Button)form.AcceptButton).PerformClick();
					return DialogResult.None;
				}
				if (form != restore) return DialogResult.Yes;
				// The file dialog runs its own modal loop inside this click, so the watcher
				// answers it before the click returns.
				Find<Button>(form, "buttonFilename").PerformClick();
				set(form);
				Find<Button>(form, "buttonOK").PerformClick();
				// If the OK click set no result, a check refused it, so Cancel closes the form;
				// otherwise the form's own result stands. Skip(2) drops the entries for the
				// restore form and the file dialog.
				return form.DialogResult == DialogResult.None ? DialogResult.Cancel : DialogResult.None;
			}).Skip(2).ToList();
		}

		[Fact]
		public void RestoreBringsTheProjectAndRegistryBackUnderANewTitle()
		{
			TotalConfig.sDirWorkProject = MakeProject();
			string zip = Path.Combine(dir, "line.zip"), folder = Path.Combine(dir, "b");
			Backup(zip, true, false, true);
			// The backup holds only project and registry. The registry tree and project folder are
			// then removed so that the restore must bring them back.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\AutoBase");
			Directory.Delete(TotalConfig.sDirWorkProject, true);
			FormRestore restore = new FormRestore();
			restore.listParent = List("other", Path.Combine(dir, "other"));

			List<string> said = Restore(restore, zip, form =>
			{
				Assert.True(Find<CheckBox>(form, "checkBoxRestoreProject").Checked);
				// The program box is disabled because the zip holds no program part.
				Assert.False(Find<CheckBox>(form, "checkBoxRestoreProgram").Enabled);
				Find<CheckBox>(form, "checkBoxRestoreRegistry").Checked = true;
				Find<TextBox>(form, "textBoxProjectTitle").Text = "line b";
				Find<TextBox>(form, "textBoxDirProject").Text = folder;
			});

			Assert.Equal(new[] { "Restore: Restore Now?", "Registry Restore: Registry restore option is checked.\nAll Project Configuration will restore and overwrite.\nAre you sure you want to restore to registry?", "Restore O.K: Restore completed." }, said);
			Assert.True(restore.bAddFlag);
			Assert.Equal(("line b", folder, 2), (restore.projectAdd.title, restore.projectAdd.directory, restore.projectAdd.nPlatform));
			Assert.Equal("screen", File.ReadAllText(Path.Combine(folder, "graphic", "StartUp.MODX")));
			// The restored registry still names the old title and folder; only the returned
			// projectAdd carries the new title.
			Assert.Equal(TotalConfig.sDirWorkProject, Registry.CurrentUser.OpenSubKey(@"Software\AutoBase\ProjectList\line a").GetValue("Directory"));
		}

		[Fact]
		public void RestoreRefusesUsedNamesForeignZipsAndEntriesOutside()
		{
			// The foreign zip lacks Config/Config.txt. The other zip has an entry that climbs out
			// with .., a folder entry and a config entry.
			string foreign = Zip("foreign.zip", "Project/in.txt"), zip = Zip("made.zip", "Project/in.txt", "Project/../out.txt", "Project/sub/", "Config/Config.txt");
			string folder = Path.Combine(dir, "c");
			Action<Form> toFolder = form => Find<TextBox>(form, "textBoxDirProject").Text = folder;

			Assert.Equal(new[] { "Not Backup file: This file is not a Backuped file.", "Not checked: You must check the type to restore." },
				Restore(new FormRestore(), foreign, form => Assert.False(Find<CheckBox>(form, "checkBoxRestoreProject").Enabled)));
			FormRestore restore = new FormRestore();
			restore.listParent = List("line a", Path.Combine(dir, "other"));
			Assert.Equal("Title error: Same title is already exist.", Restore(restore, zip, form => { toFolder(form); Find<TextBox>(form, "textBoxProjectTitle").Text = "line a"; })[1]);
			restore = new FormRestore();
			restore.listParent = List("other", folder);
			Assert.Equal("Folder error: Same folder is already used by another project.", Restore(restore, zip, toFolder)[1]);
			// The folder check refuses before anything is written, so the folder is not made.
			Assert.False(Directory.Exists(folder));
			restore = new FormRestore();
			restore.listParent = List("other", Path.Combine(dir, "other"));
			Assert.Equal(new[] { "Restore: Restore Now?", "Restore O.K: Restore completed." }, Restore(restore, zip, toFolder));
			Assert.True(File.Exists(Path.Combine(folder, "in.txt")));
			Assert.True(Directory.Exists(Path.Combine(folder, "sub")));
			// Only the climbing entry is kept out: the file and folder under Project land in the
			// chosen folder, and nothing appears beside it.
			Assert.False(File.Exists(Path.Combine(dir, "out.txt")));
		}

		[Fact]
		public void ForFenbetoThePathsAreChosenNotTyped()
		{
			// With this OEM type the three path boxes are read-only and filled only through
			// choosers, while the title stays editable.
			TotalConfig.eOemType = EnumOemType.FENBETO;
			FormRestore restore = new FormRestore();

			Dialogs.Run(() => restore.ShowDialog(), form =>
			{
				foreach (string name in new[] { "textBoxFilename", "textBoxDirProgram", "textBoxDirProject" })
					Assert.True(Find<TextBox>(form, name).ReadOnly);
				Assert.False(Find<TextBox>(form, "textBoxProjectTitle").ReadOnly);
				return DialogResult.Cancel;
			});
		}
	}
}
