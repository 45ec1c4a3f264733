namespace YourFileHost2 {
	partial class YFHSingleDownloaderForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label _lb_message;
		private System.Windows.Forms.ProgressBar _pb_progress;
		private System.Windows.Forms.Button _btn_cancel;
		private System.Windows.Forms.Button _btn_open_folder;
		private System.Windows.Forms.CheckBox _cb_retry;
		private System.Windows.Forms.Timer _timer;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private System.Windows.Forms.StatusBar _status_bar;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._lb_message = new System.Windows.Forms.Label();
			this._pb_progress = new System.Windows.Forms.ProgressBar();
			this._btn_cancel = new System.Windows.Forms.Button();
			this._btn_open_folder = new System.Windows.Forms.Button();
			this._cb_retry = new System.Windows.Forms.CheckBox();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._status_bar = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
			this.SuspendLayout();
			// 
			// _lb_message
			// 
			this._lb_message.AutoSize = true;
			this._lb_message.Location = new System.Drawing.Point(24, 16);
			this._lb_message.Name = "_lb_message";
			this._lb_message.Size = new System.Drawing.Size(0, 12);
			this._lb_message.TabIndex = 0;
			// 
			// _pb_progress
			// 
			this._pb_progress.Location = new System.Drawing.Point(16, 40);
			this._pb_progress.Name = "_pb_progress";
			this._pb_progress.Size = new System.Drawing.Size(320, 16);
			this._pb_progress.TabIndex = 1;
			// 
			// _btn_cancel
			// 
			this._btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btn_cancel.Location = new System.Drawing.Point(248, 96);
			this._btn_cancel.Name = "_btn_cancel";
			this._btn_cancel.Size = new System.Drawing.Size(96, 24);
			this._btn_cancel.TabIndex = 2;
			this._btn_cancel.Text = "キャンセル";
			this._btn_cancel.Click += new System.EventHandler(this._btn_cancel_Click);
			// 
			// _btn_open_folder
			// 
			this._btn_open_folder.Location = new System.Drawing.Point(144, 96);
			this._btn_open_folder.Name = "_btn_open_folder";
			this._btn_open_folder.Size = new System.Drawing.Size(96, 24);
			this._btn_open_folder.TabIndex = 2;
			this._btn_open_folder.Text = "フォルダを開く";
			this._btn_open_folder.Click += new System.EventHandler(this._btn_open_folder_Click);
			// 
			// _cb_retry
			// 
			this._cb_retry.Checked = true;
			this._cb_retry.CheckState = System.Windows.Forms.CheckState.Checked;
			this._cb_retry.Location = new System.Drawing.Point(16, 64);
			this._cb_retry.Name = "_cb_retry";
			this._cb_retry.Size = new System.Drawing.Size(208, 16);
			this._cb_retry.TabIndex = 3;
			this._cb_retry.Text = "成功するまでリトライ（10回まで）";
			// 
			// _timer
			// 
			this._timer.Interval = 1000;
			this._timer.Tick += new System.EventHandler(this._timer_Tick);
			// 
			// _status_bar
			// 
			this._status_bar.Location = new System.Drawing.Point(0, 127);
			this._status_bar.Name = "_status_bar";
			this._status_bar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {this.statusBarPanel1, this.statusBarPanel2, this.statusBarPanel3});
			this._status_bar.ShowPanels = true;
			this._status_bar.Size = new System.Drawing.Size(352, 16);
			this._status_bar.SizingGrip = false;
			this._status_bar.TabIndex = 4;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Width = 160;
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.Width = 90;
			// 
			// YFHSingleDownloaderForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this._btn_cancel;
			this.ClientSize = new System.Drawing.Size(352, 143);
			this.Controls.Add(this._status_bar);
			this.Controls.Add(this._cb_retry);
			this.Controls.Add(this._btn_cancel);
			this.Controls.Add(this._pb_progress);
			this.Controls.Add(this._lb_message);
			this.Controls.Add(this._btn_open_folder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "YFHSingleDownloaderForm";
			this.Load += new System.EventHandler(this.YFHSingleDownloaderForm_Load);
			this.Closed += new System.EventHandler(this.YFHSingleDownloaderForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
