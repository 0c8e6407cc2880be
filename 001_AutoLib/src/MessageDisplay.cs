using System.Windows.Forms;

namespace DialogCommon
{
	/// <summary>
	/// Shows a message in a window that does not stop the caller.
	/// </summary>
	public class MessageDisplay
	{
		public static void Show(string title, string format, params object[] args)
		{
			Form form = new Form();
			Label label = new Label();

			label.Dock = DockStyle.Fill;
			label.Text = string.Format(format, args);
			form.Text = title;
			form.ClientSize = new System.Drawing.Size(400, 80);
			form.Controls.Add(label);
			form.Show();
		}
	}
}
