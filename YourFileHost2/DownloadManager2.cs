/*
 * Runs on the AsyncOperation worker thread to turn queued container URIs into video URIs and
 * download those in parallel slots. DoExtract handles one container at a time, and each match from
 * YFHExtractor2 goes through AddVideoUri, which filters and enqueues it. DoDownload fills every
 * empty or finished slot from the video queue. The extractor and downloader completion handlers
 * call DoDownload again, so freed slots refill without waiting for the loop. DoWork repeats
 * extraction and downloading every second until IsWorking is false or cancellation is requested,
 * then saves unfinished URIs through DownloadQueueFile.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using Mordsith.Util;
using AsyncOperation = Mordsith.Util.AsyncOperation;

namespace YourFileHost2
{
	/// <summary>
	/// WaitHandle.WaitAny() は64オブジェクトの制限がある。
	/// そのため、Queueが満タンのまま ManualResetEvent をWaitAny する方式は使えない。
	/// 
	/// 「ダウンロードキュー」
	/// 動画URIを溜めておくQueue。次にダウンロードすべき動画URIが返ってくる。
	/// [維持される情報] 次にダウンロードすべき動画URIのリスト
	/// 
	/// 「ダウンローダプール」
	/// Downloaderを包含し、任意の項目が空になったら新たなDownloaderを立ち上げる。
	/// [維持される情報] ダウンロード中の動画URIのリスト、ダウンロード待ちの動画URIのリスト
	/// 
	/// 「コンテナキュー」
	/// ダウンロードすべきコンテナを溜めておくQueue。
	/// [維持される情報] ダウンロードすべきコンテナのリスト
	/// 
	/// すべてのキューとプールが空になったら終了。
	/// </summary>
	public class DownloadManager2 : AsyncOperation, IDisposable
	{
		/// <summary>
		///   YFH resolves slot availability from a single user IP Address (i.e, no dynamic-allocation for
		///   unloged in users). Please note that downloading big amounts of data using multiple downloads
		///   won't increase the download speed as all the max_slots are used by one ip.
		///   http://web.archive.org/web/20060722225836/yourfilehost.com/support.aspx
		/// いくつもバックエンドを増やしても速度は変わらなかった。
		/// そこで~/.packetcounter にアクセスしてみたニャ。
		/// すると使用状況がわかった。
		/// 最大ダウンロードスロット数は、10本ニャ。
		/// </summary>
		private static readonly int    RetryCount;

		/// <summary>
		/// One slot per allowed connection. Null means never used, and DoDownload reuses a slot
		/// whose downloader IsDone. The array is locked as itself, which is also its SyncRoot.
		/// </summary>
		private readonly YFHDownloader2[]  _rg_downloader;
		private readonly Queue  _rg_video_uri      = Queue.Synchronized(new Queue());
		private readonly Queue  _rg_container_uri  = Queue.Synchronized(new Queue());
		/// <summary>
		/// Maps a video name to its remaining retries; only OnDownloadFailed reads and writes it.
		/// </summary>
		private readonly SortedList _rg_failed_video    = new SortedList();
		private readonly string _save_directory;

		private       YFHExtractor2 _current_extractor;

		/// <summary>
		/// 解凍完了。
		/// </summary>
		public event EventHandler EvExtractCompleted;

		/// <summary>
		/// ダウンロード完了
		/// </summary>
		public event YFHDownloader2.DownloadEventHandler EvDownloadCompleted;

		public event EventHandler EvQueueChanged;

		public DownloadManager2(ISynchronizeInvoke target) : base(target)
		{
			// The static constructor has already capped DefaultConnectionLimit before this runs,
			// so the slot count follows the ConnectionLimit setting up to 10.
			_rg_downloader    = new YFHDownloader2[ServicePointManager.DefaultConnectionLimit];
			_save_directory   = Setting.Instance.GetString("SaveDirectory");
			if (!Directory.Exists(_save_directory)) Directory.CreateDirectory(_save_directory);
		}

		static DownloadManager2()
		{
			// ダウンロード上限（並行ダウンロード数の最大値です）
			int limit = Setting.Instance.GetInteger("ConnectionLimit");
			ServicePointManager.DefaultConnectionLimit = limit > 10 ? 10 : limit;

			// リトライ
			int retry = Setting.Instance.GetInteger("RetryCount");
			// Settings of 0 or below mean a failed video is never requeued.
			RetryCount = retry > 10 ? 10 : retry;

			// Raises the thread pool's minimum to 40 worker and 10 I/O threads, so the pool
			// creates that many on demand without its gradual ramp-up.
			ThreadPool.SetMinThreads(40, 10);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
	
		private YFHExtractor2 CurrentExtractor { get { lock (this) { return _current_extractor; } } set { lock (this) { _current_extractor = value; } } }
	
		private bool HasDownloaded
		{
			get
			{
				// True when every used slot has finished, including when no slot was ever used.
				lock (_rg_downloader)
				{
					for (int i = 0; i < _rg_downloader.Length; i++) 
					{
						if (_rg_downloader[i] != null && !_rg_downloader[i].IsDone) return false;
					}

					return true;
				}
			}
		}

		private void OnExtractMatch(object sender, MatchEventArgs e)
		{
			if (this.CancelRequested) return;

			AddVideoUri(e.VideoUri);
		}

		/// <summary>
		/// Starts downloads as soon as a container finishes, because DoWork stays inside DoExtract
		/// until the whole container queue is empty.
		/// </summary>
		private void OnExtractCompleted(object sender, ExtractorEventArgs e)
		{
			if (this.CancelRequested) return;

			DoDownload();
			FireQueueChanged();
		}

		private void OnDownloadCompleted(object sender, YFHDownloader2.DownloadEventArgs e)
		{
			if (this.CancelRequested) return;

			// Recording the name lets ShouldDownload skip it later when
			// ExcludePreviouslyDonwloaded is set; DoDownload then refills the freed slot.
			DownloadedVideoList.Instance.Add(e.Downloader.YFH.VideoName);
			Helper.WriteDownloadLog(e.Downloader, true, null);
			DoDownload();
		}

		private void OnDownloadFailed(object sender, YFHDownloader2.DownloadExceptionEventArgs e)
		{
			if (this.CancelRequested) return;

			Helper.WriteDownloadLog(e.Downloader, false, e.Exception);

			// 再試行
			string key = e.Downloader.YFH.VideoName;
			// With RetryCount 3, the first failure stores 3 and requeues, and later failures store
			// 2, 1 and then 0, so the video is tried four times in all. The requeued URI bypasses
			// AddVideoUri's duplicate and filter checks.
			if (!_rg_failed_video.Contains(key)) 
			{
				_rg_failed_video.Add(key, RetryCount);
			} 
			else
			{
				_rg_failed_video[key] = (int)_rg_failed_video[key] - 1;
			}
			if ((int)_rg_failed_video[key] > 0)
			{
				_rg_video_uri.Enqueue(e.Downloader.YFH.EncodedUri);
			}

			DoDownload();
		}

		private void FireQueueChanged()
		{
			lock (this)
			{
				this.FireAsync(EvQueueChanged, this, EventArgs.Empty);
			}
		}

		#region DoWork

		private void DoExtract()
		{
			if (this.CancelRequested) return;

			while (_rg_container_uri.Count > 0)
			{
				if (this.CancelRequested) return;

				// The URI stays at the head of the queue while its extractor runs, so
				// AddContainerUri rejects it as a duplicate and IsWorking still sees work. It is
				// dequeued only after WaitUntilDone.
				this.CurrentExtractor = new YFHExtractor2(this.Target, (string)_rg_container_uri.Peek());
				this.CurrentExtractor.EvMatch += new MatchEventHandler(OnExtractMatch);
				this.CurrentExtractor.EvComplete += new ExtractorEventHandler(OnExtractCompleted);
				this.CurrentExtractor.Completed += EvExtractCompleted;
				this.CurrentExtractor.Start();
				CurrentExtractor.WaitUntilDone();

				_rg_container_uri.Dequeue();
			}
		}

		private void DoDownload()
		{
			if (this.CancelRequested) return;
			// A cheap check before taking the slot lock. The count is checked again under the
			// queue's SyncRoot because handlers on other threads may dequeue first.
			if (_rg_video_uri.Count == 0) return;

			lock (_rg_downloader)
			{
				for (int i = 0; i < _rg_downloader.Length; i++)
				{
					if (this.CancelRequested) return;

					if (_rg_downloader[i] == null || _rg_downloader[i].IsDone)
					{
						lock (_rg_video_uri.SyncRoot)
						{
							// Returning here leaves the remaining free slots for the next call.
							if (_rg_video_uri.Count == 0) return;

							_rg_downloader[i] = new YFHDownloader2(this.Target, (string)_rg_video_uri.Dequeue(), _save_directory);
						}

						_rg_downloader[i].EvCompleted += new YFHDownloader2.DownloadEventHandler(OnDownloadCompleted);
						_rg_downloader[i].EvCompleted += this.EvDownloadCompleted;
						_rg_downloader[i].EvFailed    += new YFHDownloader2.DownloadExceptionEventHandler(OnDownloadFailed);

						_rg_downloader[i].Start();
						FireQueueChanged();
					}
				}
			}
		}

		// 続行すべきか（WorkerThread用）
		private bool IsWorking
		{
			get
			{
				lock (this)
				{
					// Work remains while either queue has items, the current extractor is still
					// running, or any slot's download has not finished.
					return (
						_rg_video_uri.Count > 0  ||                    // ダウンロードすべき動画URIがあった場合
						_rg_container_uri.Count > 0  ||                // 解凍すべきコンテナURIがあった場合
						this.CurrentExtractor != null && !this.CurrentExtractor.IsDone  ||  // 解凍が終わっていない場合
						!HasDownloaded                                // ダウンロードが終わっていない場合
						);
				}
			}
		}

		protected override void DoWork()
		{
			// The do-while makes one pass even with empty queues, and each pass sleeps a second
			// before polling again.
			do
			{
				DoExtract();
				DoDownload();

				if (this.CancelRequested) break;

				Thread.Sleep(1000);
			} while (IsWorking);

			// On cancel, every extractor and downloader is cancelled before any is disposed, and
			// AcknowledgeCancel comes last. The queue is saved on both paths.
			if (this.CancelRequested) 
			{
				if (this.CurrentExtractor != null) this.CurrentExtractor.Cancel();
				lock (_rg_downloader) { foreach (var d in _rg_downloader) if (d != null) d.Cancel(); }
				if (this.CurrentExtractor != null) this.CurrentExtractor.Dispose();
				lock (_rg_downloader) { foreach (var d in _rg_downloader) if (d != null) d.Dispose(); }
				AcknowledgeCancel();
			}
			// 現在のキューをファイルに保存する
			SaveDownloadQueue();
		}

		private void SaveDownloadQueue()
		{
			// ダウンロードが中断された動画
			ArrayList uri_list = new ArrayList(_rg_video_uri.Count + _rg_downloader.Length);
			lock (_rg_downloader.SyncRoot)
			{
				// Every slot that is not Completed, failed ones included, is collected first. Any
				// URI held by a Completed slot is then dropped, so a video that failed in one slot
				// and finished in another is not saved. Pending queue entries follow.
				foreach (var dl in _rg_downloader)
				{
					if (dl != null && dl.VideoState != VideoState.Completed) uri_list.Add(dl.YFH.EncodedUri);
				}
				foreach (var dl in _rg_downloader)
				{
					if (dl != null && dl.VideoState == VideoState.Completed) uri_list.Remove(dl.YFH.EncodedUri);
				}
			}
			lock (_rg_video_uri.SyncRoot)
			{
				foreach (string s in _rg_video_uri) uri_list.Add(s);
			}
			new DownloadQueueFile().WriteVideoUris(uri_list);
		}
		#endregion DoWork

		#region "公開するメソッド"

		/// <summary>
		/// Returns one entry per slot, passing null to DownloaderInfo for slots never used.
		/// </summary>
		public DownloaderInfo[] GetDownloaders()
		{
			DownloaderInfo[] result = new DownloaderInfo[_rg_downloader.Length];
			lock (_rg_downloader.SyncRoot)
			{
				int i = 0;
				foreach (var dl in _rg_downloader)
					result[i++] = new DownloaderInfo(dl);
			}
			return result;
		}

		/// <summary>
		/// Copies under SyncRoot so the snapshot stays consistent while handlers enqueue and
		/// dequeue.
		/// </summary>
		public string[] GetVideoUrisInQueue()
		{
			string[] result;
			lock(_rg_video_uri.SyncRoot)
			{
				result = new string[_rg_video_uri.Count];
				_rg_video_uri.CopyTo(result, 0);
			}
			return result;
		}

		/// <summary>
		/// 動画URIをダウンロードキューに登録する。
		/// キューに既にあるものや、ダウンロードすべきでないものは登録しない。
		/// </summary>
		/// <param name="uri">キューに溜めるURI</param>
		public void AddVideoUri(string uri)
		{
			// A non-video URI throws ArgumentException. Duplicates of pending entries and URIs
			// rejected by Helper.ShouldDownload are dropped silently. The duplicate test covers
			// only the queue, not URIs already held by slots.
			if (!YFHExtractor2.MatchVideoUri(uri))
			{
				throw new ArgumentException("YFHの動画URIではありません。");
			}
			lock (this)
			{
				// 既にキューにあるか
				if (_rg_video_uri.Contains(uri)) return;
				if (!Helper.ShouldDownload(uri, _save_directory)) return;
				// 登録
				_rg_video_uri.Enqueue(uri);
			}
		}

		public void AddVideoUri(string[] video_uris)
		{
			if (video_uris == null) return;
			foreach (string uri in video_uris)
			{
				AddVideoUri(uri);
			}
		}

		public void AddContainerUri(string[] container_uris)
		{
			// Container URIs are not validated. They are only checked against the pending
			// container queue, which still includes the one being extracted.
			if (container_uris == null) return;
			foreach (string uri in container_uris)
			{
				// 既にキューにあるか
				lock (this)
				{
					if(_rg_container_uri.Contains(uri)) continue;
					_rg_container_uri.Enqueue(uri);
				}
			}
		}
		#endregion "公開するメソッド"

		#region IDisposable メンバ

		/// <summary>
		/// Disposal only requests cancellation and waits, through the base class CancelAndWait.
		/// </summary>
		public void Dispose()
		{
			CancelAndWait();
		}
		#endregion
	}
}
