/*
 * Shows one process's details in a two-column key/value list, inside a window that also offers CSV
 * export, Ctrl+C copy and ending the process. The constructor builds the controls first, then
 * fills the list from the given ProcessInfo through the converters, and keeps that ProcessInfo for
 * a later termination. Ending the process runs on a worker thread. Its result code comes back
 * through an event, which Invoke carries to the UI thread, where NotifyKillResult re-enables the
 * buttons and reports the outcome. Missing values appear as pfUnknown; numbers and dates that fail
 * to parse appear as empty cells.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using PortViewer.Utilities;

namespace PortViewer
{
	///<summary>プロセス情報を表示するフォームクラス</summary>
	public class ProcessInfoForm : Form
	{
		// Form サイズ
		private const int formWidth  = 470;
		/// <summary>
		/// Used only as MinimumSize, so the window can be enlarged but not shrunk below 470 by 300.
		/// </summary>
		private const int formHeight = 300;

		// リスト表示用列幅
		private const int columnKeyWidth   = 150;
		private const int columnValueWidth = 300;

		#region private メンバ

		/// <summary>ステータスバー</summary>
		private StatusBar statusBar;

		/// <summary>プロセス情報リスト</summary>
		private ListView processListView = null;

		/// <summary>リストの"閉じる"ボタン</summary>
		private Button closeButton = null;

		/// <summary>リストの"KILL"ボタン</summary>
		private Button killButton = null;

		/// <summary>プロセス情報</summary>
		private ProcessInfo info;

		#endregion

		/// <summary>コンストラクタ</summary>
		/// <param name="processInfo">プロセス情報</param>
		public ProcessInfoForm(ProcessInfo processInfo)
		{
			// 各種コンポーネントの初期化
			ListView list = InitComponent(processInfo.Name, processInfo.ProcessId);

			// ダイアログにプロセス情報設定
			this.SetupInfo(list, processInfo);

			// プロセス情報保持
			info = processInfo;
		}

		/// <summary>各種コンポーネントの初期化</summary>
		/// <param name="processName">プロセス名</param>
		/// <param name="processId">プロセスID</param>
		/// <returns>リスト表示用リソース</returns>
		private ListView InitComponent(string processName, string processId)
		{
			// title 設定
			StringBuilder title = new StringBuilder();
			// For example, name foo.exe and ID 1234 give "pfTitle(foo.exe, pfProcessId = 1234)".
			title.AppendFormat("{0}({1}, {2} = {3})",
				Messages.PFTitle, processName, Messages.PFProcessId, processId);
			base.Text = title.ToString();
			base.MinimumSize = new Size(formWidth, formHeight);
			// The icon is replaced only when ExtractIcon reports success; otherwise the default
			// form icon remains.
			Util util = new Util();
			if (util.ExtractIcon()) {
				base.Icon = util.AppIcon;
			}

			// プロセス情報表示領域
			this.processListView = new ListView();
			this.processListView.AllowColumnReorder = false;
			this.processListView.BorderStyle = BorderStyle.FixedSingle;
			this.processListView.Dock = DockStyle.Fill;
			this.processListView.FullRowSelect = true;
			this.processListView.GridLines = true;
			this.processListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			// The shortcut is attached to the list's KeyDown, so it only copies while the list has
			// focus.
			this.processListView.KeyDown += new KeyEventHandler(
				delegate(object sender, KeyEventArgs e) {
					if (e.Control && e.KeyCode == Keys.C) {
						Util.ExportToClipBoard(this.processListView);
					}
				});
			this.processListView.Scrollable = true;
			this.processListView.View = View.Details;
			this.processListView.Columns.Add(
				Messages.PFKey, columnKeyWidth, HorizontalAlignment.Left);
			this.processListView.Columns.Add(
				Messages.PFValue, columnValueWidth, HorizontalAlignment.Left);

			// "CSVファイルへ出力"ボタン
			Button buttonExport = new Button();
			buttonExport.AutoSize = true;
			buttonExport.Click += new EventHandler(this.ExportButtonClicked);
			buttonExport.TabIndex = 1;
			buttonExport.Text = Messages.PFExportAction;
			// "KILL" ボタン
			this.killButton = new Button();
			this.killButton.AutoSize = true;
			// The click only starts KillProcess; the confirmation and the worker thread are
			// handled there.
			this.killButton.Click += delegate { this.KillProcess(); };
			this.killButton.Dock = DockStyle.Right;
			this.killButton.TabIndex = 2;
			this.killButton.Text = Messages.PFKillProcess;
			// "閉じる" ボタン
			this.closeButton = new Button();
			this.closeButton.AutoSize = true;
			this.closeButton.Click += delegate { this.Close(); };
			this.closeButton.Dock = DockStyle.Right;
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = Messages.CloseAction;
			// ボタンコンテナ
			FlowLayoutPanel buttonContainer = new FlowLayoutPanel();
			buttonContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
				| AnchorStyles.Left | AnchorStyles.Right;
			// Right-to-left flow puts the first control added at the far right: close, then kill,
			// then export.
			buttonContainer.FlowDirection = FlowDirection.RightToLeft;
			buttonContainer.Controls.Add(this.closeButton);
			buttonContainer.Controls.Add(this.killButton);
			buttonContainer.Controls.Add(buttonExport);

			// リスト、ボタンを表示する領域
			TableLayoutPanel container = new TableLayoutPanel();
			container.BorderStyle = BorderStyle.Fixed3D;
			container.ColumnCount = 1;
			container.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0F));
			container.Dock = DockStyle.Fill;
			container.RowCount = 3;
			// Controls added without a cell position fill cells in order: the list takes the 86%
			// row and the buttons take the 14% row.
			container.RowStyles.Add(new RowStyle(SizeType.Percent, 86.0F));
			container.RowStyles.Add(new RowStyle(SizeType.Percent, 14.0F));
			container.Controls.Add(this.processListView);
			container.Controls.Add(buttonContainer);
			base.Controls.Add(container);

			// ステータスバー
			this.statusBar = new StatusBar();
			// Setting Parent adds the bar to the form; a StatusBar docks at the bottom by default.
			this.statusBar.Parent = this;
			this.statusBar.ShowPanels = true;
			StatusBarPanel panel = new StatusBarPanel();
			panel.AutoSize = StatusBarPanelAutoSize.Spring;
			this.statusBar.Panels.Add(panel);
			// Called only after the panel exists, because ClearStatus writes to Panels[0].
			this.ClearStatus();

			return this.processListView;
		}

		/// <summary>ダイアログに表示するプロセス情報の設定</summary>
		/// <param name="listView">リスト表示用リソース</param>
		/// <param name="processInfo">プロセス情報</param>
		private void SetupInfo(ListView listView, ProcessInfo processInfo)
		{
			// 取得したプロセス情報
			string name           = CheckIfValid(processInfo.Name);
			string processId      = CheckIfValid(processInfo.ProcessId);
			string creationDate   = ConvertDate(processInfo.CreationDate);
			string executablePath = CheckIfValid(processInfo.ExecutablePath);
			string commandLine    = CheckIfValid(processInfo.CommandLine);
			string description    = CheckIfValid(processInfo.Description);
			string threadCount    = CheckIfValid(processInfo.ThreadCount);
			string pageFileUsage  = ConvertSize(processInfo.PageFileUsage);
			string workingSetSize = ConvertSize(processInfo.WorkingSetSize);
			string kernelModeTime = ConvertCpuTime(processInfo.KernelModeTime);
			string userModeTime   = ConvertCpuTime(processInfo.UserModeTime);

			// プロセス情報リスト作成
			IList infoList = new ArrayList();
			infoList.Add(new DictionaryEntry(Messages.PFProcessName,    name));
			infoList.Add(new DictionaryEntry(Messages.PFProcessId,      processId));
			infoList.Add(new DictionaryEntry(Messages.PFCreationDate,   creationDate));
			infoList.Add(new DictionaryEntry(Messages.PFExecutablePath, executablePath));
			infoList.Add(new DictionaryEntry(Messages.PFCommandLine,    commandLine));
			infoList.Add(new DictionaryEntry(Messages.PFDescription,    description));
			infoList.Add(new DictionaryEntry(Messages.PFThreadCount,    threadCount));
			infoList.Add(new DictionaryEntry(Messages.PFPageFileUsage,  pageFileUsage));
			infoList.Add(new DictionaryEntry(Messages.PFWorkingSetSize, workingSetSize));
			infoList.Add(new DictionaryEntry(Messages.PFKernelModeTime, kernelModeTime));
			infoList.Add(new DictionaryEntry(Messages.PFUserModeTime,   userModeTime));

			// プロセス情報表示
			ListViewItem[] items = new ListViewItem[infoList.Count];
			int index = 0;
			foreach (DictionaryEntry entry in infoList) {
				items[index] = new ListViewItem(entry.Key.ToString());
				items[index].SubItems.Add(entry.Value.ToString());
				index++;
			}
			listView.Items.Clear();
			listView.Items.AddRange(items);
		}

		/// <summary>文字列の有効性確認</summary>
		/// <param name="target">対象文字列</param>
		/// <returns>変換結果</returns>
		private string CheckIfValid(string target)
		{
			// 引数のnull&空文字判定
			if (target == null || target == string.Empty) {
				return Messages.PFUnknown;
			}
			return target;
		}

		/// <summary>日付文字列の変換処理</summary>
		/// <param name="srcDate">変換前の日付文字列</param>
		/// <returns>変換後の日付文字列</returns>
		private string ConvertDate(string srcDate)
		{
			// 変換前の日付文字列の有効性確認
			string dateStr = CheckIfValid(srcDate);
			// A missing date is shown as pfUnknown rather than an empty cell.
			if (dateStr == Messages.PFUnknown) {
				return dateStr;
			}

			try {
				// Expects 14 digits, a dot, six fraction digits and a four-character zone suffix
				// such as +540, 25 characters in all. Dropping the last four characters leaves
				// exactly the parse pattern. Input shorter than four characters makes Substring
				// throw, which the catch handles.
				DateTime dateTime = DateTime.ParseExact(
					dateStr.Substring(0, dateStr.Length - 4), // 末尾の'タイムゾーン'を省く
					"yyyyMMddHHmmss'.'ffffff",
					System.Globalization.DateTimeFormatInfo.InvariantInfo);
				return dateTime.ToString("yyyy'/'MM'/'dd HH':'mm':'ss");
			} catch {
				// A value that is present but malformed becomes an empty cell, which is distinct
				// from pfUnknown.
				return string.Empty;
			}
		}

		/// <summary>サイズの変換処理(単位をbytes→kbytes)</summary>
		/// <param name="srcSize">変換前のサイズ文字列</param>
		/// <returns>変換後のサイズ文字列</returns>
		private string ConvertSize(string srcSize)
		{
			string sizeStr = CheckIfValid(srcSize);
			if (sizeStr == Messages.PFUnknown) {
				return sizeStr;
			}

			string convResult;
			try {
				// Integer division truncates: 2,048,000 bytes gives 2000, and 1023 gives 0.
				// Negative or non-numeric text makes ulong.Parse throw, so the cell is left empty.
				convResult = (ulong.Parse(srcSize) / 1024).ToString();
			} catch {
				convResult = string.Empty;
			}
			return convResult;
		}

		/// <summary>CPU時間の変換処理(単位を0.1μsec→1msec)</summary>
		/// <param name="srcCpuTime">変換前のCPU時間文字列</param>
		/// <returns>変換後のCPU時間文字列</returns>
		private string ConvertCpuTime(string srcCpuTime)
		{
			string cpuTimeStr = CheckIfValid(srcCpuTime);
			if (cpuTimeStr == Messages.PFUnknown) {
				return cpuTimeStr;
			}

			string convResult;
			try {
				// The input is in 100-nanosecond units: 156,250,000 gives 15625 ms, and anything
				// under 10000 gives 0.
				convResult = (ulong.Parse(srcCpuTime) / 10000).ToString();
			} catch {
				convResult = string.Empty;
			}
			return convResult;
		}

		/// <summary>このフォームの表示が親フォームの中央になるように配置してから表示</summary>
		/// <param name="parent">親フォーム</param>
		public void ShowCenterOfParent(Form parent)
		{
			// Without a parent the form opens at the default position and has no owner.
			if (parent == null) {
				Show();
				return;
			}

			// 親のスクリーンの中央に配置する
			this.StartPosition = FormStartPosition.Manual;
			// Example: a parent at Left 100 and 800 wide, with this form 470 wide, gives 100 +
			// (800 - 470) / 2 = 265.
			this.Left = parent.Left + (parent.Width - this.Width) / 2;
			this.Top = parent.Top + (parent.Height - this.Height) / 2;
			// As an owned form it stays above the parent and closes along with it.
			this.Owner = parent;

			Show();
		}

		/// <summary>ステータスバーに文言表示</summary>
		private void ShowStatus()
		{
			this.statusBar.Panels[0].Text = Messages.PFProcessing;
		}

		/// <summary>ステータスバーの文言を消す</summary>
		private void ClearStatus()
		{
			this.statusBar.Panels[0].Text = null;
		}

		/// <summary>プロセスを強制終了させる</summary>
		private void KillProcess()
		{
			// 確認メッセージダイアログ表示
			DialogResult result = MessageBox.Show(Messages.PFConfirm,
				Messages.ConfirmDialogTitle, MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation);
			// The box offers only Yes and No, so any answer other than No goes on to terminate.
			if (result == DialogResult.No) {
				return;
			}

			// 処理中はボタンを無効化
			this.closeButton.Enabled = false;
			this.killButton.Enabled = false;
			this.ShowStatus();

			// プロセスを終了及び終了処理の結果確認は、メインスレッド以外で処理する
			System.Threading.Thread thread = new System.Threading.Thread(
				new System.Threading.ThreadStart(delegate {
					// This instance only performs the termination; the process it targets comes
					// from info.
					ProcessInfo target = new ProcessInfo();
					// プロセス終了処理結果通知イベントのリスナ登録 (通知はメインスレッドで処理する)
					target.TerminateEvent += delegate(int val) {
						// Invoke blocks the worker until NotifyKillResult, including its message
						// box, has returned on the UI thread.
						this.Invoke(new ProcessTerminateEvent(this.NotifyKillResult), val);
					};
					// 指定したプロセスを終了させる
					target.Terminate(info);
				}
			));
			thread.Start();
		}

		/// <summary>プロセスの強制終了結果を通知</summary>
		/// <param name="result">プロセスの終了処理の結果</param>
		private void NotifyKillResult(int result)
		{
			// UIの完了状態通知
			this.closeButton.Enabled = true;
			this.killButton.Enabled = true;
			this.ClearStatus();

			// 終了処理の結果を通知
			if (result == ProcessInfo.NO_PROCESS_FOUND) {
				MessageBox.Show(this, Messages.PFNoProcess,
					Messages.ResultDialogTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
			} else if (result == ProcessInfo.PROCESS_NOT_RUNNING) {
				MessageBox.Show(this, Messages.PFProcessExited,
					Messages.ResultDialogTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
			} else if (result == ProcessInfo.FAILED_TO_TERMINATE) {
				// Only the failure case uses the error caption and icon; the other outcomes are
				// informational.
				MessageBox.Show(this, Messages.PFFailed,
					Messages.ErrorDialogTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			} else if (result == ProcessInfo.PROCESS_TERMINATED) {
				MessageBox.Show(this, Messages.PFTerminated,
					Messages.ResultDialogTitle, MessageBoxButtons.OK,
					MessageBoxIcon.None);
			} else if (result == ProcessInfo.PROCESS_KILLED) {
				MessageBox.Show(this, Messages.PFKilled,
					Messages.ResultDialogTitle, MessageBoxButtons.OK,
					MessageBoxIcon.None);
			}
		}

		/// <summary>CSVファイルへ出力ボタンを押した時のイベント処理</summary>
		/// <param name="sender">ボタン</param>
		/// <param name="e">イベントパラメータ</param>
		private void ExportButtonClicked(object sender, EventArgs e)
		{
			// CSVファイルへ出力するファイルのタイトル
			SaveFileDialog fileDlg = new SaveFileDialog();
			fileDlg.Title = Messages.SaveTitle;
			fileDlg.Filter = Messages.SaveFilter;
			// If the dialog is cancelled, no file is opened or written.
			if (fileDlg.ShowDialog() != DialogResult.OK) {
				return;
			}

			// CSVファイルへ出力
			Stream stream = null;
			StreamWriter writer = null;
			try {
				// UTF-8にはしない(日本語Excelでは対応してない為)
				stream = fileDlg.OpenFile();
				writer = new StreamWriter(stream, Encoding.GetEncoding("Shift_JIS"));

				// リストの列ヘッダ相当
				string[] headers = new string[]{
					Messages.PFKey, Messages.PFValue
				};
				// The header row is written before the list rows, so the CSV has the same two
				// columns as the screen.
				Util.WriteStrings(writer, headers);

				// リストの値
				Util.WriteList(writer, this.processListView);

				// Flushed before the success message, so a write error surfaces in the catch
				// instead of being reported as saved.
				writer.Flush();
				MessageBox.Show(Messages.Saved, Messages.ResultDialogTitle,
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			} catch(Exception ex) {
				MessageBox.Show(
					Messages.SaveFailed + ex.ToString(),
					Messages.ErrorDialogTitle, MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			} finally {
				if (writer != null) {
					try {
						// Errors from Close are swallowed so that the success or error message
						// already shown stands.
						writer.Close();
					} catch {}
				}
			}
		}
	}
}
