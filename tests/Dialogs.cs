/*
 * Drives code that opens modal windows from a test. The call runs on the test thread while a
 * watcher thread polls the open forms every 50 ms, and each new visible form is answered once, on
 * its own UI thread. A result closes the form; None leaves it open for the answer to drive. The
 * first exception thrown by an answer is rethrown after the call ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Answers the modal windows that a call opens, as the user would, and keeps what each said
	/// ("title: message").
	/// </summary>
	static class Dialogs
	{
		public static List<string> Run(Action call, DialogResult result = DialogResult.OK)
		{
			return Run(call, form => result);
		}

		public static List<string> Run(Action call, Func<Form, DialogResult> answer, bool modalOnly = true)
		{
			List<string> said = new List<string>();
			HashSet<Form> seen = new HashSet<Form>();
			bool done = false;
			Exception error = null;
			Thread watcher = new Thread(() =>
			{
				while (!Volatile.Read(ref done))
				{
					Form[] forms;
					// Forms that open or close meanwhile can make the enumeration throw, so the
					// loop simply polls again.
					try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
					catch (InvalidOperationException) { continue; }
					foreach (Form form in forms.Where(f => (f.Modal || !modalOnly) && f.Visible && f.IsHandleCreated && seen.Add(f)))
					{
						form.BeginInvoke((Action)(() =>
						{
							if (form.IsDisposed || !form.Visible) return;
							// A form without a private msgbox_text field gives an empty message
							// part.
							FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
							lock (said) said.Add(form.Text + ": " + (text == null ? "" : text.GetValue(form)));
							DialogResult result;
							try { result = answer(form); }
							catch (Exception e) { error = error ?? e; result = DialogResult.Abort; }
							if (result != DialogResult.None) form.DialogResult = result;
						}));
					}
					Thread.Sleep(50);
				}
			});
			watcher.Start();
			try { call(); }
			finally { Volatile.Write(ref done, true); watcher.Join(); }
			if (error != null) throw error;
			return said;
		}
	}
}
