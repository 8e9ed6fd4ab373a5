/*
 * Tests the main window on this machine's live port tables. Each test gets a new instance: the
 * constructor opens a loopback TCP listener and a UDP socket on ports the system picks, then shows
 * a ListForm, and Dispose closes all three. Tests read the private list views by reflection, click
 * controls by their Messages text, and compare rows cell by cell.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PortViewer.Net;
using Xunit;

namespace PortViewer.Tests
{
	/// <summary>The main window's jobs, on this machine's real port tables.</summary>
	public class ListFormTests : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port; Port reads it back once Start has run.
		/// </summary>
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		readonly string pid = Process.GetCurrentProcess().Id.ToString();
		readonly ListForm form;

		public ListFormTests()
		{
			// Started before the form exists, since the first test expects this listener without a
			// refresh.
			listener.Start();
			form = new ListForm();
			// A failure dialog at start is closed after Answering's deadline, and the test fails.
			Gui.Answering(() => { form.Show(); Application.DoEvents(); });
		}

		public void Dispose()
		{
			form.Dispose();
			listener.Stop();
			udp.Close();
		}

		ListView Tcp { get { return Gui.Field<ListView>(form, "tcpListView"); } }
		ListView Udp { get { return Gui.Field<ListView>(form, "udpListView"); } }

		static string Port(TcpListener l) { return ((IPEndPoint)l.LocalEndpoint).Port.ToString(); }

		[Fact]
		public void StartListsOwnListenerAndUdpSocketWithProcess()
		{
			string name = Process.GetCurrentProcess().ProcessName;
			string udpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port.ToString();
			Assert.Contains(new[] { name, pid, "127.0.0.1", Port(listener), "0.0.0.0", "0", "LISTENING" }, Gui.Rows(Tcp));
			Assert.Contains(new[] { name, pid, "127.0.0.1", udpPort, "-", "-", "-" }, Gui.Rows(Udp));
		}

		[Fact]
		public void RefreshShowsNewSocketAndDropsClosedOne()
		{
			TcpListener later = new TcpListener(IPAddress.Loopback, 0);
			later.Start();
			// Opening one listener and stopping the other before a single refresh checks that the
			// refresh both adds and drops rows.
			string laterPort = Port(later), closedPort = Port(listener);
			listener.Stop();
			Gui.Click(form, Messages.LFUpdateAction);
			// Matching the pid too keeps other processes' rows with the same port from counting.
			Assert.Contains(Gui.Rows(Tcp), r => r[3] == laterPort && r[1] == pid);
			Assert.DoesNotContain(Gui.Rows(Tcp), r => r[3] == closedPort && r[1] == pid);
			later.Stop();
			// The View menu item must refresh as well, dropping the stopped listener.
			Gui.ClickMenu(form, Messages.MNViewMenu, Messages.MNRenewItem);
			Assert.DoesNotContain(Gui.Rows(Tcp), r => r[3] == laterPort && r[1] == pid);
		}

		[Fact]
		public void HeaderClickSortsByThatColumn()
		{
			// The list comes up sorted by local port, as numbers.
			int[] ports = Gui.Rows(Tcp).Select(r => int.Parse(r[3])).ToArray();
			Assert.Equal(ports.OrderBy(p => p), ports);
			Gui.Raise(Tcp, "OnColumnClick", new ColumnClickEventArgs(6));
			string[] states = Gui.Rows(Tcp).Select(r => r[6]).ToArray();
			Assert.Equal(states.OrderBy(s => s, StringComparer.CurrentCulture), states);
		}

		[Fact]
		public void NameLookupLeavesNameEmptyWhenOwnerHasExited()
		{
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			foreach (PortInfo row in new PortInfo[] { new TcpInfo(), new UdpInfo() }) {
				string kind = row is TcpInfo ? "Tcp" : "Udp";
				// int.MaxValue is taken as a pid with no process; the lookup must leave
				// ProcessName empty, since an exception would come through Invoke and fail the
				// test.
				row.ProcessId = int.MaxValue;
				typeof(ListForm).GetField(kind.ToLower() + "InfoList", flags).SetValue(form, new ArrayList { row });
				typeof(ListForm).GetMethod("SetProcessNameOf" + kind + "Info", flags).Invoke(form, null);
				Assert.Equal("", row.ProcessName);
			}
		}

		static ListViewItem Row(params string[] cells)
		{
			ListViewItem item = new ListViewItem(cells[0]);
			foreach (string cell in cells.Skip(1)) {
				item.SubItems.Add(cell);
			}
			return item;
		}

		[Fact]
		public void ComparerOrdersNumbersAsNumbersTextAsTextAndBreaksTies()
		{
			// The comparer is held across the header clicks below, so a click must change the
			// column this same object sorts by.
			var compare = Tcp.ListViewItemSorter as System.Collections.IComparer;
			ListViewItem http = Row("b", "10", "1.1.1.1", "80", "0.0.0.0", "0", "LISTENING");
			ListViewItem https = Row("a", "9", "1.1.1.1", "443", "0.0.0.0", "0", "LISTENING");
			// Local port sorts first, as numbers: 80 comes before 443, though "80" follows "443"
			// as text.
			Assert.True(compare.Compare(http, https) < 0);
			Gui.Raise(Tcp, "OnColumnClick", new ColumnClickEventArgs(0));
			Assert.True(compare.Compare(https, http) < 0);
			// Pid as a number: 9 comes before 10.
			Gui.Raise(Tcp, "OnColumnClick", new ColumnClickEventArgs(1));
			Assert.True(compare.Compare(https, http) < 0);
			// Equal in the chosen column: the other columns decide, from the left.
			Gui.Raise(Tcp, "OnColumnClick", new ColumnClickEventArgs(6));
			Assert.True(compare.Compare(https, http) < 0);
			ListViewItem second = Row("a", "9", "1.1.1.1", "443", "0.0.0.0", "0", "LISTENING");
			Assert.Equal(0, compare.Compare(https, second));
			// UDP rows hold "-" in the numeric remote port column, and compare as equal there.
			var udpCompare = Udp.ListViewItemSorter as System.Collections.IComparer;
			Gui.Raise(Udp, "OnColumnClick", new ColumnClickEventArgs(5));
			// Remote port "-" ties, so local port decides numerically: 53 is after 9, a positive
			// result.
			Assert.True(udpCompare.Compare(Row("x", "1", "1.1.1.1", "53", "-", "-", "-"), Row("x", "1", "1.1.1.1", "9", "-", "-", "-")) > 0);
		}

		[Fact]
		public void ExportWritesBothListsAsShiftJisAndCancelWritesNothing()
		{
			string path = Gui.TempFile();
			Gui.Answering(() => Gui.Click(form, Messages.LFExportAction), Gui.Press(Messages.SaveTitle, "Cancel"));
			Assert.False(File.Exists(path));
			Gui.Answering(() => Gui.ClickMenu(form, Messages.MNFileMenu, Messages.MNExportItem),
				Gui.SaveAs(path), Gui.Press(Messages.ResultDialogTitle, "OK"));
			string[] lines = File.ReadAllLines(path, Gui.ShiftJis);
			File.Delete(path);
			string header = string.Join(",", Messages.LFProcessName, Messages.LFProcessId, Messages.LFLocalAddr,
				Messages.LFLocalPort, Messages.LFRemoteAddr, Messages.LFRemotePort, Messages.LFPortState);
			int udpTitle = Array.IndexOf(lines, Messages.LFUdpListViewTitle);
			Assert.Equal(new[] { Messages.LFTcpListViewTitle, header }, lines.Take(2));
			// TCP title, header and TCP rows, then UDP title, header and UDP rows; each row is the
			// list's cells joined by commas.
			Assert.Equal(Gui.Rows(Tcp).Select(r => string.Join(",", r)), lines.Skip(2).Take(udpTitle - 2));
			Assert.Equal(header, lines[udpTitle + 1]);
			Assert.Equal(Gui.Rows(Udp).Select(r => string.Join(",", r)), lines.Skip(udpTitle + 2));
		}

		[Fact]
		public void CopyPutsFocusedListsSelectedRowsOnClipboard()
		{
			Tcp.Items[0].Selected = true;
			// A brace pattern checks that copied cells keep their text as it stands.
			Tcp.Items[0].SubItems[0].Text = "{0}";
			// Copy acts on the focused list, so focus is set first.
			Tcp.Focus();
			Application.DoEvents();
			// A failed copy shows a dialog; Answering closes it after its deadline.
			Gui.Answering(() => Gui.ClickMenu(form, Messages.MNEditMenu, Messages.MNCopyItem));
			Assert.Equal(string.Join("\t", Gui.Rows(Tcp)[0]) + "\r\n", Clipboard.GetText());
		}

		[Fact]
		public void AboutShowsVersionAndLicenseTabs()
		{
			string[] tabs = null;
			Gui.Answering(() => Gui.ClickMenu(form, Messages.MNHelpMenu, Messages.MNAboutItem), dialog => {
				tabs = Gui.All(dialog).OfType<TabPage>().Select(t => t.Text).ToArray();
				Gui.Click(dialog, Messages.CloseAction);
				return true;
			});
			Assert.Equal(new[] { Messages.AFVersionTabTitle, Messages.AFLicenseTabTitle }, tabs);
		}
	}
}
