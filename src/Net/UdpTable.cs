/*
 * Reads the system's IPv4 UDP table through the IP Helper API and turns each row into a UdpInfo
 * with its owning process id, local address and port. Two public methods fetch the table through
 * different native calls. Both pass the raw buffer to parseUdpTable and free their native memory
 * in finally blocks. Any exception is rethrown as a plain Exception carrying the original text,
 * and a nonzero native return code also ends in an exception after cleanup.
 */
using System;
using System.Collections;
using System.Net;
using System.Runtime.InteropServices;

namespace PortViewer.Net
{
	public class UdpTable
	{
		[DllImport("kernel32.dll")]
		static extern IntPtr GetProcessHeap();

		[DllImport("kernel32.dll")]
		static extern bool HeapFree(IntPtr hHeap, uint dwFlags, IntPtr lpMem);

		[DllImport("iphlpapi.dll")]
		private static extern uint AllocateAndGetUdpExTableFromStack(IntPtr ppUDPTable,bool bOrder,IntPtr hHeap,uint dwFlags,uint dwFamily);

		[DllImport("iphlpapi.dll")]
		private static extern uint GetExtendedUdpTable(IntPtr pUdpTable, ref int pdwSize, bool bOrder,
		                                               uint ulAf, UDP_TABLE_CLASS TableClass, uint reserved);

		/// <summary>
		/// Uses the older API, which allocates the table itself on the given heap and writes a
		/// pointer to it into the pointer-sized buffer. The table is freed from that heap once read.
		/// </summary>
		public IList AllocateAndGetUdpExTableFromStack()
		{
			IntPtr pUdpTable = IntPtr.Zero;
			try {
				IntPtr hHeap = GetProcessHeap();
				pUdpTable = Marshal.AllocHGlobal(IntPtr.Size);
				uint retval = AllocateAndGetUdpExTableFromStack(pUdpTable, true, hHeap, 0, SockAddr.AF_INET);
				if (retval == 0) {
					// Reads the table address out of the slot; parsing must finish before HeapFree
					// releases the table.
					IntPtr pTable = Marshal.ReadIntPtr(pUdpTable);
					IList result = parseUdpTable(pTable);
					HeapFree(hHeap, 0, pTable);
					return result;
				}
			} catch (Exception ex) {
				throw new Exception("AllocateAndGetUdpExTableFromStack() の実行に失敗しました。\r\n" + ex.ToString());
			} finally {
				if (pUdpTable != IntPtr.Zero) {
					Marshal.FreeHGlobal(pUdpTable);
				}
			}
			// Reached only when the native call returns nonzero; by then the finally block has
			// already freed the slot.
			throw new Exception("AllocateAndGetUdpExTableFromStack() の実行に失敗しました。");
		}

		public IList GetExtendedUdpTable()
		{
			IntPtr pUdpTable = IntPtr.Zero;
			int tableSize = 0;
			try {
				// Sizing call: with a null buffer, tableSize receives the number of bytes needed,
				// and the return code is ignored.
				GetExtendedUdpTable(IntPtr.Zero, ref tableSize, true, SockAddr.AF_INET, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0);
				pUdpTable = Marshal.AllocHGlobal(tableSize);
				// If the table grows between the two calls, this call can return a nonzero code,
				// which ends in the exception below.
				uint retval = GetExtendedUdpTable(pUdpTable, ref tableSize, true, SockAddr.AF_INET, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0);
				if (retval == 0) {
					// parseUdpTable copies every row into managed objects, so the buffer can be
					// freed in finally after returning.
					return parseUdpTable(pUdpTable);
				}
			} catch (Exception ex) {
				throw new Exception("GetExtendedUdpTable() の実行に失敗しました。\r\n" + ex.ToString());
			} finally {
				if (pUdpTable != IntPtr.Zero) {
					Marshal.FreeHGlobal(pUdpTable);
				}
			}
			throw new Exception("GetExtendedUdpTable() の実行に失敗しました。");
		}

		private IList parseUdpTable(IntPtr pUdpTable)
		{
			// The table starts with a 32-bit row count; the rows follow immediately, each the
			// marshalled size of MIB_UDPROWEX.
			int numEntries = Marshal.ReadInt32(pUdpTable);
			IntPtr pOwnEntry = new IntPtr(pUdpTable.ToInt64() + Marshal.SizeOf(typeof(UInt32)));
			IList result = new ArrayList();
			for (int i = 0; i < numEntries; i++) {
				MIB_UDPROWEX ownEntry = (MIB_UDPROWEX)Marshal.PtrToStructure(pOwnEntry, typeof(MIB_UDPROWEX));
				
				UdpInfo info = new UdpInfo();

				info.ProcessId = (int)ownEntry.dwProcessId;
				info.LocalAddress = new IPAddress(ownEntry.dwLocalAddr);
				// Swaps the two low bytes of the port field, e.g. 0x3500 becomes 0x35 | (0x00 <<
				// 8) = 0x0035 = 53.
				info.LocalPort = (((int)ownEntry.dwLocalPort & 0xFF00) >> 8) | (((int)ownEntry.dwLocalPort & 0xFF) << 8);
				
				result.Add(info);
				pOwnEntry = new IntPtr(pOwnEntry.ToInt64() + Marshal.SizeOf(typeof(MIB_UDPROWEX)));
			}
			return result;
		}
	}
}
