/*
 * Describes one TCP connection: the owner process from the base class, the local and remote
 * endpoints, and the connection state. StateString turns the state into a netstat-style label, and
 * ToString lays every field out as aligned text lines.
 */
using System;
using System.Net;
using System.Text;

namespace PortViewer.Net
{
	public class TcpInfo : PortInfo
	{
		#region フィールド
		private IPAddress ipaddrLocal = IPAddress.None;
		private IPAddress ipaddrRemote = IPAddress.None;
		private TcpState state;
		private int localPort;
		private int remotePort;
		#endregion

		#region プロパティ
		public TcpState State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
			}
		}
		public String StateString
		{
			get
			{
				String s = String.Empty;
				// Any state value not listed below yields UNKNOWN.
				switch (state)
				{
				case TcpState.MIB_TCP_STATE_CLOSED:
					s = "CLOSED";
					break;
				case TcpState.MIB_TCP_STATE_LISTEN:
					s = "LISTENING";
					break;
				case TcpState.MIB_TCP_STATE_SYN_SENT:
					s = "SYN_SENT";
					break;
				case TcpState.MIB_TCP_STATE_SYN_RCVD:
					s = "SYN_RECEIVED";
					break;
				case TcpState.MIB_TCP_STATE_ESTAB:
					s = "ESTABLISHED";
					break;
				case TcpState.MIB_TCP_STATE_FIN_WAIT1:
					s = "FIN_WAIT1";
					break;
				case TcpState.MIB_TCP_STATE_FIN_WAIT2:
					s = "FIN_WAIT2";
					break;
				case TcpState.MIB_TCP_STATE_CLOSE_WAIT:
					s = "CLOSE_WAIT";
					break;
				case TcpState.MIB_TCP_STATE_CLOSING:
					s = "CLOSING";
					break;
				case TcpState.MIB_TCP_STATE_LAST_ACK:
					s = "LAST_ACK";
					break;
				case TcpState.MIB_TCP_STATE_TIME_WAIT:
					s = "TIME_WAIT";
					break;
				case TcpState.MIB_TCP_STATE_DELETE_TCB:
					s = "DELETE_TCB";
					break;
				default:
					s = "UNKNOWN";
					break;
				}
				return s;
			}
		}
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
		public IPAddress RemoteAddress
		{
			get
			{
				return ipaddrRemote;
			}
			set
			{
				ipaddrRemote = value;
			}
		}
		public int RemotePort
		{
			get
			{
				return remotePort;
			}
			set
			{
				remotePort = value;
			}
		}
		#endregion

		#region ToString()
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Labels are padded so every value starts at the same column; each line ends with a
			// bare \n.
			sb.AppendFormat("Process ID:     {0}\n", ProcessId);
			sb.AppendFormat("Process Name:   {0}\n", ProcessName);
			sb.AppendFormat("Local Address:  {0}\n", LocalAddress.ToString());
			sb.AppendFormat("Local Port:     {0}\n", LocalPort.ToString());
			sb.AppendFormat("Remote Address: {0}\n", RemoteAddress.ToString());
			sb.AppendFormat("Remote Port:    {0}\n", RemotePort.ToString());
			// Shows the enum member name and then the label, e.g. MIB_TCP_STATE_ESTAB prints
			// "MIB_TCP_STATE_ESTAB ( ESTABLISHED )".
			sb.AppendFormat("State:          {0} ( {1} )\n", State.ToString(), StateString);
			return sb.ToString();
		}
		#endregion
	}
}
