/*
 * Runs the downloader window that gathers video URIs and hands them to one DownloadManager2 held
 * in _dm. URIs come from the start button, the link extraction dialog, the saved queue (restart)
 * or requests raised by DownloadRequestFromMSIE, and all of them pass through StartDownload.
 * StartDownload either builds a new manager or appends to the running one. Manager events then
 * update the queue box, the completed list and the buttons, and a one-second timer refreshes the
 * per-connection list view while work runs. Column widths are restored on load and saved on
 * closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using Mordsith.Window;

namespace YourFileHost2
{
	public class YFHDownloaderForm : Form
	{
		private Button _btn_start;
		private Button _btn_stop;
		private Timer _timer;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private ListView _lv_status;
		private TextBox _tb_queue;
		private TextBox _tb_complete;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.StatusBar _status_bar;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private Button _btn_open_folder;
		/// <summary>
		/// Number of videos completed since the form was created; EndOperation does not reset it.
		/// </summary>
		private int _counter = 0;
		private Button _btn_input;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private Button _btn_restart;
		private System.Windows.Forms.ContextMenu _context_menu;
		private System.Windows.Forms.MenuItem _mn_setting;

		private DownloadRequestFromMSIE _request_from_ie;
		/// <summary>
		/// Null until the first StartDownload, and replaced only once the previous manager reports
		/// IsDone.
		/// </summary>
		private DownloadManager2 _dm;
		private VideoGlue _vg;
		/// Required designer variable.

		private System.ComponentModel.IContainer components;

		public YFHDownloaderForm()
		{
			InitializeComponent();

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._btn_start = new System.Windows.Forms.Button();
			this._btn_stop = new System.Windows.Forms.Button();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._lv_status = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this._tb_queue = new System.Windows.Forms.TextBox();
			this._tb_complete = new System.Windows.Forms.TextBox();
			this._btn_open_folder = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this._status_bar = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
			this._btn_input = new System.Windows.Forms.Button();
			this._btn_restart = new System.Windows.Forms.Button();
			this._context_menu = new System.Windows.Forms.ContextMenu();
			this._mn_setting = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
			this.SuspendLayout();
			// 
			// _btn_start
			// 
			this._btn_start.BackColor = System.Drawing.SystemColors.Control;
			this._btn_start.ForeColor = System.Drawing.SystemColors.ControlText;
			this._btn_start.Location = new System.Drawing.Point(312, 24);
			this._btn_start.Name = "_btn_start";
			this._btn_start.Size = new System.Drawing.Size(104, 56);
			this._btn_start.TabIndex = 0;
			this._btn_start.Text = "ダウンロード";
			this._btn_start.Click += new System.EventHandler(this._btn_start_Click);
			// 
			// _btn_stop
			// 
			this._btn_stop.BackColor = System.Drawing.SystemColors.Control;
			this._btn_stop.Enabled = false;
			this._btn_stop.Location = new System.Drawing.Point(312, 184);
			this._btn_stop.Name = "_btn_stop";
			this._btn_stop.Size = new System.Drawing.Size(104, 24);
			this._btn_stop.TabIndex = 0;
			this._btn_stop.Text = "停止";
			this._btn_stop.Click += new System.EventHandler(this._btn_stop_Click);
			// 
			// _timer
			// 
			this._timer.Interval = 1000;
			this._timer.Tick += new System.EventHandler(this._timer_Tick);
			// 
			// _lv_status
			// 
			this._lv_status.AutoArrange = false;
			this._lv_status.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.columnHeader1,
																						  this.columnHeader2,
																						  this.columnHeader3,
																						  this.columnHeader7,
																						  this.columnHeader4,
																						  this.columnHeader5,
																						  this.columnHeader6});
			this._lv_status.FullRowSelect = true;
			this._lv_status.GridLines = true;
			this._lv_status.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._lv_status.Location = new System.Drawing.Point(8, 216);
			this._lv_status.MultiSelect = false;
			this._lv_status.Name = "_lv_status";
			this._lv_status.Size = new System.Drawing.Size(408, 168);
			this._lv_status.TabIndex = 1;
			this._lv_status.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "接続";
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "ファイル名";
			this.columnHeader2.Width = 86;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "サイズ";
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "%";
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "速度";
			this.columnHeader4.Width = 44;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "残り時間";
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "状態";
			this.columnHeader6.Width = 74;
			// 
			// _tb_queue
			// 
			this._tb_queue.AutoSize = false;
			this._tb_queue.Location = new System.Drawing.Point(8, 24);
			this._tb_queue.Multiline = true;
			this._tb_queue.Name = "_tb_queue";
			this._tb_queue.ReadOnly = true;
			this._tb_queue.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this._tb_queue.Size = new System.Drawing.Size(144, 184);
			this._tb_queue.TabIndex = 2;
			this._tb_queue.Text = "";
			this._tb_queue.WordWrap = false;
			// 
			// _tb_complete
			// 
			this._tb_complete.AutoSize = false;
			this._tb_complete.Location = new System.Drawing.Point(160, 24);
			this._tb_complete.Multiline = true;
			this._tb_complete.Name = "_tb_complete";
			this._tb_complete.ReadOnly = true;
			this._tb_complete.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this._tb_complete.Size = new System.Drawing.Size(144, 184);
			this._tb_complete.TabIndex = 2;
			this._tb_complete.Text = "";
			this._tb_complete.WordWrap = false;
			// 
			// _btn_open_folder
			// 
			this._btn_open_folder.BackColor = System.Drawing.SystemColors.Control;
			this._btn_open_folder.Location = new System.Drawing.Point(312, 120);
			this._btn_open_folder.Name = "_btn_open_folder";
			this._btn_open_folder.Size = new System.Drawing.Size(104, 24);
			this._btn_open_folder.TabIndex = 0;
			this._btn_open_folder.Text = "フォルダを開く";
			this._btn_open_folder.Click += new System.EventHandler(this._btn_open_folder_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "ダウンロード待ち";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Control;
			this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label2.Location = new System.Drawing.Point(160, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "ダウンロード済み";
			// 
			// _status_bar
			// 
			this._status_bar.Location = new System.Drawing.Point(0, 391);
			this._status_bar.Name = "_status_bar";
			this._status_bar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							this.statusBarPanel1,
																							this.statusBarPanel2,
																							this.statusBarPanel3});
			this._status_bar.ShowPanels = true;
			this._status_bar.Size = new System.Drawing.Size(424, 16);
			this._status_bar.SizingGrip = false;
			this._status_bar.TabIndex = 4;
			this._status_bar.Text = "statusBar1";
			// 
			// _btn_input
			// 
			this._btn_input.BackColor = System.Drawing.SystemColors.Control;
			this._btn_input.Location = new System.Drawing.Point(312, 152);
			this._btn_input.Name = "_btn_input";
			this._btn_input.Size = new System.Drawing.Size(104, 24);
			this._btn_input.TabIndex = 0;
			this._btn_input.Text = "リンクを抽出";
			this._btn_input.Click += new System.EventHandler(this._btn_input_Click);
			// 
			// _btn_restart
			// 
			this._btn_restart.BackColor = System.Drawing.SystemColors.Control;
			this._btn_restart.Location = new System.Drawing.Point(312, 88);
			this._btn_restart.Name = "_btn_restart";
			this._btn_restart.Size = new System.Drawing.Size(104, 24);
			this._btn_restart.TabIndex = 0;
			this._btn_restart.Text = "再開";
			this._btn_restart.Click += new System.EventHandler(this._btn_restart_Click);
			// 
			// _context_menu
			// 
			this._context_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this._mn_setting});
			// 
			// _mn_setting
			// 
			this._mn_setting.Index = 0;
			this._mn_setting.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this._mn_setting.Text = "設定...";
			this._mn_setting.Click += new System.EventHandler(this._mn_setting_Click);
			// 
			// YFHDownloaderForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(424, 407);
			this.ContextMenu = this._context_menu;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._status_bar,
																		  this.label1,
																		  this._tb_queue,
																		  this._lv_status,
																		  this._btn_start,
																		  this._btn_stop,
																		  this._tb_complete,
																		  this._btn_open_folder,
																		  this.label2,
																		  this._btn_input,
																		  this._btn_restart});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.Name = "YFHDownloaderForm";
			this.Text = "YFH Downloader";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.YFHDownloaderForm_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.YFHDownloaderForm_Closing);
			this.Load += new System.EventHandler(this.YFHDownloaderForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		private void YFHDownloaderForm_Load(object sender, System.EventArgs e)
		{
			_vg = new VideoGlue(this);
			SetColumnWidths();
			_request_from_ie = new DownloadRequestFromMSIE(this);
			_request_from_ie.EvRequest += new DownloadRequestEventHandler(OnDownloadRequestFromMSIE);
			// GetCommandLineArgs includes the executable path, so a length of 3 means exactly two
			// arguments. In that case this instance also acts as a client, after its own server
			// was started.
			_request_from_ie.StartServer();
			if (System.Environment.GetCommandLineArgs().Length == 3)
				DownloadRequestFromMSIE.StartClient();
		}
		private void YFHDownloaderForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Widths are saved on every close, and a running download is then disposed through
			// CancelDownload.
			SavePreferences();
			if (_dm != null)
				CancelDownload();
		}
		private void _btn_start_Click(object sender, System.EventArgs e)
		{
			// The stored container list takes priority. Only when it is empty are the blog's
			// videos from the last "NDaysVideo" days used, and either way they go in as container
			// URIs.
			string[] uri_list = ContainerUriList.Instance.Items;
			if (uri_list.Length <= 0)
				uri_list = BlogList.Instance.GetLastNDaysVideos(Setting.Instance.GetInteger("NDaysVideo"));
			StartDownload(uri_list, null, false);
		}
		private void _btn_input_Click(object sender, System.EventArgs e)
		{
			string[] uri_list;
			using (ExtractorDialog dlg = new ExtractorDialog())
			{
				if (dlg.ShowDialog() != DialogResult.OK)
					return;
				uri_list = dlg.VideoUris;
				if (uri_list.Length == 0)
					return;
			}
			// Extracted URIs are already video URIs, so they skip the container stage.
			StartDownload(null, uri_list, false);
		}
		private void _btn_restart_Click(object sender, System.EventArgs e)
		{
			string[] uri_list = (new DownloadQueueFile()).ReadVideoUris();
			if (uri_list.Length == 0)
			{
				MessageBox.Show("再開するダウンロード項目がありません。", "ダウンロードの再開");
				return;
			}
			// Passing true stops StartDownload from asking whether to discard the saved queue,
			// because that queue is exactly what is being resumed.
			StartDownload(null, uri_list, true);
		}
		private void _btn_stop_Click(object sender, System.EventArgs e)
		{
			if (_dm == null)
				return;
			CancelDownload();
		}
		private void _btn_open_folder_Click(object sender, System.EventArgs e)
		{
			Helper.OpenFolder();
		}
		private void _timer_Tick(object sender, System.EventArgs e)
		{
			UpdateStatusListView();
		}
		private void YFHDownloaderForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview lets the form see Alt+T (without Ctrl or Shift) even when a child control
			// has focus.
			if (e.Alt && !e.Control && !e.Shift)
			{
				switch (e.KeyCode)
				{
					case Keys.T:
						(new ProcessThreadForm()).Show();
						break;
				}
			}
		}
		private void _mn_setting_Click(object sender, System.EventArgs e)
		{
			using (var dlg = new SettingDialog())
			{
				dlg.ShowDialog();
			}
		}
		private void OnVideoCompleted(object sender, YFHDownloader2.DownloadEventArgs e)
		{
			_tb_complete.Text += String.Format("{0}{1}", e.Downloader.YFH.VideoName, System.Environment.NewLine);
			// Pre-increment makes the first completion read as 1 in status panel 1.
			_status_bar.Panels[1].Text = String.Format("DL済み({0})", ++_counter);
		}

		private void OnQueueChanged(object sender, System.EventArgs e)
		{
			UpdateQueueTextBox();
		}
		private void OnCompleted(object sender, System.EventArgs e)
		{
			EndOperation();
		}
		private void OnCancelled (object sender, System.EventArgs e)
		{
			EndOperation();
		}
		private void OnFailed(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			Mordsith.Helper.MessageBoxHelper.ShowException("ダウンロード失敗", e.Exception);
			// A failure shows the exception and then resets the UI the same way a normal finish
			// does.
			EndOperation();
		}
		private void OnDownloadRequestFromMSIE(object sender, DownloadRequestEventArgs e)
		{
			// All treats the URI as a container. Link first scans the URI text itself for video
			// page URIs and falls back to treating it as a container when none match. Select scans
			// the selected text, which may yield an empty array. Any other mode is ignored.
			switch (e.RequestInfo.DownloadMode)
			{
				case DownloadMode.All:
					StartDownload(new string[]{e.RequestInfo.URI}, null, false);
					break;
				case DownloadMode.Link:
					string[] video_uris = YFHExtractor2.ExtractVideoUris(new StringBuilder(e.RequestInfo.URI));
					if (video_uris.Length > 0)
						StartDownload(null, video_uris, false);
					else
						StartDownload(new string[]{e.RequestInfo.URI}, null, false);
					break;
				case DownloadMode.Select:
					StartDownload(null, YFHExtractor2.ExtractVideoUris(new StringBuilder(e.RequestInfo.Selection)), false);
					break;
				default:
					return;
			}
		}
		private void StartDownload(string[] container_uris, string[] video_uris, bool be_called_by_restart_button)
		{
			// A new manager is built only when none exists or the last one is done; otherwise the
			// URIs join the running queue without any prompt. When the saved queue file has
			// entries and this is not a restart, anything but Yes from the dialog drops the whole
			// request.
			if (_dm == null || _dm.IsDone)
			{
				string[] recover_uris = (new DownloadQueueFile()).ReadVideoUris();
				if (recover_uris.Length > 0 && !be_called_by_restart_button)
					if (!YesNoDisposeDownloadTask(recover_uris))
						return;

				_dm = CreateDownloadManager();
				_dm.AddContainerUri(container_uris);
				_dm.AddVideoUri(video_uris);
				_dm.Start();
			}
			else
			{
				_dm.AddContainerUri(container_uris);
				_dm.AddVideoUri(video_uris);
			}
			// Runs in both branches. Calling it again while running only repeats the same button
			// states and restarts the timer.
			StartOperation();
			UpdateQueueTextBox();
		}
		private bool YesNoDisposeDownloadTask(string[] video_uris)
		{
			using (DownloadTaskDialog dlg = new DownloadTaskDialog())
			{
				dlg.VideoNames = Helper.GetVideoNamesFromVideoUris(video_uris);
				return DialogResult.Yes == dlg.ShowDialog(this);
			}
		}
		private void SetColumnWidths()
		{
			// 幅の復元
			int[] widths = Preferences.Instance.DownloadersListViewHeaderWidths;
			// Throws when the stored width count differs from the column count (seven here), and
			// does so from the Load handler.
			if (widths.Length != _lv_status.Columns.Count)
				throw new ApplicationException("preferecesファイルの値が不正です。");

			int i = 0;
			foreach (ColumnHeader hdr in _lv_status.Columns)
				hdr.Width = widths[i++];
		}
		private void SavePreferences()
		{
			// 幅の保存
			int[] widths = new int[_lv_status.Columns.Count];
			int i = 0;
			foreach (ColumnHeader hdr in _lv_status.Columns)
				widths[i++] = hdr.Width;
			// Widths are stored in column order, the same order SetColumnWidths reads them back.
			Preferences.Instance.DownloadersListViewHeaderWidths = widths;
		}
		/// <summary>
		/// Start, restart and settings stay disabled while a manager runs, so settings cannot
		/// change mid-download.
		/// </summary>
		private void StartOperation()
		{
			_btn_restart.Enabled = false;
			_btn_start.Enabled = false;
			_mn_setting.Enabled = false;
			_btn_stop.Enabled = true;
			_timer.Start();
		}
		private void EndOperation()
		{
			_btn_restart.Enabled = true;
			_btn_start.Enabled = true;
			_mn_setting.Enabled = true;
			_btn_stop.Enabled = false;
			// One last refresh runs before the timer stops, so the list keeps the final state
			// while the queue box and panel 0 are cleared.
			UpdateStatusListView();
			_tb_queue.Text = string.Empty;
			_status_bar.Panels[0].Text = string.Empty;
			_timer.Stop();
		}
		private void CancelDownload()
		{
			// The wait cursor covers the manager's Dispose call. _dm keeps the disposed instance,
			// so StartDownload relies on IsDone to decide whether to replace it.
			Cursor.Current = Cursors.WaitCursor;
			if (_dm != null)
				_dm.Dispose();
			EndOperation();
			Cursor.Current = Cursors.Default;
		}
		private DownloadManager2 CreateDownloadManager()
		{
			// Every new manager gets the same five handlers; these are the only route by which
			// completion, cancel and failure reach EndOperation.
			var dm = new DownloadManager2(this);
			dm.Completed += new System.EventHandler(OnCompleted);
			dm.Cancelled += new System.EventHandler(OnCancelled);
			dm.Failed += new System.Threading.ThreadExceptionEventHandler(OnFailed);
			dm.EvDownloadCompleted += new YFHDownloader2.DownloadEventHandler(OnVideoCompleted);
			dm.EvQueueChanged += new EventHandler(OnQueueChanged);
			return dm;
		}
		private void UpdateStatusListView()
		{
			if (_dm == null)
				return;

			// There is one list row per downloader. Rows are added lazily as the count grows and
			// are never removed; column 0 reads "http0", "http1" and so on.
			var downloaders = _dm.GetDownloaders();
			float net_speed = 0;
			for (int i = 0; i < downloaders.Length; ++i)
			{
				if (_lv_status.Items.Count <= i)
				{
					string[] items = new string[_lv_status.Columns.Count];
					items.Initialize();
					_lv_status.Items.Add(new ListViewItem(items));
				}
				UpdateRow(_lv_status, i, 0, "http" + i);
				// An empty VideoName marks an idle connection, so its other cells are blanked and
				// it adds nothing to the total speed.
				if (downloaders[i].VideoName == string.Empty)
				{
					UpdateRow(_lv_status, i, 1, "待機中");
					UpdateRow(_lv_status, i, 2, string.Empty);
					UpdateRow(_lv_status, i, 3, string.Empty);
					UpdateRow(_lv_status, i, 4, string.Empty);
					UpdateRow(_lv_status, i, 5, string.Empty);
					UpdateRow(_lv_status, i, 6, string.Empty);
				}
				else
				{
					UpdateRow(_lv_status, i, 1, downloaders[i].VideoName);
					UpdateRow(_lv_status, i, 2, String.Format("{0}/{1}", downloaders[i].BytesReceived, downloaders[i].ContentLength));
					UpdateRow(_lv_status, i, 3, String.Format("{0} %", (int)downloaders[i].Percentage));
					UpdateRow(_lv_status, i, 4, String.Format("{0} kb/s", (int)downloaders[i].KBytesPerSecond));
					UpdateRow(_lv_status, i, 5, downloaders[i].EstimateTime.ToString());
					UpdateRow(_lv_status, i, 6, downloaders[i].Message);
					net_speed += downloaders[i].KBytesPerSecond;
				}
			}
			// The total is summed as float and truncated once: 12.7 + 30.5 = 43.2 shows as "43
			// kb/s".
			_status_bar.Panels[2].Text = String.Format("{0} kb/s", (int)net_speed);
		}
		private static void UpdateRow(ListView lv, int index, int sub_index, string text)
		{
			// Assigns only when the text changed, so unchanged cells are not rewritten on every
			// one-second tick.
			if (lv.Items[index].SubItems[sub_index].Text != text)
				lv.Items[index].SubItems[sub_index].Text = text;
		}
		private void UpdateQueueTextBox()
		{
			// The whole box is rebuilt from the manager each time. This needs _dm to be non-null,
			// which holds for both callers because StartDownload sets it first and the event comes
			// from the manager.
			StringBuilder buf = new StringBuilder(1024 * 4);
			string[] video_uri_list = _dm.GetVideoUrisInQueue();
			foreach (string uri in video_uri_list)
			{
				buf.Append(Helper.GetVideoNameFromUri(uri));
				buf.Append(System.Environment.NewLine);
			}
			_tb_queue.Text = buf.ToString();
			_status_bar.Panels[0].Text = String.Format("DL待ち({0})", video_uri_list.Length);
		}
	}
}
