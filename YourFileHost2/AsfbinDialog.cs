/*
 * Modal dialog that asks for the path of the program used to join videos. The user types the path
 * or picks it with a file browser. The caller reads AsfbinPath after OK, and Enter and Escape act
 * as OK and Cancel.
 */
using System;
using System.Windows.Forms;

namespace YourFileHost2
{
	/// <summary>
	/// asfbin.exe の場所を尋ねるダイアログ
	/// </summary>
	public class AsfbinDialog : Form
	{
		private Label _lb_message;
		private TextBox _tb_path;
		private Button _btn_browse;
		private Button _btn_ok;
		private Button _btn_cancel;

		public AsfbinDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// asfbin.exe のパス
		/// </summary>
		public string AsfbinPath
		{
			get { return _tb_path.Text; }
		}

		private void _btn_browse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.Filter = "asfbin.exe|asfbin.exe|すべてのファイル|*.*";
				ofd.Title = "asfbin.exe の場所";
				// Only a confirmed choice replaces the text box; cancelling the browser keeps
				// whatever was typed.
				if (ofd.ShowDialog(this) == DialogResult.OK)
					_tb_path.Text = ofd.FileName;
			}
		}

		private void InitializeComponent()
		{
			this._lb_message = new Label();
			this._tb_path = new TextBox();
			this._btn_browse = new Button();
			this._btn_ok = new Button();
			this._btn_cancel = new Button();
			this.SuspendLayout();
			// 
			// _lb_message
			// 
			this._lb_message.Location = new System.Drawing.Point(8, 8);
			this._lb_message.Name = "_lb_message";
			this._lb_message.Size = new System.Drawing.Size(400, 16);
			this._lb_message.Text = "動画を結合する asfbin.exe の場所を指定してください。";
			// 
			// _tb_path
			// 
			this._tb_path.Location = new System.Drawing.Point(8, 32);
			this._tb_path.Name = "_tb_path";
			this._tb_path.Size = new System.Drawing.Size(304, 19);
			this._tb_path.TabIndex = 0;
			// 
			// _btn_browse
			// 
			this._btn_browse.Location = new System.Drawing.Point(320, 30);
			this._btn_browse.Name = "_btn_browse";
			this._btn_browse.Size = new System.Drawing.Size(88, 24);
			this._btn_browse.TabIndex = 1;
			this._btn_browse.Text = "参照...";
			this._btn_browse.Click += new EventHandler(this._btn_browse_Click);
			// 
			// _btn_ok
			// 
			this._btn_ok.DialogResult = DialogResult.OK;
			this._btn_ok.Location = new System.Drawing.Point(224, 64);
			this._btn_ok.Name = "_btn_ok";
			this._btn_ok.Size = new System.Drawing.Size(88, 24);
			this._btn_ok.TabIndex = 2;
			this._btn_ok.Text = "OK";
			// 
			// _btn_cancel
			// 
			this._btn_cancel.DialogResult = DialogResult.Cancel;
			this._btn_cancel.Location = new System.Drawing.Point(320, 64);
			this._btn_cancel.Name = "_btn_cancel";
			this._btn_cancel.Size = new System.Drawing.Size(88, 24);
			this._btn_cancel.TabIndex = 3;
			this._btn_cancel.Text = "キャンセル";
			// 
			// AsfbinDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.AcceptButton = this._btn_ok;
			this.CancelButton = this._btn_cancel;
			this.ClientSize = new System.Drawing.Size(416, 96);
			this.Controls.AddRange(new Control[] { this._lb_message, this._tb_path, this._btn_browse, this._btn_ok, this._btn_cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AsfbinDialog";
			this.Text = "asfbin.exe の設定";
			this.ResumeLayout(false);
		}
	}
}
