/*
 * Declares managed mirrors of the Windows IP Helper enumerations and row structures for reading
 * TCP and UDP endpoint tables together with the owning process IDs. The enum members stay in their
 * declared order because their zero-based values are the numbers the native API expects. Each
 * struct uses sequential layout, so its fields line up with the native row when marshalled.
 */
using System.Runtime.InteropServices;

namespace PortViewer.Net
{
	/// <summary>TCP テーブル取得用列挙型</summary>
	public enum TCP_TABLE_CLASS
	{
		TCP_TABLE_BASIC_LISTENER,
		TCP_TABLE_BASIC_CONNECTIONS,
		TCP_TABLE_BASIC_ALL, 
		TCP_TABLE_OWNER_PID_LISTENER,
		TCP_TABLE_OWNER_PID_CONNECTIONS,
		/// <summary>
		/// Value 5: rows come back as MIB_TCPROW_OWNER_PID and include both listening and connected
		/// endpoints.
		/// </summary>
		TCP_TABLE_OWNER_PID_ALL,
		TCP_TABLE_OWNER_MODULE_LISTENER,
		TCP_TABLE_OWNER_MODULE_CONNECTIONS,
		TCP_TABLE_OWNER_MODULE_ALL
	}

	/// <summary>UDP テーブル取得用列挙型</summary>
	public enum UDP_TABLE_CLASS
	{
		UDP_TABLE_BASIC,
		/// <summary>
		/// Value 1: rows come back as MIB_UDPROW_OWNER_PID.
		/// </summary>
		UDP_TABLE_OWNER_PID,
		UDP_TABLE_OWNER_MODULE
	}

	/// <summary>TCP ポートの状態</summary>
	public enum TcpState
	{
		/// <summary>
		/// Zero is not a native state value; it is the default of an unset field.
		/// </summary>
		None = 0,
		MIB_TCP_STATE_CLOSED = 1,
		MIB_TCP_STATE_LISTEN = 2,
		MIB_TCP_STATE_SYN_SENT = 3,
		MIB_TCP_STATE_SYN_RCVD = 4,
		MIB_TCP_STATE_ESTAB = 5,
		MIB_TCP_STATE_FIN_WAIT1 = 6,
		MIB_TCP_STATE_FIN_WAIT2 = 7,
		MIB_TCP_STATE_CLOSE_WAIT = 8,
		MIB_TCP_STATE_CLOSING = 9,
		MIB_TCP_STATE_LAST_ACK = 10,
		MIB_TCP_STATE_TIME_WAIT = 11,
		MIB_TCP_STATE_DELETE_TCB = 12
	}

	//--- Windows API で使用する構造体 ---

	#region TCPポート使用状況取得用の構造体

	[StructLayout(LayoutKind.Sequential)]
	public struct MIB_TCPROW_OWNER_PID
	{
		public TcpState dwState;
		public uint dwLocalAddr;
		/// <summary>
		/// Native rows hold the port in network byte order in the low 16 bits; for example, port 80
		/// is read as 0x5000 on a little-endian machine.
		/// </summary>
		public uint dwLocalPort;
		public uint dwRemoteAddress;
		public uint dwRemotePort;
		public uint dwProcessId;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct MIB_TCPROWEX
	{
		public TcpState dwState;
		public uint dwLocalAddr;
		public uint dwLocalPort;
		public uint dwRemoteAddress;
		public uint dwRemotePort;
		public uint dwProcessId;
	};

	#endregion

	#region UDPポート使用状況取得用の構造体

	[StructLayout(LayoutKind.Sequential)]
	public struct MIB_UDPROW_OWNER_PID
	{
		public uint dwLocalAddr;
		public uint dwLocalPort;
		public uint dwProcessId;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct MIB_UDPROWEX
	{
		public uint dwLocalAddr;
		public uint dwLocalPort;
		public uint dwProcessId;
	}

	#endregion
}
