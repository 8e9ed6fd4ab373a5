/*
 * Describes one UDP endpoint: the owner process from the base class plus the local address and
 * port, with no remote side or state.
 */
using System;
using System.Net;
using System.Text;

namespace PortViewer.Net
{
	public class UdpInfo : PortInfo
	{
		#region フィールド
		private IPAddress ipaddrLocal = IPAddress.None;
		private int localPort;
		#endregion

		#region プロパティ
		public IPAddress LocalAddress
		{
			get
			{
				return ipaddrLocal;
			}
			set
			{
				ipaddrLocal = value;
			}
		}
		public int LocalPort
		{
			get
			{
				return localPort;
			}
			set
			{
				localPort = value;
			}
		}
		#endregion

		#region ToString()
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Labels are padded so values line up in one column, one \n-terminated line per field.
			sb.AppendFormat("Process ID:    {0}\n", ProcessId);
			sb.AppendFormat("Process Name:  {0}\n", ProcessName);
			sb.AppendFormat("Local Address: {0}\n", LocalAddress.ToString());
			sb.AppendFormat("Local Port:    {0}\n", LocalPort.ToString());
			return sb.ToString();
		}
		#endregion
	}
}
