/*
 * Tests rules the lists rest on: netstat-style TCP state names, memory use of the fallback table
 * reads, and the CSV writers' output, each on objects built in the test.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using PortViewer.Net;
using PortViewer.Utilities;
using Xunit;

namespace PortViewer.Tests
{
	/// <summary>The rules the lists and their CSV files rest on.</summary>
	public class RulesTests
	{
		[Fact]
		public void StateNamesFollowNetstat()
		{
			TcpInfo info = new TcpInfo();
			Assert.Equal("UNKNOWN", info.StateString);
			info.State = TcpState.MIB_TCP_STATE_SYN_RCVD;
			// SYN_RCVD is written SYN_RECEIVED, as netstat shows it.
			Assert.Equal("SYN_RECEIVED", info.StateString);
			info.State = TcpState.MIB_TCP_STATE_TIME_WAIT;
			Assert.Equal("TIME_WAIT", info.StateString);
		}

		/// <summary>The older table calls, tried when the extended ones fail, free what the API allocates.</summary>
		[Fact]
		public void FallbackTablesAreFreedOnceRead()
		{
			// 200 listeners and 300 UDP sockets make each table large, and the Count checks
			// confirm they are in it.
			List<TcpListener> listeners = Enumerable.Range(0, 200).Select(i => new TcpListener(IPAddress.Loopback, 0)).ToList();
			listeners.ForEach(l => l.Start());
			List<UdpClient> sockets = Enumerable.Range(0, 300).Select(i => new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))).ToList();
			try {
				Process self = Process.GetCurrentProcess();
				long grown = 0;
				// The first round only warms up; the second measures.
				for (int round = 0; round < 2; round++) {
					self.Refresh();
					long before = self.WorkingSet64;
					for (int i = 0; i < 100; i++) {
						Assert.True(new TcpTable().AllocateAndGetTcpExTableFromStack().Count >= 200);
						Assert.True(new UdpTable().AllocateAndGetUdpExTableFromStack().Count >= 300);
					}
					// Collecting first leaves unmanaged memory as the main source of the growth
					// measured.
					System.GC.Collect();
					self.Refresh();
					grown = self.WorkingSet64 - before;
				}
				// Tables left unfreed would hold some 800 kB here.
				Assert.InRange(grown, long.MinValue, 200 * 1024);
			} finally {
				listeners.ForEach(l => l.Stop());
				sockets.ForEach(s => s.Close());
			}
		}

		[Fact]
		public void CsvLinesJoinCellsWithCommasAndNullWritesNothing()
		{
			using (StreamWriter writer = new StreamWriter(new MemoryStream())) {
				// Null for either writer must write nothing, not even a line end.
				Util.WriteStrings(writer, null);
				Util.WriteList(writer, null);
				writer.Flush();
				Assert.Equal(0, writer.BaseStream.Length);
			}
			ListView list = new ListView();
			list.Items.Add(new ListViewItem(new[] { "a", "1" }));
			// A brace pattern must be written as it stands.
			list.Items.Add(new ListViewItem(new[] { "b", "{0}" }));
			MemoryStream stream = new MemoryStream();
			using (StreamWriter writer = new StreamWriter(stream)) {
				Util.WriteStrings(writer, new[] { "key", "value" });
				Util.WriteList(writer, list);
			}
			// Line ends follow Environment.NewLine; the default StreamWriter encoding writes no
			// byte order mark, and ToArray still works after the writer closes the stream.
			Assert.Equal("key,value\r\na,1\r\nb,{0}\r\n".Replace("\r\n", System.Environment.NewLine),
				System.Text.Encoding.UTF8.GetString(stream.ToArray()));
		}
	}
}
