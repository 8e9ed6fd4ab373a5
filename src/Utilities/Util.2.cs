using System.Windows.Forms;

using PortViewer.Net;

namespace PortViewer.Utilities
{
	/// <summary>プロセス終了処理結果通知イベント</summary>
	public delegate void ProcessTerminateEvent(int result);
}
