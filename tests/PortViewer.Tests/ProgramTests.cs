using System.Diagnostics;
using System.Threading;
using Xunit;

namespace PortViewer.Tests
{
	/// <summary>The program run as a user runs it, on this display, driven with xdotool.</summary>
	public class ProgramTests
	{
		readonly string exe = "\"" + typeof(ListForm).Assembly.Location + "\"";

		string window;
		string[] before;

		/// <summary>Starts the program and waits until its window is up, focused and ready.</summary>
		Process Start(string file, string arguments)
		{
			// Only this run's windows count; one of a program run before may still be closing.
			before = Gui.Windows();
			Process app = Gui.Start(file, arguments);
			window = Gui.WaitForWindow(Messages.LFTitle, before);
			Gui.Xdotool("windowfocus " + window);
			Thread.Sleep(1000);
			return app;
		}

		/// <summary>Whether the program ends within 10 s; it is killed if not.</summary>
		static bool Ended(Process app)
		{
			bool ended = app.WaitForExit(10000);
			if (!ended) {
				app.Kill();
			}
			return ended;
		}

		[Fact]
		public void ExitMenuAndCloseButtonEndTheProgram()
		{
			using (Process app = Start("mono", exe)) {
				// Keys sent while the window still settles can be lost, so the menu is tried again.
				for (int i = 0; i < 5 && !app.WaitForExit(2000); i++) {
					Gui.Xdotool("windowfocus " + window + " key alt+f");
					Thread.Sleep(500);
					Gui.Xdotool("key x");
				}
				Assert.True(Ended(app));
			}
			using (Process app = Start("mono", exe)) {
				Gui.Xdotool("mousemove --window " + Gui.WaitForWindow(Messages.CloseAction, before) + " 10 10 click 1");
				Assert.True(Ended(app));
			}
		}

		/// <summary>
		/// Runs the program where /proc holds only processes, so the port tables cannot be read:
		/// its failure dialog shows at start and again on refresh. Needs root, as CI has.
		/// </summary>
		[Fact]
		public void UnreadableTablesShowFailureDialogAtStartAndOnRefresh()
		{
			before = Gui.Windows();
			using (Process app = Gui.Start("unshare", "--kill-child -m -p -f sh -c 'mount -t proc -o subset=pid proc /proc && exec mono " + exe + "'")) {
				try {
					string dialog = Gui.WaitForWindow(Messages.ErrorDialogTitle, before);
					Assert.NotEqual("", dialog);
					Gui.Xdotool("windowfocus " + dialog + " key Return");
					Thread.Sleep(1000);
					Gui.Xdotool("windowfocus " + Gui.WaitForWindow(Messages.LFTitle, before));
					Gui.Xdotool("mousemove --window " + Gui.WaitForWindow(Messages.LFUpdateAction, before) + " 10 10 click 1");
					Assert.NotEqual("", Gui.WaitForWindow(Messages.ErrorDialogTitle, before));
				} finally {
					app.Kill();
				}
			}
		}
	}
}
