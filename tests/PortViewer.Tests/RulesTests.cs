using System.IO;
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
			Assert.Equal("SYN_RECEIVED", info.StateString);
			info.State = TcpState.MIB_TCP_STATE_TIME_WAIT;
			Assert.Equal("TIME_WAIT", info.StateString);
		}

		[Fact]
		public void CsvLinesJoinCellsWithCommasAndNullWritesNothing()
		{
			using (StreamWriter writer = new StreamWriter(new MemoryStream())) {
				Util.WriteStrings(writer, null);
				Util.WriteList(writer, null);
				writer.Flush();
				Assert.Equal(0, writer.BaseStream.Length);
			}
			ListView list = new ListView();
			list.Items.Add(new ListViewItem(new[] { "a", "1" }));
			list.Items.Add(new ListViewItem(new[] { "b", "{0}" }));
			MemoryStream stream = new MemoryStream();
			using (StreamWriter writer = new StreamWriter(stream)) {
				Util.WriteStrings(writer, new[] { "key", "value" });
				Util.WriteList(writer, list);
			}
			Assert.Equal("key,value\r\na,1\r\nb,{0}\r\n".Replace("\r\n", System.Environment.NewLine),
				System.Text.Encoding.UTF8.GetString(stream.ToArray()));
		}
	}
}
