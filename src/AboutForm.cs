/*
 * Builds the About dialog in code: a two-row grid holds a tab control with a version page and a
 * license page, above a close button. Each page is built by its own method and returned to the
 * constructor, which adds the pages in order. The window icon and the version page's picture both
 * come from the running executable's icon, each through a separate Util instance, and stay unset
 * if extraction fails. Clicking the link starts Run on a new thread, which opens the URL text
 * through the shell and reports any failure in a message box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PortViewer.Utilities;

namespace PortViewer
{
	public class AboutForm : Form
	{
		#region 定数
		private const int formWidth = 400;
		private const int formHeight = 250;
		#endregion

		#region コンストラクタ
		public AboutForm()
		{
			// Icon extraction can fail; in that case the form keeps its default icon.
			Util util = new Util();
			if (util.ExtractIcon()) {
				Icon = util.AppIcon;
			}

			Text = Messages.AFTitle;
			MinimumSize = new Size(formWidth, formHeight);

			// The single column and the 90/10 row split give the tab control most of the height;
			// controls added later fill the cells in order, so the tabs go in row 0 and the button
			// in row 1.
			TableLayoutPanel base_panel = new TableLayoutPanel();
			base_panel.BorderStyle = BorderStyle.Fixed3D;
			base_panel.ColumnCount = 1;
			base_panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			base_panel.Dock = DockStyle.Fill;
			base_panel.RowCount = 2;
			base_panel.RowStyles.Add(new RowStyle(SizeType.Percent, 90));
			base_panel.RowStyles.Add(new RowStyle(SizeType.Percent, 10));
			Controls.Add(base_panel);

			TabControl controlTab = new TabControl();
			controlTab.Dock = DockStyle.Fill;
			controlTab.HotTrack = true;
			TabPage versionTab = InitVersionTab();
			controlTab.TabPages.Add(versionTab);
			TabPage licenseTab = InitLicenseTab();
			controlTab.TabPages.Add(licenseTab);

			// Docked right, the auto-sized button sits at the right edge of the bottom row instead
			// of stretching across it.
			Button closeButton = new Button();
			closeButton.AutoSize = true;
			closeButton.Click += (sender, e) => { this.Close(); };
			closeButton.Dock = DockStyle.Right;
			closeButton.TabIndex = 4;
			closeButton.Text = Messages.CloseAction;

			// The order of adding decides the row, so swapping these two lines would put the
			// button on top.
			base_panel.Controls.Add(controlTab);
			base_panel.Controls.Add(closeButton);
		}
		#endregion
		#region InitVersionTab()
		private TabPage InitVersionTab()
		{
			TabPage tab = new TabPage();
			tab.Text = Messages.AFVersionTabTitle;

			// Empty labels with a fixed height act as vertical gaps in the top-down flow.
			Label spacer1 = new Label();
			spacer1.Height = 10;

			Label version = new Label();
			version.AutoSize = true;
			version.Dock = DockStyle.Fill;
			version.Text = Messages.AFProduct + Application.ProductVersion;

			Label copyright = new Label();
			copyright.AutoSize = true;
			copyright.Dock = DockStyle.Fill;
			copyright.Text = Messages.AFCopyright;

			LinkLabel url = new LinkLabel();
			url.AutoSize = true;
			url.Dock = DockStyle.Fill;
			url.Text = Messages.AFUrl;
			// Setting Text creates one default link spanning the whole text, so index 0 exists
			// here.
			url.Links[0].LinkData = Messages.AFUrl;
			url.LinkClicked += delegate(Object sender, LinkLabelLinkClickedEventArgs e)
			{
				e.Link.Visited = true;
			  	// Run opens the URL on a separate thread, so a slow shell launch does not hold up
			  	// the dialog's message loop.
			  	System.Threading.Thread thd = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
			  	thd.Start();
			};
			
			Label spacer2 = new Label();
			spacer2.Height = 10;
			
			Label credit = new Label();
			credit.AutoSize = true;
			credit.Dock = DockStyle.Fill;
			credit.Text = Messages.AFCredit;

			FlowLayoutPanel appInfo = new FlowLayoutPanel();
			appInfo.Dock = DockStyle.Fill;
			appInfo.FlowDirection = FlowDirection.TopDown;
			appInfo.Controls.Add(spacer1);
			appInfo.Controls.Add(version);
			appInfo.Controls.Add(copyright);
			appInfo.Controls.Add(url);
			appInfo.Controls.Add(spacer2);
			appInfo.Controls.Add(credit);

			// If extraction fails the picture box stays empty but still takes the 20% column.
			PictureBox picturebox = new PictureBox();
			picturebox.SizeMode = PictureBoxSizeMode.CenterImage;
			Util util = new Util();
			if (util.ExtractIcon()) {
				picturebox.Image = util.IconImage;
			}

			TableLayoutPanel panel = new TableLayoutPanel();
			panel.BorderStyle = BorderStyle.Fixed3D;
			panel.ColumnCount = 2;
			panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
			panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80));
			panel.Dock = DockStyle.Fill;
			panel.RowCount = 1;
			panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			// Added first, the picture lands in the 20% column and the text flow in the 80%
			// column.
			panel.Controls.Add(picturebox);
			panel.Controls.Add(appInfo);

			tab.Controls.Add(panel);
			return tab;
		}
		#endregion
		#region InitLicenseTab()
		private TabPage InitLicenseTab()
		{
			TabPage tab = new TabPage();
			tab.Text = Messages.AFLicenseTabTitle;

			TextBox license = new TextBox();
			// A read-only TextBox otherwise takes the grey control colour, so the white background
			// is set explicitly; with word wrap off, the license lines are not reflowed.
			license.BackColor = Color.White;
			license.BorderStyle = BorderStyle.FixedSingle;
			license.Dock = DockStyle.Fill;
			license.Multiline = true;
			license.ReadOnly = true;
			license.WordWrap = false;
			license.Text = Messages.AFLicense;

			tab.Controls.Add(license);

			return tab;
		}
		#endregion

		#region Run()
		/// <summary>
		/// Runs on a worker thread started by the link handler; any failure to start the URL is
		/// shown with the full exception text instead of propagating.
		/// </summary>
		public void Run()
		{
			try {
				System.Diagnostics.Process.Start(Messages.AFUrl);
			} catch (Exception e) {
				MessageBox.Show(Messages.AFBrowseFailed + e.ToString(), Messages.ErrorDialogTitle);
			}
		}
		#endregion
	}
}
