using System;
using System.Windows.Forms;

namespace PortViewer
{
	/// <summary>Main クラス</summary>
	class BootStrapper
	{
		/// <summary>エントリポイント</summary>
		[STAThread]
		static void Main()
		{
			// VisualStyle を有効にする
			Application.EnableVisualStyles();

			// アプリケーションを実行する
			Application.Run(new ListForm());
		}
	}
}
