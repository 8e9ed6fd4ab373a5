/*
 * Lists the machine's IPv4 TCP and UDP port table entries, with the owning process names, in two
 * sortable list views. The constructor lays out the controls, then BuildPortList reads each table
 * through TcpTable or UdpTable, falling back to a second API, and the Fill methods turn the shared
 * info lists into rows. A failure at start is stored and reported once the form is first shown;
 * the Update button repeats the build-and-fill cycle. Header clicks change each view's comparer
 * column and re-sort it. Export writes both views to a file, and Enter or a double-click opens
 * process details for a selected row.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Management;
using System.Diagnostics;
using System.Text;
using System.IO;

using PortViewer.Net;
using PortViewer.Utilities;

namespace PortViewer
{
	/// <summary>
	/// 接続ポートの一覧を表示するフォームです。
	/// </summary>
	public class ListForm : Form
	{
		const int formWidth = 740;			// フォーム幅。
		const int formHeight = 545;			// フォーム高さ。
		const int labelMargin = 5;			// ラベルの上下マージン。
		const int columnWidth = 100;		// リストビューのカラムの幅。
		/// <summary>
		/// These indices must match the order of Columns.Add in the Init methods and of
		/// SubItems.Add in the Fill methods, because the comparer and ShowProcessInfo read
		/// sub-items by these numbers.
		/// </summary>
		const int indexProcessName = 0;		// カラムのインデックス。0 から始まる。
		const int indexProcessId = 1;		// カラムのインデックス。0 から始まる。
		const int indexLocalAddr = 2;		// カラムのインデックス。0 から始まる。
		const int indexLocalPort = 3;		// カラムのインデックス。0 から始まる。
		const int indexRemoteAddr = 4;		// カラムのインデックス。0 から始まる。
		const int indexRemotePort = 5;		// カラムのインデックス。0 から始まる。
		const int indexState = 6;			// カラムのインデックス。0 から始まる。
		/// <summary>
		/// The comparer's tie-break loop walks indices 0 to columnCount-1, so this must equal the
		/// number of sub-items each row has.
		/// </summary>
		const int columnCount = 7;			// カラム数。

		/// <summary>
		/// Each view has its own comparer, so changing the sort column of one list leaves the other
		/// as it is; both start sorted by local port.
		/// </summary>
		ItemComparer tcpComparer = new ItemComparer(indexLocalPort);	// ソートのための比較クラスのインスタンス。
		ItemComparer udpComparer = new ItemComparer(indexLocalPort);	// ソートのための比較クラスのインスタンス。
		ListView tcpListView = null;		// TCP リスト表示用のリストビュー。
		ListView udpListView = null;		// UDP リスト表示用のリストビュー。
		IList tcpInfoList = null;			// TCPポート情報のリスト。ゼロ要素のリストビューを作成するとき、クラッシュしないように null に初期化しておくこと。
		IList udpInfoList = null;			// UDPポート情報のリスト。ゼロ要素のリストビューを作成するとき、クラッシュしないように null に初期化しておくこと。
		bool portInfoInitialized = false;	// ポート情報の初期化は終わっているか？
		Exception initException = null;		// 初期化に失敗した場合の発生を保持する。

		/// <summary>
		/// ListForm オブジェクトを初期化します。
		/// </summary>
		public ListForm() {
			// フォームと子コントロールを配置する。
			InitComponent();
			// 配置が終わったフォームの上に、接続ポート情報を構築して挿入する。
			try {
				// If the TCP table is read but the UDP table fails, tcpInfoList stays filled while
				// the flag below stays false.
				BuildPortList();
				portInfoInitialized = true;
			} catch(Exception ex) {
				// A message box is not shown here because the form is not yet visible; the Shown
				// handler reads this later.
				initException = ex;
			}
			// 初期化の失敗は、フォームの表示後に InitialCheck() で知らせる。
			FillTcpListView();
			FillUdpListView();
		}

		/// <summary>
		/// 子コントロールを配置します。
		/// </summary>
		void InitComponent() {

			//
			// アイコン
			//

			Util util = new Util();
			// The assignment depends on the extraction result, so a failed extraction leaves the
			// form with its default icon.
			if(util.ExtractIcon()) {
				Icon = util.AppIcon;
			}

			//
			// メニュー初期化
			//

			MenuStrip ms = new Menu(this);
			MainMenuStrip = ms;

			//
			// フォーム初期化
			//

			// 最小のフォームサイズ。
			this.MinimumSize = new Size(formWidth, formHeight);
			// 起動時チェック。
			this.Shown += delegate(object s, EventArgs e) {
				// Shown is raised the first time the form is displayed, so the check runs once,
				// with the form as a visible owner for the dialog.
				this.InitialCheck();
			};
			// 画面の中央に配置する。
			this.StartPosition = FormStartPosition.CenterScreen;
			// タイトル。
			this.Text = Messages.LFTitle + Application.ProductVersion;

			//
			// TCP の見出し
			//

			Label tcpLabel = new Label();
			tcpLabel.AutoSize = true;
			tcpLabel.ForeColor = Color.Blue;
			tcpLabel.Margin = new Padding(labelMargin);
			tcpLabel.Text = Messages.LFTcpListViewTitle;

			//
			// TCP の リスト
			//

			InitTcpListView();

			//
			// UDP の 見出し
			//

			Label udpLabel = new Label();
			udpLabel.AutoSize = true;
			udpLabel.ForeColor	= Color.Blue;
			udpLabel.Margin		= new Padding(labelMargin);
			udpLabel.Text = Messages.LFUdpListViewTitle;

			//
			// UDP の リスト
			//

			InitUdpListView();

			//
			// ボタン
			//

			Button saveButton = new Button();
			saveButton.AutoSize = true;
			saveButton.Click += new EventHandler(ExportButtonClicked);
			saveButton.TabIndex = 1;
			saveButton.Text = Messages.LFExportAction;

			Button updateButton = new Button();
			updateButton.AutoSize = true;
			updateButton.Click += new EventHandler(UpdateButtonClicked);
			updateButton.TabIndex = 2;
			updateButton.Text = Messages.LFUpdateAction;

			Button closeButton = new Button();
			closeButton.AutoSize = true;
			closeButton.Click += new EventHandler(CloseButtonClicked);
			closeButton.TabIndex = 3;
			closeButton.Text = Messages.CloseAction;

			// ボタンのパネル。
			FlowLayoutPanel bottomPanel = new FlowLayoutPanel();
			bottomPanel.Anchor	= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// With right-to-left flow, the first control added sits at the far right, so the
			// buttons read Save, Update, Close from left to right.
			bottomPanel.FlowDirection = FlowDirection.RightToLeft;
			bottomPanel.Controls.Add(closeButton);
			bottomPanel.Controls.Add(updateButton);
			bottomPanel.Controls.Add(saveButton);

			//
			// その他
			// 
    
			// 見出しとリストビューと、ボタンのパネルを縦に並べる。
			TableLayoutPanel tableLayout = new TableLayoutPanel();
			tableLayout.BorderStyle = BorderStyle.Fixed3D;
			tableLayout.ColumnCount = 1;
			tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			tableLayout.Dock = DockStyle.Fill;
			tableLayout.RowCount = 6;
			// Controls added below fill one row each in add order; the percentages give 5% to each
			// heading, 42% to each list and 8% to the button panel, 100 in total.
			tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 5));
			tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 42));
			tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 5));
			tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 42));
			tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 8));
			tableLayout.Controls.Add(tcpLabel);
			tableLayout.Controls.Add(tcpListView);
			tableLayout.Controls.Add(udpLabel);
			tableLayout.Controls.Add(udpListView);
			tableLayout.Controls.Add(bottomPanel);
			this.Controls.Add(tableLayout);

			this.Controls.Add(ms);
		}

		/// <summary>
		/// TCPリストの内容を初期化します。
		/// </summary>
		void InitTcpListView() {
			tcpListView = new ListView();
			tcpListView.AllowColumnReorder = false;
			tcpListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tcpListView.BorderStyle	= BorderStyle.FixedSingle;
			// Both views share one header handler, which tells them apart by sender.
			tcpListView.ColumnClick += new ColumnClickEventHandler(ListHeaderClicked);
			tcpListView.FullRowSelect = true;
			tcpListView.GridLines = true;
			// Only the Return key opens the details dialog; other keys keep their normal list-view
			// behaviour.
			tcpListView.KeyDown += delegate(object sender, KeyEventArgs e) {
				if(e.KeyCode == Keys.Return) {
					ShowProcessInfo(tcpListView);
				}
			};
			// Assigning the sorter makes the view keep items in comparer order, and the Fill
			// methods call Sort again after each reload.
			tcpListView.ListViewItemSorter = tcpComparer;
			tcpListView.MultiSelect = true;
			tcpListView.Scrollable = true;
			tcpListView.MouseDoubleClick += delegate(object sender, MouseEventArgs e) {
				ShowProcessInfo(tcpListView);
			};
			tcpListView.View = View.Details;
			tcpListView.Columns.Add(Messages.LFProcessName, columnWidth, HorizontalAlignment.Left);
			tcpListView.Columns.Add(Messages.LFProcessId,	columnWidth, HorizontalAlignment.Left);
			tcpListView.Columns.Add(Messages.LFLocalAddr,	columnWidth, HorizontalAlignment.Left);
			tcpListView.Columns.Add(Messages.LFLocalPort,	columnWidth, HorizontalAlignment.Left);
			tcpListView.Columns.Add(Messages.LFRemoteAddr,	columnWidth, HorizontalAlignment.Left);
			tcpListView.Columns.Add(Messages.LFRemotePort,	columnWidth, HorizontalAlignment.Left);
			tcpListView.Columns.Add(Messages.LFPortState,	columnWidth, HorizontalAlignment.Left);
		}

		/// <summary>
		/// UDP リストの内容を初期化します。
		/// </summary>
		void InitUdpListView() {
			udpListView = new ListView();
			udpListView.AllowColumnReorder = false;
			udpListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			udpListView.BorderStyle	= BorderStyle.FixedSingle;
			udpListView.ColumnClick += new ColumnClickEventHandler(ListHeaderClicked);
			udpListView.FullRowSelect = true;
			udpListView.GridLines = true;
			udpListView.KeyDown += delegate(object sender, KeyEventArgs e) {
				if(e.KeyCode == Keys.Return) {
					ShowProcessInfo(udpListView);
				}
			};
			udpListView.ListViewItemSorter = udpComparer;
			udpListView.MultiSelect = true;
			udpListView.Scrollable = true;
			udpListView.MouseDoubleClick += delegate(object sender, MouseEventArgs e) {
				ShowProcessInfo(udpListView);
			};
			udpListView.View = View.Details;
			udpListView.Columns.Add(Messages.LFProcessName, columnWidth, HorizontalAlignment.Left);
			udpListView.Columns.Add(Messages.LFProcessId,	columnWidth, HorizontalAlignment.Left);
			udpListView.Columns.Add(Messages.LFLocalAddr,	columnWidth, HorizontalAlignment.Left);
			udpListView.Columns.Add(Messages.LFLocalPort,	columnWidth, HorizontalAlignment.Left);
			udpListView.Columns.Add(Messages.LFRemoteAddr,	columnWidth, HorizontalAlignment.Left);
			udpListView.Columns.Add(Messages.LFRemotePort,	columnWidth, HorizontalAlignment.Left);
			udpListView.Columns.Add(Messages.LFPortState,	columnWidth, HorizontalAlignment.Left);
		}

		/// <summary>
		/// 起動時動作チェックします。初期化に失敗していたら、エラー メッセージ ダイアログを出します。
		/// </summary>
		void InitialCheck() {
			// 初期化に失敗していたら。
			if(!portInfoInitialized) {
				// initException is set whenever this flag is false, because the constructor sets
				// one or the other depending on whether BuildPortList threw.
				MessageBox.Show(
					 Messages.LFWin32ApiFailed + initException.ToString()
					,Messages.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// ポート情報のリストを構築します。
		/// </summary>
		void BuildPortList() {
			// 再構築に失敗したとき、単にからっぽのリストビューにするために、null にしておく。
			tcpInfoList = null;
			// Both lists are cleared first so that, if this method throws part way, the lists it
			// did not reach stay null and their views come out empty instead of stale.
			udpInfoList = null;

			{
				TcpTable tcpTable = new TcpTable();
				// On any exception from the first API the second is tried; if both fail, one
				// exception carries both messages separated by a blank line.
				try {
					// GetExtendedTcpTable で実行する。
					tcpInfoList = tcpTable.GetExtendedTcpTable();
				} catch(Exception ex) {
					try {
						// 失敗したら AllocateAndGetTcpExTableFromStack で実行する。
						tcpInfoList = tcpTable.AllocateAndGetTcpExTableFromStack();
					} catch(Exception exx) {
						// Throwing here skips the UDP part entirely, so udpInfoList stays null as
						// well.
						throw new Exception(ex.ToString() + "\r\n\r\n" + exx.ToString());
					}
				}
			}
			// Names are added only after the list exists, since this loop requires a non-null
			// tcpInfoList.
			SetProcessNameOfTcpInfo();

			{
				UdpTable udpTable = new UdpTable();
				try {
					// GetExtendedUdpTable で実行する。
					udpInfoList = udpTable.GetExtendedUdpTable();
				} catch(Exception ex) {
					try {
						// 失敗したら AllocateAndGetUdpExTableFromStack で実行する。
						udpInfoList = udpTable.AllocateAndGetUdpExTableFromStack();
					} catch(Exception exx) {
						throw new Exception(ex.ToString() + "\r\n\r\n" + exx.ToString());
					}
				}
			}
			SetProcessNameOfUdpInfo();
		}

		/// <summary>
		/// 各 ポートのプロセス ID から プロセス名を TCP ポート情報のリストに設定します。
		/// </summary>
		void SetProcessNameOfTcpInfo() {
			foreach(TcpInfo tcpInfo in tcpInfoList) {
				// テーブルを読んだ後に終了したプロセスは、名前を空のままにする。
				try {
					// GetProcessById throws when no process has that id, which the empty catch
					// absorbs so one missing process does not stop the loop.
					Process p = Process.GetProcessById(tcpInfo.ProcessId);
					tcpInfo.ProcessName = p.ProcessName ;
				} catch(Exception) {
				}
			}
		}

		/// <summary>
		/// 各 ポートのプロセス ID から プロセス名を UDP ポート情報のリストに設定します。
		/// </summary>
		void SetProcessNameOfUdpInfo() {
			foreach(UdpInfo udpInfo in udpInfoList) {
				// テーブルを読んだ後に終了したプロセスは、名前を空のままにする。
				try {
					// Same handling as the TCP loop: a failed lookup leaves this entry's name
					// unchanged and moves on.
					Process p = Process.GetProcessById(udpInfo.ProcessId);
					udpInfo.ProcessName = p.ProcessName ;
				} catch(Exception) {
				}
			}
		}

		/// <summary>
		/// TCP の リストビューに情報を入れます。
		/// </summary>
		void FillTcpListView() {
			// 配列の要素の数。
			int len = 0;
			if(tcpInfoList != null) {
				len += tcpInfoList.Count;
			}
			// The array length equals the entry count, so a null list gives a zero-length array
			// and the view is simply emptied.
			ListViewItem[] items = new ListViewItem[len];

			// 配列の要素に入れるカウンタ。
			int i = 0;
			if(tcpInfoList != null) {
				foreach(TcpInfo tcpInfo in tcpInfoList) {
					ListViewItem item;
					// The first cell is the process name, followed by six sub-items in
					// column-index order, seven cells in total.
					item = new ListViewItem(tcpInfo.ProcessName);
					item.SubItems.Add(tcpInfo.ProcessId.ToString());
					item.SubItems.Add(tcpInfo.LocalAddress.ToString());
					item.SubItems.Add(tcpInfo.LocalPort.ToString());
					item.SubItems.Add(tcpInfo.RemoteAddress.ToString());
					item.SubItems.Add(tcpInfo.RemotePort.ToString());
					item.SubItems.Add(tcpInfo.StateString);
					items[i] = item;
					i++;
				}
			}

			tcpListView.Items.Clear();
			tcpListView.Items.AddRange(items);
			// Clear, AddRange and Sort in that order reload all rows and then re-apply the column
			// last chosen by a header click.
			tcpListView.Sort();
		}

		/// <summary>
		/// UDP の リストビューに情報を入れます。
		/// </summary>
		void FillUdpListView() {
			// 配列の要素の数。
			int len = 0;
			if(udpInfoList != null) {
				len += udpInfoList.Count;
			}
			ListViewItem[] items = new ListViewItem[len];

			// 配列の要素に入れるカウンタ。
			int i = 0;
			if(udpInfoList != null) {
				foreach(UdpInfo udpInfo in udpInfoList) {
					ListViewItem item;
					item = new ListViewItem(udpInfo.ProcessName);
					item.SubItems.Add(udpInfo.ProcessId.ToString());
					item.SubItems.Add(udpInfo.LocalAddress.ToString());
					item.SubItems.Add(udpInfo.LocalPort.ToString());
					// UDP entries have no remote endpoint or state, so "-" fills those three
					// columns; the comparer returns 0 for "-" in numeric columns instead of
					// parsing it.
					item.SubItems.Add("-");
					item.SubItems.Add("-");
					item.SubItems.Add("-");
					items[i] = item;
					i++;
				}
			}

			udpListView.Items.Clear();
			udpListView.Items.AddRange(items);
			// Same reload-then-sort sequence as the TCP view, using the UDP comparer.
			udpListView.Sort();
		}

		/// <summary>
		/// 指定されたリスト ビューの選択されたアイテムの情報を表示するダイアログを表示します。
		/// </summary>
		/// <param name="listView">選択されたアイテムを持つリスト ビュー。</param>
		void ShowProcessInfo(ListView listView) {
			// 複数選択の場合もあるが、表示に成功した最初の選択アイテムだけを表示する。
			foreach(ListViewItem item in listView.SelectedItems) {
				try {
					// The process id is taken from the displayed text of the PID column, not from
					// the info list, so it reflects the row as shown.
					string processId = item.SubItems[indexProcessId].Text;
					ProcessInfo processInfo = new ProcessInfo();
					processInfo.Fill(processId);
					ProcessInfoForm processInfoForm = new ProcessInfoForm(processInfo);
					// After the first dialog that opens successfully the loop stops; a failing row
					// shows an error and the loop tries the next selected row.
					processInfoForm.ShowCenterOfParent(this);
					// 複数選択不可。
					break;
				} catch(Exception ex) {
					MessageBox.Show(
						 Messages.LFWmiFailed + ex.ToString()
						,Messages.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		/// <summary>
		/// Export ボタンが押されたときの動作。リストの内容を、名前を付けて保存する。
		/// </summary>
		internal void ExportButtonClicked(object sender, System.EventArgs e) {
			// SaveFileDialog で、選択したファイル名をゲットする。
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			// 保存ダイアログのタイトル。
			saveFileDialog.Title = Messages.SaveTitle;
			// 拡張子によるフィルタ。
			saveFileDialog.Filter = Messages.SaveFilter;
			DialogResult dialogResult = saveFileDialog.ShowDialog();
			// 保存ダイアログで、「保存」が押されなかったら、何もしない。
			if(dialogResult != DialogResult.OK) {
				// Cancelling the dialog returns before any file is opened.
				return;
			}

			Stream stm = null;
			StreamWriter sw = null;
			try {
				stm = saveFileDialog.OpenFile();
				// The text is written in Shift_JIS rather than the StreamWriter default.
				sw = new StreamWriter(stm, Encoding.GetEncoding("Shift_JIS"));

				// The header cells use the same captions and order as the list columns, so each
				// exported line lines up under its header.
				string[] cols = {
									 Messages.LFProcessName
									,Messages.LFProcessId
									,Messages.LFLocalAddr
									,Messages.LFLocalPort
									,Messages.LFRemoteAddr
									,Messages.LFRemotePort
									,Messages.LFPortState
								};
				// Each section is written as its title, then the header row, then the rows of that
				// view in their current sort order.
				sw.WriteLine(Messages.LFTcpListViewTitle);
				Util.WriteStrings(sw, cols);
				Util.WriteList(sw, tcpListView);
				sw.WriteLine(Messages.LFUdpListViewTitle);
				Util.WriteStrings(sw, cols);
				Util.WriteList(sw, udpListView);

				// 結果を知らせる前に、ここでフラッシュ処理をする。
				sw.Flush();

				// The success message is shown only after Flush has returned without throwing.
				MessageBox.Show(
					 Messages.Saved
					,Messages.ResultDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			} catch(Exception ex) {
				MessageBox.Show(
					 Messages.SaveFailed + ex.ToString()
					,Messages.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			} finally {
				// Closing the writer also closes the stream it wraps; errors while closing are
				// ignored so they cannot hide the result already reported.
				if(sw != null) {
					try {
						sw.Close();
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Update ボタンが押されたときの動作。リストビューに表示する内容を更新する。
		/// </summary>
		internal void UpdateButtonClicked(object sender, System.EventArgs e) {
			try {
				// A failure here leaves the lists partly built as described in BuildPortList, and
				// the refill below runs in either case.
				BuildPortList();
			} catch(Exception ex) {
				MessageBox.Show(
					 Messages.LFWin32ApiFailed + ex.ToString()
					,Messages.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// As at start, the views are then filled with whatever lists were built, so
				// a table that failed shows empty rather than stale rows.
			}
			FillTcpListView();
			FillUdpListView();
		}

		/// <summary>
		/// Close ボタンが押されたときの動作。アプリケーションを終了する。
		/// </summary>
		void CloseButtonClicked(object sender, System.EventArgs e) {
			// Application.Exit closes every open form of the application, not just this one.
			Application.Exit();
		}

		/// <summary>
		/// リストビューのカラム ヘッダがクリックされたときの動作。
		/// ソート列の種類を変える。
		/// </summary>
		void ListHeaderClicked(Object sender, ColumnClickEventArgs e) {
			// Only the comparer of the clicked view changes, so each list keeps its own sort
			// column.
			if(sender == tcpListView) {
				tcpComparer.Column = e.Column;
			} else if(sender == udpListView) {
				udpComparer.Column = e.Column;
			}

			// 新しいソート列で並べ直す。
			ListView listView = (ListView)sender;
			// There is no descending toggle: clicking the same header again gives the same
			// ascending order.
			listView.Sort();
		}

		/// <summary>
		/// リストビュー間でアイテムを比較するクラス。IComparer を継承する。
		/// プロセス ID とポート番号の列は数値の大小で、
		/// その他の列は文字列として比較する。
		/// </summary>
		class ItemComparer : IComparer {
			/// <summary>
			/// Holds a column index in the range 0 to columnCount-1, matching the index constants.
			/// </summary>
			int column;
			public ItemComparer(int column) {
				this.column = column;
			}

			/// <summary>
			/// プロパティ。比較する列。
			/// </summary>
			public int Column {
				get {
					return this.column;
				}
				set {
					this.column = value;
				}
			}

			/// <summary>
			/// まず指定された列で比較し、一致していたら、
			/// 残りの列を順に使用して、２つのアイテムを比較する。
			/// </summary>
			/// <param name="o1">比較するリスト ビュー アイテムの 1つめ。</param>
			/// <param name="o2">比較するリスト ビュー アイテムの 2つめ。</param>
			/// <returns>比較結果。</returns>
			public int Compare(Object o1, Object o2) {

				// 指定された列。
				int n = CompareColumn(o1, o2, this.column);
				// A difference in the chosen column decides the order at once; only ties fall
				// through to the other columns.
				if(n != 0) {
					return n;
				}

				// 残りの列。
				for(int i = 0; i < columnCount; i++) {
					// 指定された列は比較済みなので、比較しない。
					if(i != this.column) {
						n = CompareColumn(o1, o2, i);
						if(n != 0) {
							return n;
						}
					}
				}
				return 0;
			}

			/// <summary>
			/// 指定されたリスト ビュー アイテムが持つ指定された列の文字列を比較する。
			/// 一致していたら 0 、
			/// o1 のほうが文字列が大きい時は正、
			/// o2 のほうが文字列が大きい時は負、
			/// </summary>
			/// <param name="o1">比較するリスト ビュー アイテムオブジェクト ( ListViewItem ) の 1つめ。</param>
			/// <param name="o2">比較するリスト ビュー アイテムオブジェクト ( ListViewItem ) の 2つめ。</param>
			/// <param name="column">比較する列。</param>
			/// <returns>比較結果。</returns>
			int CompareColumn(Object o1, Object o2, int column) {
				// Both objects are expected to be ListViewItems with at least column+1 cells,
				// which the Fill methods always provide.
				string s1 = ((ListViewItem)o1).SubItems[column].Text;
				string s2 = ((ListViewItem)o2).SubItems[column].Text;

				switch(column) {
					// プロセス ID とポート番号は、整数の大小と文字コードの大小が一致しない。
				case indexProcessId:
				case indexLocalPort:
				case indexRemotePort:
					// The "-" placeholder appears only in UDP rows, in the remote port column,
					// where every UDP row has it, so returning 0 keeps long.Parse from being given
					// "-".
					if(s1.Equals("-")) {
						return 0;
					}
					// long.Parse throws on any text that is not a number, so these columns must
					// hold digits only.
					long tmp1 = long.Parse(s1);
					long tmp2 = long.Parse(s2);
					if(tmp1 < tmp2) {
						return -1;
					} else if(tmp1 > tmp2) {
						return 1;
					} else {
						return 0;
					}
				default:
					break;
				}

				// その他、文字として比較する。
				return String.Compare(s1, s2);
			}
		}

		/// <summary>
		/// Copy する。
		/// </summary>
		internal void CopyList(Object sender, EventArgs e) {
			// フォーカスを持っていないリストは何もしない。
			if(tcpListView.Focused) {
				// Only a list that has keyboard focus is handled; if neither list has focus,
				// nothing happens.
				Util.ExportToClipBoard(tcpListView);
			} else if(udpListView.Focused) {
				Util.ExportToClipBoard(udpListView);
			}
		}
	}
}
