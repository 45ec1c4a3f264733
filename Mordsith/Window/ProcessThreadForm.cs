/*
 * Shows a window listing the current process's threads with their ID, state and processor time. On
 * load it first asks System.Diagnostics for the threads. If that adds no rows and /proc/self/task
 * exists, it reads each thread's stat file instead.
 */
using System;
using System.Diagnostics;
using System.IO;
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
				if (th != null) AddThread(th.Id.ToString(), th.ThreadState.ToString(), th.TotalProcessorTime);
			// Mono では ProcessThread が得られないので /proc から読む
			if (this._lv_threads.Items.Count == 0 && Directory.Exists("/proc/self/task"))
				foreach (string dir in Directory.GetDirectories("/proc/self/task"))
				{
					// Taking the text after ')' skips the pid and command name. That text starts
					// with a space, so index 0 of the split is empty.
					string[] stat = File.ReadAllText(Path.Combine(dir, "stat")).Split(')')[1].Split(' ');
					// Index 1 is the state letter. Indexes 12 and 13 are user and system CPU time
					// in clock ticks, each tick counted as 10 ms; for example, 30 + 20 ticks shows
					// as 500 ms.
					AddThread(Path.GetFileName(dir), stat[1], TimeSpan.FromMilliseconds((long.Parse(stat[12]) + long.Parse(stat[13])) * 10));
				}
		}

		private void AddThread(string id, string state, TimeSpan time)
		{
			this._lv_threads.Items.Add(new ListViewItem(new string[] { id, state, time.ToString() }));
		}
	}
}
