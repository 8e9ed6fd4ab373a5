/*
 * Helpers for the application's UI: reading the executable's own icon through the shell, and
 * turning ListView rows into text for the clipboard or into comma-separated lines for a writer.
 * ExtractIcon fills the AppIcon and IconImage properties of its instance. The export helpers are
 * static and need no instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PortViewer.Utilities
{
	public class Util
	{
		#region DLL
		[DllImport("shell32.dll")]
		private static extern IntPtr SHGetFileInfo(String pszPath,
		                                           uint dwFileAttributes,
		                                           ref SHFILEINFO psfi,
		                                           uint cbSizeFileInfo,
		                                           uint uFlags);
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
		#endregion
		#region 構造体
		/// <summary>
		/// Mirrors the native SHFILEINFO layout; the two fixed-length strings must keep their sizes
		/// so that Marshal.SizeOf matches what SHGetFileInfo writes.
		/// </summary>
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;
			[MarshalAs (UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs (UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}
		#endregion

		#region 定数
		/// <summary>
		/// Passing only SHGFI_ICON requests the large icon, since SHGFI_LARGEICON is zero.
		/// </summary>
		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_LARGEICON = 0x0;
		private const uint SHGFI_SMALLICON = 0x1;
		#endregion

		#region ExtractIcon()
		public bool ExtractIcon()
		{
			SHFILEINFO shInfo = new SHFILEINFO();

			// ファイル名からアイコンを取り出す
			IntPtr ret = SHGetFileInfo(Application.ExecutablePath, 0, ref shInfo,  (uint)Marshal.SizeOf(shInfo), SHGFI_ICON);
			// A zero return means no icon was produced, and the properties keep their previous
			// values, which are null on a new instance.
			if (ret != IntPtr.Zero) {
				// The shell's handle is copied into an icon that owns its own, then destroyed.
				AppIcon = (Icon)Icon.FromHandle(shInfo.hIcon).Clone();
				DestroyIcon(shInfo.hIcon);
				// IconImage is a bitmap of the same icon, for controls such as PictureBox that
				// take an Image.
				IconImage = AppIcon.ToBitmap();
				return true;
			} else {
				return false;
			}
		}
		#endregion

		#region ExportToClipBoard()
		public static void ExportToClipBoard(ListView listView)
		{
			try {
				System.Text.StringBuilder sb = new System.Text.StringBuilder("");
				// Only selected rows are copied, with sub-item texts joined by tabs and each row
				// ended by CRLF, e.g. one row "a","b" gives a, tab, b, then CRLF; with no
				// selection, an empty string is copied.
				for (int i = 0; i < listView.SelectedItems.Count; i++) {
					ListViewItem item = listView.SelectedItems[i];
					for (int j = 0; j < item.SubItems.Count; j++) {
						sb.Append(item.SubItems[j].Text);
						if (j != item.SubItems.Count - 1) {
							sb.AppendFormat("\t");
						}
					}
					sb.AppendFormat("\r\n");
				}
				// The second argument keeps the text on the clipboard after the application exits.
				Clipboard.SetDataObject(sb.ToString(), true);
			} catch (Exception ex) {
				// Clipboard errors are shown to the user rather than thrown to the caller.
				MessageBox.Show(Messages.CopyFailed + ex.ToString(),
				                Messages.ErrorDialogTitle,
				                MessageBoxButtons.OK,
				                MessageBoxIcon.Error);
			}
		}
		#endregion

		#region Properties
		public Icon AppIcon
		{
			get
			{
				return appIcon;
			}
			set
			{
				appIcon = value;
			}
		}
		public Image IconImage
		{
			get
			{
				return iconImage;
			}
			set
			{
				iconImage = value;
			}
		}
		#endregion
		#region Member
		private Icon appIcon;
		private Image iconImage;
		#endregion

		#region WriteStrings
		public static void WriteStrings(StreamWriter writer, String[] strings)
		{
			// A null writer or array writes nothing; an empty array still writes a bare line end.
			if (writer == null || strings == null) {
				return;
			}
			// Values are joined by commas exactly as they are, with no quoting, e.g. {"a","b"}
			// writes a,b and a newline.
			for (int i = 0; i < strings.Length; i++) {
				writer.Write(strings[i]);
				if (i != strings.Length - 1) {
					writer.Write(",");
				}
			}
			writer.WriteLine();
		}
		#endregion
		#region WriteList
		public static void WriteList(StreamWriter writer, ListView listView)
		{
			if (writer == null || listView == null) {
				return;
			}
			// Every row is written, selected or not, as one comma-joined line per item, with the
			// sub-item texts as they are.
			foreach (ListViewItem item in listView.Items) {
				for (int i = 0; i < item.SubItems.Count; i++) {
					writer.Write(item.SubItems[i].Text);
					if (i != item.SubItems.Count - 1) {
						writer.Write(",");
					}
				}
				writer.WriteLine();
			}
		}
		#endregion
	}
}
