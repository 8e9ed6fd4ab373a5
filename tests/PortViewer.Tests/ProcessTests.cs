/*
 * Tests ProcessInfo and its window against a real process. Each test instance starts its own sleep
 * 60, and Dispose kills it if it is still running and waits so it is reaped. Filled reads it into
 * a ProcessInfo, Shown opens a ProcessInfoForm and returns its value column, and Terminate runs
 * Terminate from a fresh ProcessInfo and returns the code raised through TerminateEvent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PortViewer.Utilities;
using Xunit;

namespace PortViewer.Tests
{
	/// <summary>Process details and ending a process, through ProcessInfo and its window.</summary>
	public class ProcessTests : IDisposable
	{
		readonly Process sleeper = Process.Start("sleep", "60");

		public void Dispose()
		{
			if (!sleeper.HasExited) {
				sleeper.Kill();
			}
			sleeper.WaitForExit();
		}

		ProcessInfo Filled()
		{
			ProcessInfo info = new ProcessInfo();
			Assert.True(info.Fill(sleeper.Id.ToString()));
			return info;
		}

		/// <summary>The value column of the process window opened on this info.</summary>
		static string[] Shown(ProcessInfo info)
		{
			using (ProcessInfoForm form = new ProcessInfoForm(info)) {
				return Gui.Rows(Gui.Field<ListView>(form, "processListView")).Select(r => r[1]).ToArray();
			}
		}

		/// <summary>Ends the process as the window does, and returns the result it reports.</summary>
		static int Terminate(ProcessInfo info)
		{
			// Stays -1 if no event fires; the result is read right after Terminate returns, so the
			// event must be raised before then.
			int result = -1;
			ProcessInfo target = new ProcessInfo();
			target.TerminateEvent += value => result = value;
			target.Terminate(info);
			return result;
		}

		[Fact]
		public void FillReadsRunningProcessAndWindowShowsIt()
		{
			ProcessInfo info = Filled();
			Assert.Equal("sleep", info.Name);
			Assert.Equal(sleeper.Id.ToString(), info.ProcessId);
			// EndsWith allows the command and the path to begin with a directory.
			Assert.EndsWith("sleep 60", info.CommandLine);
			Assert.EndsWith("/sleep", info.ExecutablePath);
			string[] shown = Shown(info);
			Assert.Equal(11, shown.Length);
			DateTime started = DateTime.ParseExact(shown[2], "yyyy/MM/dd HH:mm:ss", null);
			// A start just now: within the last minute, with one second ahead allowed for
			// rounding.
			Assert.InRange(started, DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));
			Assert.Equal("1", shown[6]);
			Assert.DoesNotContain(Messages.PFUnknown, shown);
		}

		[Fact]
		public void FillOfMissingProcessClearsFieldsAndWindowShowsUnknown()
		{
			ProcessInfo info = Filled();
			// The fill before makes this a real check that a failed fill clears every field; null
			// and empty both join to "".
			Assert.False(info.Fill(int.MaxValue.ToString()));
			Assert.Equal("", info.Name + info.ProcessId + info.CreationDate + info.CommandLine + info.WorkingSetSize);
			Assert.Equal(Enumerable.Repeat(Messages.PFUnknown, 11), Shown(info));
		}

		[Fact]
		public void WindowConvertsSizesTimesAndDates()
		{
			ProcessInfo info = new ProcessInfo();
			// A CIM date with an offset of +540 minutes, expected at its own wall-clock time.
			info.CreationDate = "20100401123045.123456+540";
			info.PageFileUsage = "1536000";
			info.WorkingSetSize = "not a number";
			info.KernelModeTime = "156250";
			info.UserModeTime = "9999";
			string[] shown = Shown(info);
			Assert.Equal("2010/04/01 12:30:45", shown[2]);
			// Rows 7 to 10: 1536000 bytes / 1024 = 1500; a non-number shows empty; 156250 units of
			// 100 ns = 15.625 ms, shown as 15; 9999 units = 0.9999 ms, shown as 0.
			Assert.Equal(new[] { "1500", "", "15", "0" }, shown.Skip(7));
			info.CreationDate = "yesterday";
			Assert.Equal("", Shown(info)[2]);
		}

		[Fact]
		public void TerminateAsksFirstThenKillsProcessThatStays()
		{
			Assert.Equal(ProcessInfo.PROCESS_TERMINATED, Terminate(Filled()));
			Assert.True(sleeper.WaitForExit(5000));
			// The shell ignores SIGTERM and exec keeps that ignore in sleep, so only a kill ends
			// it; the loop waits until the exec has made the name "sleep".
			using (Process stubborn = Process.Start("sh", "-c \"trap '' TERM; exec sleep 60\"")) {
				ProcessInfo info = new ProcessInfo();
				while (!info.Fill(stubborn.Id.ToString()) || info.Name != "sleep") {
					Thread.Sleep(50);
				}
				Assert.Equal(ProcessInfo.PROCESS_KILLED, Terminate(info));
				Assert.True(stubborn.WaitForExit(5000));
			}
		}

		[Fact]
		public void TerminateRefusesProcessThatNoLongerMatches()
		{
			ProcessInfo info = Filled();
			// A different start time means the pid no longer names the filled process, so it must
			// be left running.
			info.CreationDate = "20000101000000.000000+000";
			Assert.Equal(ProcessInfo.FAILED_TO_TERMINATE, Terminate(info));
			Assert.False(sleeper.HasExited);
		}

		[Fact]
		public void TerminateOfEndedProcessSaysSo()
		{
			ProcessInfo info = Filled();
			sleeper.Kill();
			sleeper.WaitForExit();
			// Either code is accepted once the process is gone; an empty ProcessInfo gives
			// NO_PROCESS_FOUND.
			Assert.Contains(Terminate(info), new[] { ProcessInfo.NO_PROCESS_FOUND, ProcessInfo.PROCESS_NOT_RUNNING });
			Assert.Equal(ProcessInfo.NO_PROCESS_FOUND, Terminate(new ProcessInfo()));
		}

		[Fact]
		public void WindowKillAnsweredNoLeavesProcessAndYesEndsItReportingOnTheWindowsThread()
		{
			using (ProcessInfoForm form = new ProcessInfoForm(Filled())) {
				form.Show();
				Gui.Answering(() => Gui.Click(form, Messages.PFKillProcess), Gui.Press(Messages.ConfirmDialogTitle, "No"));
				// Still running after half a second.
				Assert.False(sleeper.WaitForExit(500));
				bool reported = false;
				Gui.Answering(() => {
					Gui.Click(form, Messages.PFKillProcess);
					// The result comes from a worker thread; the window's thread keeps running meanwhile.
					for (DateTime end = DateTime.Now.AddSeconds(20); !reported && DateTime.Now < end; Thread.Sleep(10)) {
						Application.DoEvents();
					}
				}, Gui.Press(Messages.ConfirmDialogTitle, "Yes"), dialog => {
					// A dialog shown from the worker thread would belong to that thread.
					if (dialog.Text != Messages.ResultDialogTitle || dialog.InvokeRequired) {
						return false;
					}
					Gui.Click(dialog, "OK");
					// Marks the report seen, which ends the pumping loop above.
					return reported = true;
				});
				// The kill button is enabled again afterwards.
				Assert.True(Gui.Field<Button>(form, "killButton").Enabled);
			}
			Assert.True(sleeper.WaitForExit(5000));
		}

		[Fact]
		public void WindowExportsListAsShiftJisAndCopiesSelectedRows()
		{
			string path = Gui.TempFile();
			using (ProcessInfoForm form = new ProcessInfoForm(Filled())) {
				form.Show();
				ListView list = Gui.Field<ListView>(form, "processListView");
				Gui.Answering(() => Gui.Click(form, Messages.PFExportAction),
					Gui.SaveAs(path), Gui.Press(Messages.ResultDialogTitle, "OK"));
				string[] lines = File.ReadAllLines(path, Gui.ShiftJis);
				File.Delete(path);
				// A header row, then each list row joined by commas, with the process name first.
				Assert.Equal(Messages.PFKey + "," + Messages.PFValue, lines[0]);
				Assert.Equal(Gui.Rows(list).Select(r => string.Join(",", r)), lines.Skip(1));
				Assert.Equal(Messages.PFProcessName + ",sleep", lines[1]);

				list.Items[1].Selected = true;
				list.Items[2].Selected = true;
				// Ctrl+C on the list copies both selected rows, tab-joined and CRLF-ended.
				Gui.Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));
				Assert.Equal(string.Join("\t", Gui.Rows(list)[1]) + "\r\n" + string.Join("\t", Gui.Rows(list)[2]) + "\r\n",
					Clipboard.GetText());
			}
		}
	}
}
