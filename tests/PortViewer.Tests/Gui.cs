using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PortViewer.Tests
{
	/// <summary>Drives the program's forms in this process, as a user would with the mouse.</summary>
	static class Gui
	{
		public static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift_JIS");

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>Raises a protected On… event method, as the control itself would.</summary>
		public static void Raise(Control control, string method, EventArgs args)
		{
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null,
				new Type[] { args.GetType() }, null).Invoke(control, new object[] { args });
		}

		public static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls) {
				yield return child;
				foreach (Control grandChild in All(child)) {
					yield return grandChild;
				}
			}
		}

		public static void Click(Control parent, string text)
		{
			All(parent).OfType<Button>().Single(b => b.Text == text).PerformClick();
		}

		public static void ClickMenu(Form form, string menu, string item)
		{
			ToolStripMenuItem top = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == menu);
			top.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
		}

		public static string[][] Rows(ListView list)
		{
			return list.Items.Cast<ListViewItem>()
				.Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
		}

		/// <summary>
		/// Runs the action while a timer answers the modal dialogs it opens, each step in turn; a
		/// step returns false for a form it does not handle. Fails if a step was never reached.
		/// </summary>
		public static void Answering(Action action, params Func<Form, bool>[] steps)
		{
			int next = 0;
			DateTime deadline = DateTime.Now.AddSeconds(20);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) {
					if (next < steps.Length && steps[next](form)) {
						next++;
					} else if (DateTime.Now > deadline) {
						form.Close();
					}
				}
			};
			timer.Start();
			try {
				action();
			} finally {
				timer.Stop();
				timer.Dispose();
			}
			Assert.Equal(steps.Length, next);
		}

		/// <summary>Types the path into the save dialog's file name and presses Save.</summary>
		public static Func<Form, bool> SaveAs(string path)
		{
			return form => {
				ComboBox name = All(form).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
				if (name == null) {
					return false;
				}
				name.Text = path;
				Click(form, "Save");
				return true;
			};
		}

		/// <summary>Presses the button on the dialog with this title.</summary>
		public static Func<Form, bool> Press(string title, string button)
		{
			return form => {
				if (form.Text != title) {
					return false;
				}
				Click(form, button);
				return true;
			};
		}

		public static string TempFile()
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
		}

		public static Process Start(string file, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			return Process.Start(info);
		}

		public static string Xdotool(string arguments)
		{
			return Run("xdotool", arguments);
		}

		static string Run(string file, string arguments)
		{
			using (Process p = Gui.Start(file, arguments)) {
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		/// <summary>The shown windows' ids.</summary>
		public static string[] Windows()
		{
			return Xdotool("search --onlyvisible --name .").Split('\n');
		}

		/// <summary>
		/// The first shown window, not among those given, whose title starts with the text; ""
		/// if none comes.
		/// </summary>
		public static string WaitForWindow(string title, params string[] before)
		{
			for (int i = 0; i < 60; i++) {
				string found = Windows().Except(before)
					.FirstOrDefault(w => Run("xprop", "-id " + w + " _NET_WM_NAME").Contains("= \"" + title));
				if (found != null) {
					return found;
				}
				Thread.Sleep(500);
			}
			return "";
		}
	}
}
