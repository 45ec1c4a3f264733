/*
 * Edits four switches of the shared Setting instance. The constructor copies them into check
 * boxes, and only the OK click writes them back, so Cancel or closing the window leaves the
 * settings as they were.
 */
using System;
using System.Windows.Forms;

namespace YourFileHost2
{
	/// <summary>
	/// 設定ダイアログ
	/// </summary>
	public class SettingDialog : Form
	{
		private CheckBox _cb_msie_context_menu;
		private CheckBox _cb_exclude_ng_video;
		private CheckBox _cb_exclude_ng_word;
		private CheckBox _cb_exclude_previously_downloaded;
		private Button _btn_ok;
		private Button _btn_cancel;

		public SettingDialog()
		{
			InitializeComponent();
			Setting s = Setting.Instance;
			_cb_msie_context_menu.Checked = s.MSIEContextMenu;
			_cb_exclude_ng_video.Checked = s.ExcludeNgVideo;
			_cb_exclude_ng_word.Checked = s.ExcludeNgWord;
			_cb_exclude_previously_downloaded.Checked = s.ExcludePreviouslyDonwloaded;
		}

		/// <summary>
		/// Runs when OK is clicked, before ShowDialog returns OK to the caller, so the settings are
		/// already stored when the caller continues.
		/// </summary>
		private void _btn_ok_Click(object sender, EventArgs e)
		{
			Setting s = Setting.Instance;
			s.MSIEContextMenu = _cb_msie_context_menu.Checked;
			s.ExcludeNgVideo = _cb_exclude_ng_video.Checked;
			s.ExcludeNgWord = _cb_exclude_ng_word.Checked;
			s.ExcludePreviouslyDonwloaded = _cb_exclude_previously_downloaded.Checked;
		}

		/// <summary>
		/// Builds one check box at a fixed left edge and width. Callers pass y values 24 apart (12,
		/// 36, 60, 84) to stack the boxes.
		/// </summary>
		private static CheckBox CreateCheckBox(string name, string text, int y)
		{
			CheckBox cb = new CheckBox();
			cb.Location = new System.Drawing.Point(16, y);
			cb.Name = name;
			cb.Size = new System.Drawing.Size(280, 20);
			cb.Text = text;
			return cb;
		}

		private void InitializeComponent()
		{
			this._cb_msie_context_menu = CreateCheckBox("_cb_msie_context_menu", "インターネットエクスプローラーのメニューを使う", 12);
			this._cb_exclude_ng_video = CreateCheckBox("_cb_exclude_ng_video", "NG動画をダウンロードしない", 36);
			this._cb_exclude_ng_word = CreateCheckBox("_cb_exclude_ng_word", "NGワードを含む動画をダウンロードしない", 60);
			this._cb_exclude_previously_downloaded = CreateCheckBox("_cb_exclude_previously_downloaded", "ダウンロード済みの動画をダウンロードしない", 84);
			this._btn_ok = new Button();
			this._btn_cancel = new Button();
			this.SuspendLayout();
			// 
			// _btn_ok
			// 
			this._btn_ok.DialogResult = DialogResult.OK;
			this._btn_ok.Location = new System.Drawing.Point(112, 116);
			this._btn_ok.Name = "_btn_ok";
			this._btn_ok.Size = new System.Drawing.Size(88, 24);
			this._btn_ok.Text = "OK";
			this._btn_ok.Click += new EventHandler(this._btn_ok_Click);
			// 
			// _btn_cancel
			// 
			this._btn_cancel.DialogResult = DialogResult.Cancel;
			this._btn_cancel.Location = new System.Drawing.Point(208, 116);
			this._btn_cancel.Name = "_btn_cancel";
			this._btn_cancel.Size = new System.Drawing.Size(88, 24);
			this._btn_cancel.Text = "キャンセル";
			// 
			// SettingDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.AcceptButton = this._btn_ok;
			this.CancelButton = this._btn_cancel;
			this.ClientSize = new System.Drawing.Size(304, 148);
			this.Controls.AddRange(new Control[] { this._cb_msie_context_menu, this._cb_exclude_ng_video,
				this._cb_exclude_ng_word, this._cb_exclude_previously_downloaded, this._btn_ok, this._btn_cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingDialog";
			this.Text = "設定";
			this.ResumeLayout(false);
		}
	}
}
