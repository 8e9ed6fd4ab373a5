using System;

namespace PortViewer.Net
{
	public class SockAddr
	{
		/// <summary>
		/// Values of the Winsock address-family constants. Only AF_INET is used here, so the tables
		/// list IPv4 entries only.
		/// </summary>
		public const int AF_INET = 2;   // internetwork: UDP, TCP, etc.
		public const int AF_INET6 = 23; // Internetwork Version 6
	}
}
