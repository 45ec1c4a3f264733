/*
 * Yes/No dialog listing the videos left in the previous download queue. The caller assigns
 * VideoNames before showing it and reads Yes or No from the result, with Enter meaning Yes.
 */
using System;
using System.Windows.Forms;

namespace YourFileHost2
{
	/// <summary>
	/// 前回のダウンロードキューを破棄するか尋ねるダイアログ
	/// </summary>
	public class DownloadTaskDialog : Form
	{
		private Label _lb_message;
		private TextBox _tb_names;
		private Button _btn_yes;
		private Button _btn_no;

		public DownloadTaskDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 前回のダウンロードキューの動画の名前
		/// </summary>
		public string[] VideoNames
		{
			set { _tb_names.Lines = value; }
		}

		private void InitializeComponent()
		{
			this._lb_message = new Label();
			this._tb_names = new TextBox();
			this._btn_yes = new Button();
			this._btn_no = new Button();
			this.SuspendLayout();
			// 
			// _lb_message
			// 
			this._lb_message.Location = new System.Drawing.Point(8, 8);
			this._lb_message.Name = "_lb_message";
			this._lb_message.Size = new System.Drawing.Size(328, 32);
			this._lb_message.Text = "前回中断したダウンロードを破棄して、新しく始めますか？";
			// 
			// _tb_names
			// 
			this._tb_names.Location = new System.Drawing.Point(8, 40);
			this._tb_names.Multiline = true;
			this._tb_names.Name = "_tb_names";
			this._tb_names.ReadOnly = true;
			this._tb_names.ScrollBars = ScrollBars.Both;
			this._tb_names.Size = new System.Drawing.Size(328, 152);
			this._tb_names.TabIndex = 2;
			this._tb_names.WordWrap = false;
			// 
			// _btn_yes
			// 
			this._btn_yes.DialogResult = DialogResult.Yes;
			this._btn_yes.Location = new System.Drawing.Point(152, 200);
			this._btn_yes.Name = "_btn_yes";
			this._btn_yes.Size = new System.Drawing.Size(88, 24);
			this._btn_yes.TabIndex = 0;
			this._btn_yes.Text = "はい";
			// 
			// _btn_no
			// 
			this._btn_no.DialogResult = DialogResult.No;
			this._btn_no.Location = new System.Drawing.Point(248, 200);
			this._btn_no.Name = "_btn_no";
			this._btn_no.Size = new System.Drawing.Size(88, 24);
			this._btn_no.TabIndex = 1;
			this._btn_no.Text = "いいえ";
			// 
			// DownloadTaskDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.AcceptButton = this._btn_yes;
			this.CancelButton = this._btn_no;
			this.ClientSize = new System.Drawing.Size(344, 232);
			this.Controls.AddRange(new Control[] { this._lb_message, this._tb_names, this._btn_yes, this._btn_no });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloadTaskDialog";
			this.Text = "前回のダウンロードキュー";
			this.ResumeLayout(false);
		}
	}
}
