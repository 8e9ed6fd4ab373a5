/*
 * Base class holding the owning process id and name shared by the TCP and UDP connection records.
 */
using System;

namespace PortViewer.Net
{
	public class PortInfo
	{
		#region フィールド
		/// <summary>
		/// Starts at -1, with the name empty, until a caller fills them in.
		/// </summary>
		private int processId = -1;
		private string processName = String.Empty;
		#endregion

		#region プロパティ
		public int ProcessId
		{
			get
			{
				return processId;
			}
			set
			{
				processId = value;
			}
		}
		public string ProcessName
		{
			get
			{
				return processName;
			}
			set
			{
				processName = value;
			}
		}
		#endregion

		#region コンストラクタ
		public PortInfo()
		{
		}
		#endregion
	}
}
