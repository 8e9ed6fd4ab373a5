/*
 * Holds every user-facing string of the application as private constants, grouped by the screen
 * that uses them, and exposes each one through a static read-only property. No text is computed
 * and no state changes, so editing a message means editing its constant alone. Several error texts
 * end in a blank line so that text appended after them starts in its own paragraph;
 * ProcessInfoForm does this with an exception's text after SaveFailed. A letter after "&" in
 * button and menu labels becomes that control's access key in Windows Forms.
 */
using System;

namespace PortViewer
{
	/// <summary>内部メッセージ管理用クラス</summary>
	public class Messages
	{
		#region コモンメッセージ

		// アクションシステム
		private const string closeAction  = "閉じる(&C)";

		// ダイアログ表示用タイトル
		private const string errorDialogTitle   = "エラー";
		/// <summary>
		/// Caption of the Yes/No box that ProcessInfoForm shows before ending a process.
		/// </summary>
		private const string confirmDialogTitle = "警告";
		/// <summary>
		/// Caption for outcome boxes after a CSV save and after a termination attempt; the failure
		/// outcomes use errorDialogTitle instead.
		/// </summary>
		private const string resultDialogTitle  = "結果";

		// CSVファイルへ出力時のメッセージ
		private const string saveTitle  = "CSVファイルの保存先を指定してください。";
		/// <summary>
		/// SaveFileDialog filter syntax: display text and pattern alternate, separated by '|', so
		/// the parts must come in pairs; CSV is listed first and is therefore the initial choice.
		/// </summary>
		private const string saveFilter = "CSVファイル(*.csv)|*.csv|"  // CSVファイル
			+ "すべてのファイル(*.*)|*.*";                             // 他のファイル
		/// <summary>
		/// Shown in an information box once the CSV writer has been flushed without an exception.
		/// </summary>
		private const string saved       = "保存しました。";
		/// <summary>
		/// ProcessInfoForm shows this followed directly by ex.ToString(), so the two trailing line
		/// breaks put the exception text below a blank line.
		/// </summary>
		private const string saveFailed  =
			"ファイルを保存できませんでした。\r\n以下の例外が発生しました。\r\n\r\n";
		/// <summary>
		/// Same layout as saveFailed: a blank line separates it from whatever is appended.
		/// </summary>
		private const string copyFailed  =
			"コピーに失敗しました。\r\n以下の例外が発生しました。\r\n\r\n";

		#endregion

		#region バージョン情報

		/// <summary>
		/// Title of the version information screen; the first tab reuses the same text.
		/// </summary>
		private const string afTitle            = "バージョン情報";

		// タブタイトル
		private const string afVersionTabTitle  = "バージョン情報";
		/// <summary>
		/// Tab holding afLicense.
		/// </summary>
		private const string afLicenseTabTitle  = "使用条件";

		// ブラウザ起動不可時のメッセージ
		private const string afBrowseFailed =
			"Port Viewer からブラウザを起動できない様です。\r\n" +
			"お手数ですがブラウザを起動して URL を直接入力してください。\r\n" +
			"以下の例外が発生しました。\r\n\r\n";

		// [バージョン情報] の内容
		private const string afProduct     = "Port Viewer  Version ";
		private const string afCopyright   = "Copyright (c) 2006,2007,2010 Taro Sample";
		/// <summary>
		/// afBrowseFailed asks the user to type this address into a browser by hand, so it must
		/// stay a complete address that can be copied.
		/// </summary>
		private const string afUrl         = "http://portviewer.example/lab/portviewer/";
		private const string afCredit      = "Special Thanks to Jiro Sample.";
		/// <summary>
		/// Line breaks are embedded, so the text wraps where written rather than by control width.
		/// </summary>
		private const string afLicense     =
			"Port Viewer は無保証のフリーソフトウェアです。\r\n" +
			"本使用条件をご了承いただければ、自由に使っていただいて構いません。\r\n\r\n" +
			"本ソフトウェアのご利用は、みなさん各自の責任で行ってください。\r\n" +
			"不具合等が無い様に心掛けていますが、何らかの不都合を含む可能性\r\n" +
			"があります。本ソフトウェアの使用によって生じる可能性のあるいかなる\r\n" +
			"被害/損害に対して、作者は一切の責任を負いません。\r\n\r\n" +
			"再配布等も自由に行っていただいて構いませんが、\r\n" +
			"その際はご連絡いただけると幸いです。";

		#endregion

		#region ポート一覧生成

		/// <summary>
		/// Same text as afProduct and ends in a space, so anything appended after it reads as a
		/// separate word.
		/// </summary>
		private const string lfTitle           = "Port Viewer  Version ";
		/// <summary>
		/// The arrow points down to the list placed under this caption; the UDP caption follows the
		/// same pattern.
		/// </summary>
		private const string lfTcpListViewTitle = "【↓TCPポート番号一覧】";
		private const string lfUdpListViewTitle = "【↓UDPポート番号一覧】";

		// ActionSystem を表示用
		private const string lfExportAction = "全一覧をCSVファイルに出力(&A)";
		private const string lfUpdateAction = "最新の情報に更新(&R)";

		// 各リストヘッダ
		private const string lfProcessName = "プロセス名称";
		private const string lfProcessId   = "プロセスID";
		private const string lfLocalAddr   = "自分のアドレス";
		private const string lfLocalPort   = "自分のポート";
		private const string lfRemoteAddr  = "相手のアドレス";
		private const string lfRemotePort  = "相手のポート";
		private const string lfPortState   = "ポートの状態";

		// ステータスバー表示用
		private const string lfNotifyText = "※一覧をコピーするためにマウスで範囲選択する場合は、プロセス名称の余白部分を選択してください。";

		// Win32API, WMI取得失敗時
		private const string lfWin32ApiFailed = 
			"ポート情報を取得できませんでした。\r\n以下の例外が発生しました。\r\n\r\n";
		private const string lfWmiFailed =
			"プロセス情報を取得できませんでした。\r\n以下の例外が発生しました。\r\n\r\n";

		#endregion

		#region MenuSystem

		// ファイルメニュー
		private const string mnFileMenu   = "ファイル(&F)";
		/// <summary>
		/// Matches lfExportAction word for word.
		/// </summary>
		private const string mnExportItem = "全一覧をCSVファイルに出力(&A)";
		private const string mnExitItem   = "終了(&X)";

		// 編集メニュー
		private const string mnEditMenu   = "編集(&E)";
		private const string mnCopyItem   = "コピー(&C)";

		// 表示メニュー
		private const string mnViewMenu   = "表示(&V)";
		/// <summary>
		/// Matches lfUpdateAction word for word.
		/// </summary>
		private const string mnRenewItem  = "最新の情報に更新(&R)";

		// ヘルプメニュー
		private const string mnHelpMenu   = "ヘルプ(&H)";
		private const string mnShowItem   = "README.TXT を表示(&H)";
		private const string mnAboutItem  = "バージョン情報(&A)";

		// README.TXT を表示
		private const string mnReadme       = "README.TXT";
		private const string mnReadmeFailed =
			"README.TXT を表示できませんでした。\r\n" +
			"README.TXT が見つからないか、TXT ファイルとアプリケーションが\r\n" +
			"関連付けられていない様です。";

		#endregion

		#region プロセス情報表示

		/// <summary>
		/// ProcessInfoForm builds its window title as pfTitle(name, pfProcessId = id).
		/// </summary>
		private const string pfTitle           = "プロセス情報";

		// ActionSystem 表示用
		private const string pfKillProcess = "プロセスの終了(&E)";
		private const string pfExportAction = "全項目をCSVファイルに出力(&A)";

		// リスト表示用
		private const string pfUnknown = "不明";
		/// <summary>
		/// pfKey and pfValue head both list columns and also form the first row of the CSV export.
		/// </summary>
		private const string pfKey     = "項目名";
		private const string pfValue   = "値";

		// リスト表示用ヘッダ
		private const string pfProcessName    = "プロセス名称";
		private const string pfProcessId      = "プロセスID";
		/// <summary>
		/// ConvertDate cuts off the time zone suffix and formats the digits as given, so the value
		/// shown is the reported time without any zone shift.
		/// </summary>
		private const string pfCreationDate   = "起動時刻(現地時刻)";
		private const string pfExecutablePath = "実行ファイルパス";
		private const string pfCommandLine    = "コマンドライン";
		private const string pfDescription    = "説明";
		private const string pfThreadCount    = "スレッド数";
		/// <summary>
		/// Both sizes are shown in kb because ConvertSize divides the byte count by 1024.
		/// </summary>
		private const string pfWorkingSetSize = "メモリ使用量(kb)";
		private const string pfPageFileUsage  = "仮想メモリサイズ(kb)";
		/// <summary>
		/// Both CPU times are shown in ms because ConvertCpuTime divides 100-nanosecond units by
		/// 10000.
		/// </summary>
		private const string pfKernelModeTime = "カーネルCPU時間(ms)";
		private const string pfUserModeTime   = "ユーザCPU時間(ms)";

		// ステータスバー表示用
		private const string pfProcessing = "プロセスを終了しています…";
		private const string pfNotifyText = "※項目をコピーするためにマウスで範囲選択する場合は、項目名の余白部分を選択してください。";

		// プロセス終了処理の確認画面表示用
		private const string pfConfirm      =
			"プロセスを終了すると、システムが不安定になる等の\r\n" +
			"予測できない結果になる場合があります。\r\n" + 
			"プロセスを終了してよろしいですか？";

		// プロセス終了処理の結果通知用
		private const string pfNoProcess    =
			"指定されたプロセス情報が取得できません。\r\n" +
			"既に終了している可能性がありますので、最新の情報に更新してください。";
		/// <summary>
		/// Reported for result PROCESS_NOT_RUNNING.
		/// </summary>
		private const string pfProcessExited =
			"指定されたプロセスは既に終了している様です。\r\n" +
			"最新の情報に更新してください。";
		/// <summary>
		/// PROCESS_TERMINATED reports this text and PROCESS_KILLED reports pfKilled; both ask the
		/// user to refresh, because the form does not reload its data.
		/// </summary>
		private const string pfTerminated =
			"指定プロセスを終了しました。最新の情報に更新してください。";
		private const string pfKilled =
			"指定プロセスを強制終了しました。最新の情報に更新してください。";
		/// <summary>
		/// Shown for FAILED_TO_TERMINATE. The user is pointed to the process ID so they can end the
		/// process by another route.
		/// </summary>
		private const string pfFailed       =
			"指定プロセスを終了できませんでした。\r\n" +
			"お手数ですが、最新の情報に更新した後に再度試していただくか、\r\n" +
			"プロセスIDを確認してタスクマネージャ等で終了させてください。";

		#endregion

		#region Summary Form

		/// <summary>
		/// Title and status text for a summary screen.
		/// </summary>
		private const string sfTitle      = "情報";

		// ステータスバー表示用
		private const string sfProcessing = "指定された処理を実行中です…";

		#endregion

		#region アクセッサ

		#region コモンメッセージのアクセッサ

		/// <summary>
		/// Each accessor below returns its constant unchanged; being static, none of them needs a
		/// Messages instance.
		/// </summary>
		public static string CloseAction {
			get { return Messages.closeAction; }
		}
		public static string ErrorDialogTitle {
			get { return Messages.errorDialogTitle; }
		}
		public static string ConfirmDialogTitle {
			get { return Messages.confirmDialogTitle; }
		}
		public static string ResultDialogTitle {
			get { return Messages.resultDialogTitle; }
		}
		public static string SaveTitle {
			get { return Messages.saveTitle; }
		}
		public static string SaveFilter {
			get { return Messages.saveFilter; }
		}
		public static string Saved {
			get { return Messages.saved; }
		}
		public static string SaveFailed {
			get { return Messages.saveFailed; }
		}
		public static string CopyFailed {
			get { return Messages.copyFailed; }
		}

		#endregion

		#region バージョン情報のアクセッサ

		/// <summary>
		/// Version screen texts.
		/// </summary>
		public static string AFTitle {
			get { return Messages.afTitle; }
		}
		public static string AFVersionTabTitle {
			get { return Messages.afVersionTabTitle; }
		}
		public static string AFLicenseTabTitle {
			get { return Messages.afLicenseTabTitle; }
		}
		public static string AFBrowseFailed {
			get { return Messages.afBrowseFailed; }
		}
		public static string AFProduct {
			get { return Messages.afProduct; }
		}
		public static string AFCopyright {
			get { return Messages.afCopyright; }
		}
		public static string AFUrl {
			get { return Messages.afUrl; }
		}
		public static string AFCredit {
			get { return Messages.afCredit; }
		}
		public static string AFLicense {
			get { return Messages.afLicense; }
		}

		#endregion

		#region ポート一覧生成画面のアクセッサ

		/// <summary>
		/// Port list screen texts.
		/// </summary>
		public static string LFTitle {
			get { return Messages.lfTitle; }
		}
		public static string LFTcpListViewTitle {
			get { return Messages.lfTcpListViewTitle; }
		}
		public static string LFUdpListViewTitle {
			get { return Messages.lfUdpListViewTitle; }
		}
		public static string LFExportAction {
			get { return Messages.lfExportAction; }
		}
		public static string LFUpdateAction {
			get { return Messages.lfUpdateAction; }
		}
		public static string LFProcessName {
			get { return Messages.lfProcessName; }
		}
		public static string LFProcessId {
			get { return Messages.lfProcessId; }
		}
		public static string LFLocalAddr {
			get { return Messages.lfLocalAddr; }
		}
		public static string LFLocalPort {
			get { return Messages.lfLocalPort; }
		}
		public static string LFRemoteAddr {
			get { return Messages.lfRemoteAddr; }
		}
		public static string LFRemotePort {
			get { return Messages.lfRemotePort; }
		}
		public static string LFPortState {
			get { return Messages.lfPortState; }
		}
		public static string LFNotifyText {
			get { return Messages.lfNotifyText; }
		}
		public static string LFWin32ApiFailed {
			get { return Messages.lfWin32ApiFailed; }
		}
		public static string LFWmiFailed {
			get { return Messages.lfWmiFailed; }
		}

		#endregion

		#region MenuSystem のアクセッサ

		/// <summary>
		/// Menu labels and the README file name.
		/// </summary>
		public static string MNFileMenu {
			get { return Messages.mnFileMenu; }
		}
		public static string MNExportItem {
			get { return Messages.mnExportItem; }
		}
		public static string MNExitItem {
			get { return Messages.mnExitItem; }
		}
		public static string MNEditMenu {
			get { return Messages.mnEditMenu; }
		}
		public static string MNCopyItem {
			get { return Messages.mnCopyItem; }
		}
		public static string MNViewMenu {
			get { return Messages.mnViewMenu; }
		}
		public static string MNRenewItem {
			get { return Messages.mnRenewItem; }
		}
		public static string MNHelpMenu {
			get { return Messages.mnHelpMenu; }
		}
		public static string MNShowItem {
			get { return Messages.mnShowItem; }
		}
		public static string MNAboutItem {
			get { return Messages.mnAboutItem; }
		}
		public static string MNReadme {
			get { return Messages.mnReadme; }
		}
		public static string MNReadmeFailed {
			get { return Messages.mnReadmeFailed; }
		}

		#endregion

		#region プロセス情報表示画面

		/// <summary>
		/// Process information screen texts, including the outcome messages chosen in
		/// NotifyKillResult.
		/// </summary>
		public static string PFTitle {
			get { return Messages.pfTitle; }
		}
		public static string PFKillProcess {
			get { return Messages.pfKillProcess; }
		}
		public static string PFExportAction {
			get { return Messages.pfExportAction; }
		}
		public static string PFUnknown {
			get { return Messages.pfUnknown; }
		}
		public static string PFKey {
			get { return Messages.pfKey; }
		}
		public static string PFValue {
			get { return Messages.pfValue; }
		}
		public static string PFProcessName {
			get { return Messages.pfProcessName; }
		}
		public static string PFProcessId {
			get { return Messages.pfProcessId; }
		}
		public static string PFCreationDate {
			get { return Messages.pfCreationDate; }
		}
		public static string PFExecutablePath {
			get { return Messages.pfExecutablePath; }
		}
		public static string PFCommandLine {
			get { return Messages.pfCommandLine; }
		}
		public static string PFDescription {
			get { return Messages.pfDescription; }
		}
		public static string PFThreadCount {
			get { return Messages.pfThreadCount; }
		}
		public static string PFWorkingSetSize {
			get { return Messages.pfWorkingSetSize; }
		}
		public static string PFPageFileUsage {
			get { return Messages.pfPageFileUsage; }
		}
		public static string PFKernelModeTime {
			get { return Messages.pfKernelModeTime; }
		}
		public static string PFUserModeTime {
			get { return Messages.pfUserModeTime; }
		}
		public static string PFProcessing {
			get { return Messages.pfProcessing; }
		}
		public static string PFNotifyText {
			get { return Messages.pfNotifyText; }
		}
		public static string PFConfirm {
			get { return Messages.pfConfirm; }
		}
		public static string PFNoProcess {
			get { return Messages.pfNoProcess; }
		}
		public static string PFProcessExited {
			get { return Messages.pfProcessExited; }
		}
		public static string PFTerminated {
			get { return Messages.pfTerminated; }
		}
		public static string PFKilled {
			get { return Messages.pfKilled; }
		}
		public static string PFFailed {
			get { return Messages.pfFailed; }
		}

		#endregion

		#region Summary Form

		/// <summary>
		/// Summary screen texts.
		/// </summary>
		public static string SFTitle {
			get { return Messages.sfTitle; }
		}
		public static string SFProcessing {
			get { return Messages.sfProcessing; }
		}

		#endregion

		#endregion
	}
}
