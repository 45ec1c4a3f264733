/*
 * Dialog where the user pastes free text. VideoUris runs the extractor over the current text each
 * time it is read, so the text box is the only state kept.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace YourFileHost2
{
	/// <summary>
	/// 貼り付けたテキストから動画のリンクを抽出するダイアログ
	/// </summary>
	public class ExtractorDialog : Form
	{
		private TextBox _tb_text;
		private Button _btn_ok;
		private Button _btn_cancel;

		public ExtractorDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// テキストに含まれる動画URI
		/// </summary>
		public string[] VideoUris
		{
			get { return YFHExtractor2.ExtractVideoUris(new StringBuilder(_tb_text.Text)); }
		}

		private void InitializeComponent()
		{
			this._tb_text = new TextBox();
			this._btn_ok = new Button();
			this._btn_cancel = new Button();
			this.SuspendLayout();
			// 
			// _tb_text
			// 
			this._tb_text.Location = new System.Drawing.Point(8, 8);
			this._tb_text.Multiline = true;
			this._tb_text.Name = "_tb_text";
			this._tb_text.ScrollBars = ScrollBars.Both;
			this._tb_text.Size = new System.Drawing.Size(408, 200);
			this._tb_text.TabIndex = 0;
			this._tb_text.WordWrap = false;
			// 
			// _btn_ok
			// 
			this._btn_ok.DialogResult = DialogResult.OK;
			this._btn_ok.Location = new System.Drawing.Point(232, 216);
			this._btn_ok.Name = "_btn_ok";
			this._btn_ok.Size = new System.Drawing.Size(88, 24);
			this._btn_ok.TabIndex = 1;
			this._btn_ok.Text = "OK";
			// 
			// _btn_cancel
			// 
			this._btn_cancel.DialogResult = DialogResult.Cancel;
			this._btn_cancel.Location = new System.Drawing.Point(328, 216);
			this._btn_cancel.Name = "_btn_cancel";
			this._btn_cancel.Size = new System.Drawing.Size(88, 24);
			this._btn_cancel.TabIndex = 2;
			this._btn_cancel.Text = "キャンセル";
			// 
			// ExtractorDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.AcceptButton = this._btn_ok;
			this.CancelButton = this._btn_cancel;
			this.ClientSize = new System.Drawing.Size(424, 248);
			this.Controls.AddRange(new Control[] { this._tb_text, this._btn_ok, this._btn_cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExtractorDialog";
			this.Text = "リンクを抽出（テキストを貼り付けてください）";
			this.ResumeLayout(false);
		}
	}
}
