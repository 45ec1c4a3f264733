using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Mordsith.Window
{
	/// <summary>
	/// プロセスのスレッドの一覧
	/// </summary>
	public class ProcessThreadForm : Form
	{
		private ListView _lv_threads = new ListView();

		public ProcessThreadForm()
		{
			this._lv_threads.Dock = DockStyle.Fill;
			this._lv_threads.View = View.Details;
			this._lv_threads.Columns.Add("ID", 80);
			this._lv_threads.Columns.Add("状態", 100);
			this._lv_threads.Columns.Add("プロセッサ時間", 140);
			this.Controls.Add(this._lv_threads);
			this.ClientSize = new System.Drawing.Size(340, 300);
			this.Text = "スレッド";
			this.Load += new EventHandler(this.ProcessThreadForm_Load);
		}

		private void ProcessThreadForm_Load(object sender, EventArgs e)
		{
			foreach (ProcessThread th in Process.GetCurrentProcess().Threads)
				this._lv_threads.Items.Add(new ListViewItem(new string[] {
					th.Id.ToString(), th.ThreadState.ToString(), th.TotalProcessorTime.ToString() }));
		}
	}
}
