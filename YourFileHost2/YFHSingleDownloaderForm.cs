/*
 * Downloads a single video to a path the user picks in a save dialog, with any existing file at
 * that path deleted first. VideoUri must be set before the form is shown. After that, a
 * YFHDownloader2 is started and a timer copies its progress into the label, status bar and
 * progress bar. On completion the form closes; on failure it restarts the download while retries
 * are enabled and remain, otherwise it reports the error. Closing the form cancels any downloader
 * and waits for its thread.
 */
using System;
using System.Windows.Forms;
using Mordsith.Helper;
using System.Diagnostics;
using System.IO;

namespace YourFileHost2 {
	/// <summary>
	/// ビデオを1つダウンロードするためのフォーム
	/// </summary>
	public partial class YFHSingleDownloaderForm : Form {
		private YFHDownloader2 _downloader = null;
		private string _video_uri = String.Empty;
		/// <summary>
		/// OnFailed takes one from this per retry, so the default of 10 allows ten restarts after
		/// the first attempt.
		/// </summary>
		private int _retry_count = 10; //リトライ回数
		private string _save_path;

		public YFHSingleDownloaderForm() {
			InitializeComponent();
		}

		public string VideoUri {
			get {
				return _video_uri;
			}
			set {
				// Anything YFHExtractor2.MatchVideoUri rejects throws before the URI is stored.
				if ( !YFHExtractor2.MatchVideoUri(value) ) {
					throw new ArgumentException();
				}
				// Stores the URI and sets the title to the name derived from it in one statement.
				this.Text = Helper.GetVideoNameFromUri(_video_uri = value);
			}
		}

		/// <summary>
		/// ビデオの名前を返す
		/// </summary>
		public string VideoName {
			get {
				// Reads the window title, so once a save path is chosen this returns the chosen
				// file name.
				return this.Text;
			}
		}

		#region "イベントハンドラ"

		//キャンセルボタン押下
		private void _btn_cancel_Click(object sender, EventArgs e) {
			Close();
		}

		private void YFHSingleDownloaderForm_Load(object sender, EventArgs e) {
			// The URI field starts empty, so this catches a form shown before VideoUri was set.
			if ( _video_uri == String.Empty )
				throw new InvalidOperationException("フォームを起動する前にVideoUriを設定してください");

			using ( SaveFileDialog sfd = new SaveFileDialog() ) {
				sfd.AddExtension = true;
				sfd.CheckFileExists = false;
				sfd.CheckPathExists = true;
				sfd.CreatePrompt = false;
				sfd.DefaultExt = Path.GetExtension(this.VideoName);
				sfd.DereferenceLinks = true;
				sfd.FileName = this.VideoName;
				sfd.Filter = String.Format("{0} | *.{1}", this.VideoName, sfd.DefaultExt);
				sfd.OverwritePrompt = true;
				sfd.RestoreDirectory = true;
				sfd.ShowHelp = false;
				sfd.Title = "名前を付けて保存";
				sfd.ValidateNames = true;

				// Cancelling the dialog closes the form before any downloader exists.
				if ( DialogResult.OK != sfd.ShowDialog(this) ) {
					Close();
					return;
				}
				else {
					this.Text = Path.GetFileName(sfd.FileName);
					_save_path = sfd.FileName;
					//同名のファイルがあると、ダウンローダーが上手くいかないので消しておく
					if ( File.Exists(sfd.FileName) ) {
						try {
							File.Delete(sfd.FileName);
						}
						catch ( Exception ex ) {
							MessageBoxHelper.ShowException(this, "ファイルを上書きできません", ex);
							Close();
							return;
						}
					}
				}

				// Reached only after a path is chosen and any existing file is removed.
				StartDownload();
			}
		}

		private void _timer_Tick(object sender, System.EventArgs e) {
			// The timer only starts inside StartDownload, once a downloader has been assigned.
			if ( _downloader == null )
				return;

			_lb_message.Text = _downloader.StatusMessage;
			_status_bar.Panels[0].Text = String.Format("{0}/{1}", _downloader.BytesReceived, _downloader.ContentLength);
			_status_bar.Panels[1].Text = String.Format("{0}kb/s", (int)_downloader.KBytesPerSecond);
			_status_bar.Panels[2].Text = _downloader.EstimateTime.ToString();
			// A length of 0 or less leaves the bar untouched; with 1,000,000 of 4,000,000 bytes
			// received, the bar shows a quarter.
			if ( _downloader.ContentLength > 0 ) {
				_pb_progress.Maximum = (int)_downloader.ContentLength;
				_pb_progress.Minimum = 0;
				_pb_progress.Value = (int)_downloader.BytesReceived;
			}
		}

		//フォルダを開く
		private void _btn_open_folder_Click(object sender, System.EventArgs e) {
			using ( Process process = new Process() ) {
				// Starts the directory path of the saved file as a process, which opens that
				// folder.
				process.StartInfo.FileName = Path.GetDirectoryName(_save_path);
				process.Start();
			}
		}

		private void YFHSingleDownloaderForm_Closed(object sender, System.EventArgs e) {
			// No downloader exists if the save dialog was cancelled or the old file could not be
			// deleted.
			if ( _downloader == null )
				return;

			//スレッドが終了するまで待つ
			_downloader.CancelAndWait();
		}

		//ダウンロード完了時の処理
		private void OnCompleted(object sender, YFHDownloader2.DownloadEventArgs e) {
			Close();
		}

		//ダウンロードに失敗したときの処理
		private void OnFailed(object sender, YFHDownloader2.DownloadExceptionEventArgs e) {
			// With the count at 10, ten failures each take one and restart; a further failure at 0
			// shows the error.
			if ( _cb_retry.Checked && _retry_count > 0 ) {
				--_retry_count;
				//もう一度やる
				StartDownload();
				return;
			}

			//リトライしない、リトライ回数使い果たした場合はエラー終了
			MessageBoxHelper.ShowException(this, "ダウンロードに失敗しました", e.Exception);
			Close();
		}

		#endregion //"イベントハンドラ終わり"

		/// <summary>
		/// ダウンローダを初期化して起動
		/// </summary>
		private void StartDownload() {
			if ( _retry_count < 0 ) {
				Close();
				return;
			}

			// A still-running downloader is cancelled and waited on, so only one runs at a time.
			if ( _downloader != null && !_downloader.IsDone ) {
				_downloader.CancelAndWait();
			}

			string file_name = Path.GetFileName(_save_path);
			string dir = Path.GetDirectoryName(_save_path);
			_downloader = new YFHDownloader2(this, _video_uri, dir, file_name);
			// Handlers are attached before Start so that completion or failure is reported here.
			_downloader.EvCompleted += new YFHDownloader2.DownloadEventHandler(OnCompleted);
			_downloader.EvFailed += new YFHDownloader2.DownloadExceptionEventHandler(OnFailed);
			_downloader.Start();
			// Polls once per second, the interval set in the designer.
			_timer.Start();
		}
	}
}
