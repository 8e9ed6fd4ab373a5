using System;
using System.Collections;
using System.Net;
using System.Runtime.InteropServices;

namespace PortViewer.Net
{
	/// <summary>
	/// iphlpapi の TCP テーブル取得 API をラップするクラスです。
	/// </summary>
	public class TcpTable {

		/// <summary>
		/// Only IPv4 tables are requested, so IPv6 endpoints do not appear.
		/// </summary>
		const uint AF_INET = 2;		// IPv4 のアドレス ファミリ。
		const uint NO_ERROR = 0;	// API の成功を表す戻り値。

		/// <summary>
		/// AllocateAndGetTcpExTableFromStack() を使用して接続ポートの一覧を取得します。
		/// </summary>
		/// <returns>PortViewer.Net.TcpInfo オブジェクトのコレクションです。</returns>
		public IList AllocateAndGetTcpExTableFromStack() {
			IntPtr pTcpTable = IntPtr.Zero;
			try {
				IntPtr heap = GetProcessHeap();
				pTcpTable = Marshal.AllocHGlobal(IntPtr.Size);
				// The API writes a pointer to a table it allocates on the process heap into
				// pTcpTable; that table is freed with HeapFree once it is read.
				uint error = AllocateAndGetTcpExTableFromStack(
								 pTcpTable
								,true
								,heap
								,0
								,AF_INET
								);
				if(error == NO_ERROR) {
					IntPtr pTcpTableBuff = Marshal.ReadIntPtr(pTcpTable);
					IList tcpTable = parseTcpTable(pTcpTableBuff);
					HeapFree(heap, 0, pTcpTableBuff);
					return tcpTable;
				}
			} catch(Exception ex) {
				throw new Exception("AllocateAndGetTcpExTableFromStack() の実行に失敗しました。\r\n" + ex.ToString());
			} finally {
				if(pTcpTable != IntPtr.Zero) {
					Marshal.FreeHGlobal(pTcpTable);
				}
			}
			throw new Exception("AllocateAndGetTcpExTableFromStack() の実行に失敗しました。");
		}

		/// <summary>
		/// GetExtendedTcpTable() を使用して接続ポートの一覧を取得します。
		/// </summary>
		/// <returns>PortViewer.Net.TcpInfo オブジェクトのコレクションです。</returns>
		public IList GetExtendedTcpTable() {
			IntPtr pTcpTable = IntPtr.Zero;
			int tableSize = 0;

			try {
				// 必要なバッファ サイズを取得する。
				GetExtendedTcpTable(
					 IntPtr.Zero
					,ref tableSize
					,true
					,AF_INET
					,TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL
					,0
					);

				pTcpTable = Marshal.AllocHGlobal(tableSize);

				// 確保したバッファで再度呼び出して、テーブルを取得する。
				uint result = GetExtendedTcpTable(
								   pTcpTable
								  ,ref tableSize
								  ,true
								  ,AF_INET
								  ,TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL
								  ,0
								  );

				if(result == NO_ERROR) {
					return parseTcpTable(pTcpTable);
				}
			} catch(Exception ex) {
				throw new Exception("GetExtendedTcpTable() の実行に失敗しました。\r\n" + ex.ToString());
			} finally {
				if(pTcpTable != IntPtr.Zero) {
					Marshal.FreeHGlobal(pTcpTable);
				}
			}
			throw new Exception("GetExtendedTcpTable() の実行に失敗しました。");
		}

		/// <summary>
		/// 接続ポートの一覧を列挙します。
		/// </summary>
		/// <param name="pTcpTable">MIB_TCPTABLE_OWNER_PID 構造体のポインタです。</param>
		/// <returns>PortViewer.Net.TcpInfo オブジェクトのコレクションです。</returns>
		private IList parseTcpTable(IntPtr pTcpTable) {
			int rowCount = Marshal.ReadInt32(pTcpTable);
			// The table starts with a 32-bit row count, followed directly by the rows.
			IntPtr rowPointer = new IntPtr(pTcpTable.ToInt64() + Marshal.SizeOf(typeof(uint)));
			IList tcpTable =new ArrayList();
			for(int i=0; i<rowCount; i++) {
				MIB_TCPROW_OWNER_PID tableRow = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(rowPointer,typeof(MIB_TCPROW_OWNER_PID));
				TcpInfo tcpInfo = new TcpInfo();
				tcpInfo.ProcessId = (int)tableRow.dwProcessId;
				tcpInfo.State = tableRow.dwState;
				tcpInfo.LocalAddress = new IPAddress(tableRow.dwLocalAddr);
				// The port is in network byte order in the low 16 bits; swapping the two bytes
				// gives the host value, for example 0x5000 becomes 0x0050, which is 80.
				tcpInfo.LocalPort = (((int)tableRow.dwLocalPort & 0xff00) >> 8 | ((int)tableRow.dwLocalPort & 0x00ff) <<  8);
				tcpInfo.RemoteAddress = new IPAddress(tableRow.dwRemoteAddress);
				// With no remote address the remote port is shown as 0 rather than swapping
				// whatever value the row holds.
				if(tableRow.dwRemoteAddress == 0) {
					tcpInfo.RemotePort = 0x0000;
				} else {
					tcpInfo.RemotePort = (((int)tableRow.dwRemotePort & 0xff00) >> 8 | ((int)tableRow.dwRemotePort & 0x00ff) <<  8);
				}
				tcpTable.Add(tcpInfo);
				rowPointer = new IntPtr(rowPointer.ToInt64() + Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID)));
			}
			return tcpTable;
		}

		#region Windows API
		/// <summary>
		/// プロセスのヒープハンドルを取得します。
		/// "kernel32.dll" の GetProcessHeap() を使用します。
		/// </summary>
		/// <returns>ヒープハンドルです。</returns>
		[DllImport("kernel32.dll")]
		private static extern IntPtr GetProcessHeap();

		/// <summary>
		/// ヒープに確保されたメモリを解放します。
		/// "kernel32.dll" の HeapFree() を使用します。
		/// </summary>
		/// <param name="hHeap">ヒープハンドル。</param>
		/// <param name="dwFlags">解放のフラグ。</param>
		/// <param name="lpMem">解放するメモリ。</param>
		/// <returns>成功したかどうか。</returns>
		[DllImport("kernel32.dll")]
		private static extern bool HeapFree(IntPtr hHeap, uint dwFlags, IntPtr lpMem);

		/// <summary>
		/// TCP/IPの通信ポートを取得します。
		/// "iphlpapi.dll" の AllocateAndGetTcpExTableFromStack() を使用します。
		/// </summary>
		/// <param name="ppTcpTable">テーブルのポインタを受け取る領域。</param>
		/// <param name="bOrder">ソートするかどうか。</param>
		/// <param name="hHeap">テーブルを確保するヒープ。</param>
		/// <param name="dwFlags">ヒープ確保のフラグ。</param>
		/// <param name="dwFamily">アドレス ファミリ。</param>
		/// <returns>エラー コード。</returns>
		[DllImport("iphlpapi.dll")]
		private static extern uint AllocateAndGetTcpExTableFromStack(
			IntPtr ppTcpTable,
			bool bOrder,
			IntPtr hHeap, //HANDLE
			uint dwFlags,
			uint dwFamily);

		/// <summary>
		/// TCP/IPの通信ポートを取得します。
		/// "iphlpapi.dll" の GetExtendedTcpTable() を使用します。
		/// </summary>
		/// <param name="pTcpTable">テーブルを受け取るバッファ。</param>
		/// <param name="pdwSize">バッファのサイズ。</param>
		/// <param name="bOrder">ソートするかどうか。</param>
		/// <param name="ulAf">アドレス ファミリ。</param>
		/// <param name="TableClass">取得するテーブルの種類。</param>
		/// <param name="reserved">予約。0 を指定する。</param>
		/// <returns>エラー コード。</returns>
		[DllImport("iphlpapi.dll")]
		private static extern uint GetExtendedTcpTable(
			IntPtr pTcpTable,
			ref int pdwSize,
			bool bOrder,
			uint ulAf,
			TCP_TABLE_CLASS TableClass,
			uint reserved);
		#endregion

	} // End of TcpTable class

} // End of PortViewer.Net namespace
