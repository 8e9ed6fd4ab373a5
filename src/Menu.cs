/*
 * Builds the main window's menu bar in code, with File, Edit, View and Help menus. Their items are
 * wired either to handlers on the ListForm passed in or to handlers in this class. The form must
 * be non-null at construction, because its handler methods are bound there. The readme opens on a
 * worker thread, and the About dialog is shown modally and then disposed.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PortViewer
{
	public class Menu : MenuStrip
	{
		#region メンバ
		private ListForm form;
		#endregion

		#region コンストラクタ
		public Menu(ListForm form)
		{
			this.form = form;
			Dock = DockStyle.Top;

			ToolStripMenuItem fileMenu = new ToolStripMenuItem(Messages.MNFileMenu);
			Items.Add(fileMenu);

			ToolStripMenuItem saveItem = new ToolStripMenuItem(Messages.MNExportItem, null, form.ExportButtonClicked);
			// Ctrl+S and Ctrl+C are processed by the menu strip even while the menu is closed, so
			// these keys reach the form's handlers from anywhere in the window.
			saveItem.ShortcutKeys = Keys.S | Keys.Control;
			fileMenu.DropDownItems.Add(saveItem);

			ToolStripMenuItem exitItem = new ToolStripMenuItem(Messages.MNExitItem, null, delegate(Object sender, EventArgs e)
			{
				// Application.Exit closes every open form of the application, not only the one
				// that owns this menu.
				Application.Exit();
			});
			fileMenu.DropDownItems.Add(exitItem);

			ToolStripMenuItem editMenu = new ToolStripMenuItem(Messages.MNEditMenu);
			Items.Add(editMenu);

			ToolStripMenuItem copyItem = new ToolStripMenuItem(Messages.MNCopyItem, null, form.CopyList);
			copyItem.ShortcutKeys = Keys.C | Keys.Control;
			editMenu.DropDownItems.Add(copyItem);

			ToolStripMenuItem viewMenu = new ToolStripMenuItem(Messages.MNViewMenu);
			Items.Add(viewMenu);

			ToolStripMenuItem renewItem = new ToolStripMenuItem(Messages.MNRenewItem, null, form.UpdateButtonClicked);
			viewMenu.DropDownItems.Add(renewItem);

			ToolStripMenuItem helpMenu = new ToolStripMenuItem(Messages.MNHelpMenu);
			Items.Add(helpMenu);

			ToolStripMenuItem showItem = new ToolStripMenuItem(Messages.MNShowItem, null, ShowClicked);
			helpMenu.DropDownItems.Add(showItem);

			ToolStripMenuItem aboutItem = new ToolStripMenuItem(Messages.MNAboutItem, null, AboutClicked);
			helpMenu.DropDownItems.Add(aboutItem);
		}
		#endregion

		#region ShowClicked()
		private void ShowClicked(Object sender, EventArgs e)
		{
			// The shell launch runs on its own thread; any failure is swallowed into a fixed
			// message with no exception details.
			System.Threading.Thread thd = new System.Threading.Thread(delegate() {
				try {
					Process.Start(Messages.MNReadme);
				} catch {
					MessageBox.Show(Messages.MNReadmeFailed, Messages.ErrorDialogTitle);
				}
			});
			thd.Start();
		}
		#endregion
		#region AboutClicked()
		private void AboutClicked(Object sender, EventArgs e)
		{
			AboutForm dialog = new AboutForm();
			dialog.StartPosition = FormStartPosition.CenterParent;
			// ShowDialog blocks until the dialog closes; a form shown modally is not disposed when
			// it closes, hence the explicit Dispose.
			dialog.ShowDialog();
			dialog.Dispose();
		}
		#endregion
	}
}
