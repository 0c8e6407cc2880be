/*
 * Runs a project list window over Lib's project block, loaded at start. Every change is saved and
 * the list is then rebuilt in block order, so row indices always match projectBlock positions. New
 * takes a folder from FormDirectorySelect, Backup hands the selected project to FormBackUp through
 * the static working-project path, and Restore adds whatever FormRestore hands back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AutoLibLocal;
using NetTools;
using ProjectSelect;

namespace ProjectList
{
	/// <summary>
	/// Does the project list program's part: lists the projects and makes, backs up and restores
	/// them through the ProjectSelect dialogs.
	/// </summary>
	class FormProjectList : Form
	{
		Lib lib = new Lib();
		ListView listProject = new ListView();

		FormProjectList()
		{
			Text = "Projects";
			ClientSize = new Size(560, 300);
			listProject.Bounds = new Rectangle(8, 8, 544, 248);
			listProject.View = View.Details;
			listProject.FullRowSelect = true;
			listProject.Columns.Add("Title", 150);
			listProject.Columns.Add("Folder", 250);
			listProject.Columns.Add("Last Used", 130);
			Controls.Add(listProject);
			AddButton("New", 8, New_Click);
			AddButton("Backup", 96, Backup_Click);
			AddButton("Restore", 184, Restore_Click);

			lib.LoadProjectListFile();
			FillList();
		}

		void AddButton(string text, int x, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.Bounds = new Rectangle(x, 264, 80, 26);
			button.Click += click;
			Controls.Add(button);
		}

		void FillList()
		{
			listProject.Items.Clear();
			foreach (PROJECT_STRUCT p in lib.projectBlock)
				listProject.Items.Add(new ListViewItem(new string[] { p.title, p.directory, p.used_date }));
		}

		void New_Click(object sender, EventArgs e)
		{
			FormDirectorySelect dirSelect = new FormDirectorySelect();
			dirSelect.Text = "New project folder";
			// CheckExistProjectDirectory may ask to create a missing folder; refusing there, or
			// pressing Cancel here, adds nothing.
			if (dirSelect.ShowDialog(this) != DialogResult.OK || !lib.CheckExistProjectDirectory(dirSelect.FileName))
				return;

			PROJECT_STRUCT p = new PROJECT_STRUCT();
			// Trailing separators are trimmed so that GetFileName gives the last folder name:
			// C:\p\line\ becomes C:\p\line, with the title line.
			p.directory = dirSelect.FileName.TrimEnd('/', '\\');
			p.title = Path.GetFileName(p.directory);
			lib.projectBlock.Add(p);
			lib.SaveProjectListFile();
			FillList();
		}

		void Backup_Click(object sender, EventArgs e)
		{
			if (listProject.SelectedIndices.Count == 0) return;

			PROJECT_STRUCT p = (PROJECT_STRUCT)lib.projectBlock[listProject.SelectedIndices[0]];
			// The static working-project path is set before the backup dialog is made, as the
			// tests also do before backing up.
			TotalConfig.sDirWorkProject = p.directory;
			FormBackUp form = new FormBackUp();
			form.nPlatform = p.nPlatform;
			form.ShowDialog(this);
		}

		void Restore_Click(object sender, EventArgs e)
		{
			FormRestore form = new FormRestore();
			// The restore dialog gets the list so it can refuse a title or folder that is already
			// listed.
			form.listParent = listProject;
			if (form.ShowDialog(this) == DialogResult.OK && form.bAddFlag)
			{
				lib.projectBlock.Add(form.projectAdd);
				lib.SaveProjectListFile();
				FillList();
			}
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new FormProjectList());
		}
	}
}
