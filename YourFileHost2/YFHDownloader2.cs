/*
 * Downloads one video as a background operation with a timeout of three minutes. It first fetches
 * the page at the encoded URI and pulls a direct link out of it with a regex, then streams that
 * link into the video file. If the server answers 206 with a Content-Range, the transfer resumes
 * at the offset that header reports. Progress fields are written and read under lock(this), so the
 * progress properties can be polled from another thread while the download runs. The base class's
 * completed, cancelled and failed notifications are raised again as the typed Ev* events, and the
 * YFH object is told to complete, cancel with the ETag, or fail.
 */
using System;
using System.Threading;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel;
using Mordsith;
using Mordsith.Util;
using AsyncOperation = Mordsith.Util.AsyncOperation;
using Mordsith.Failure;

namespace YourFileHost2 {
	public sealed class YFHDownloader2 : AsyncOperation, IDisposable {
		public readonly YFH YFH;
		public event DownloadEventHandler EvCompleted;
		public event DownloadEventHandler EvCancelled;
		public event DownloadExceptionEventHandler EvFailed;
		/// <summary>
		/// Total size of the file, not of this response. When resuming, it comes from the
		/// Content-Range total, so Percentage covers the whole file.
		/// </summary>
		private long _content_length = 0;
		/// <summary>
		/// Starts at the resume offset on a 206 response, otherwise at zero, and grows by each
		/// chunk written.
		/// </summary>
		private long _bytes_received = 0;
		private DateTime _start_time;
		/// <summary>
		/// Captured from the download response and passed to CancelOperation on cancel or timeout.
		/// </summary>
		private string _response_etag = null;
		/// <summary>
		/// Matches a quoted http URL with a /dl/ path carrying a 32-hex and an 8-hex segment. Only
		/// the first match in the page is used, and the surrounding quotes are excluded from the
		/// "url" group.
		/// </summary>
		private static readonly Regex _decode_uri = new Regex(
			"\"(?<url>http://38\\.[0-9]+\\.[0-9]+\\.[0-9]+/dl/[0-9a-f]{32}/[0-9a-f]{8}/[^/]+/[^\"&]+)\"", RegexOptions.IgnoreCase|RegexOptions.ExplicitCapture|RegexOptions.Compiled
		);

		/// <summary>
		/// Wires the base class's Completed, Failed and Cancelled events to handlers that re-raise
		/// them as the public Ev* events.
		/// </summary>
		private YFHDownloader2(ISynchronizeInvoke target, YFH yfh) : base(target, new TimeSpan(0, 3, 0)) {
			this.Completed += new EventHandler(this.OnCompleted);
			this.Failed += new ThreadExceptionEventHandler(this.OnFailed);
			this.Cancelled += new EventHandler(this.OnCancelled);

			this.YFH = yfh;
		}

		public YFHDownloader2(ISynchronizeInvoke target, string video_uri, string save_directory) : this(target, new YFH(video_uri, save_directory)) {
		}

		public YFHDownloader2(ISynchronizeInvoke target, string video_uri, string save_directory, string save_video_name) : this(target, new YFH(video_uri, save_directory, save_video_name)) {
		}

		public long ContentLength {
			get {
				lock(this) {
					return this._content_length;
				}
			}
		}

		public long BytesReceived {
			get {
				lock(this) {
					return this._bytes_received;
				}
			}
		}

		public DateTime StartTime {
			get {
				lock(this) {
					return this._start_time;
				}
			}
		}

		/// <summary>
		/// For a fragment, the bytes already present before the resume are subtracted. For example,
		/// 3,000,000 received with a FragmentLength of 1,000,000 after 10 seconds gives 200 KB/s.
		/// It returns 0 once the operation is done or before any time has passed.
		/// </summary>
		public float KBytesPerSecond {
			get {
				float sec = (float)(DateTime.Now - this.StartTime).TotalSeconds;
				if(sec == 0) { return 0; }
				if(this.IsDone) { return 0; }
				if(this.YFH.IsFragment) {
					return (this.BytesReceived - (float)this.YFH.FragmentLength) / sec / 1000;
				} else {
					return this.BytesReceived / sec / 1000;
				}
			}
		}

		/// <summary>
		/// For example, 500 of 2000 bytes gives 25. A zero length, meaning the response has not
		/// arrived yet, gives 0 and avoids a division by zero.
		/// </summary>
		public float Percentage {
			get {
				if(this.ContentLength == 0) {
					return 0;
				} else {
					return (float)this.BytesReceived / this.ContentLength * 100;
				}
			}
		}

		/// <summary>
		/// The remaining bytes divided by the current rate. For example, 2,000,000 bytes left at
		/// 200 KB/s gives 10 seconds. A zero rate gives a zero span.
		/// </summary>
		public TimeSpan EstimateTime {
			get {
				if(this.KBytesPerSecond != 0) {
					return new TimeSpan(0, 0, 0, (int)(((float)this.ContentLength - (float)this.BytesReceived) / 1000 / this.KBytesPerSecond));
				} else {
					return new TimeSpan(0, 0, 0, 0);
				}
			}
		}

		public string StatusMessage {
			get {
				switch(this.VideoState) {
					case VideoState.Completed:
						return "ダウンロード完了";

					case VideoState.Cancelled:
						return "キャンセル";

					case VideoState.Failed:
						return "ダウンロード失敗";

					case VideoState.Cancelling:
						return "キャンセル中";

					case VideoState.Decoding:
						return "動画URIを取得中";

					case VideoState.Preparing:
						return "ダウンロードの準備中";

					case VideoState.Downloading:
						return "ダウンロード中";

					default:
						return "不明な状態";
				}
			}
		}

		/// <summary>
		/// The checks run in priority order, so a finished operation is Completed, Cancelled or
		/// Failed before any in-progress state is considered. Failed means the operation is done
		/// with neither completion nor a cancel request.
		/// </summary>
		public VideoState VideoState {
			get {
				lock(this) {
					if(this.HasCompleted) {
						return VideoState.Completed;
					}
					if(this.IsDone && this.CancelRequested) {
						return VideoState.Cancelled;
					}
					if(this.IsDone) {
						return VideoState.Failed;
					}
					if(this.CancelRequested) {
						return VideoState.Cancelling;
					}
					if(this.YFH.DecodedUri == null) {
						return VideoState.Decoding;
					}
					if(this.ContentLength == 0) {
						return VideoState.Preparing;
					}
					return VideoState.Downloading;
				}
			}
		}

		private void OnCompleted(object sender, EventArgs e) {
			lock(this) {
				this.FireAsync(this.EvCompleted, new object[] { this, new DownloadEventArgs(this) });
			}
		}

		private void OnCancelled(object sender, EventArgs e) {
			lock(this) {
				this.FireAsync(this.EvCancelled, new object[] { this, new DownloadEventArgs(this) });
			}
		}

		private void OnFailed(object sender, ThreadExceptionEventArgs e) {
			lock(this) {
				this.FireAsync(this.EvFailed, new object[] { this, new DownloadExceptionEventArgs(this, e.Exception) });
			}
		}

		/// <summary>
		/// Returns false when a wait is cancelled or a cancel was requested. It throws
		/// DownloadException when the page holds no matching link. The whole body is buffered
		/// before matching, because the link can sit anywhere in the page.
		/// </summary>
		private bool DoDecode() {
			HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(this.YFH.EncodedUri);
			rq.UserAgent = Helper.UserAgent;
			rq.Accept = "*/*";
			IAsyncResult ar = rq.BeginGetResponse(null, null);

			if(!this.CancelableWait(ar)) { return false; }
			StringBuilder sb = new StringBuilder(2048 * 32);
			using(HttpWebResponse resp = (HttpWebResponse)rq.EndGetResponse(ar)) {
				using(Stream strm = resp.GetResponseStream()) {
					byte[] b = new byte[5 * 4096];
					while(true) {
						ar = strm.BeginRead(b, 0, b.Length, null, null);
						if(!this.CancelableWait(ar)) { return false; }
						int n = strm.EndRead(ar);
						if(n == 0) { break; }
						sb.Append(Encoding.UTF8.GetString(b, 0, n));
					}
				}
			}
			if(this.CancelRequested) { return false; }

			Match m = _decode_uri.Match(sb.ToString());
			if(!m.Success) {
				throw new DownloadException(this.YFH.VideoName + ": 動画URIのデコードに失敗しました。");
			} else {
				this.YFH.DecodedUri = m.Groups["url"].Value;
				return true;
			}
		}

		/// <summary>
		/// DoDecode must succeed first, because CreateDownloadRequest depends on the decoded URI
		/// being set.
		/// </summary>
		private void DoDownload() {
			if(this.CancelRequested) { return; }
			if(!this.DoDecode()) { return; }
			HttpWebRequest rq = this.YFH.CreateDownloadRequest();
			IAsyncResult ar = rq.BeginGetResponse(null, null);
			if(!this.CancelableWait(ar)) { return; }
			using(HttpWebResponse resp = (HttpWebResponse)rq.EndGetResponse(ar)) {
				using(Stream strm_resp = resp.GetResponseStream()) {
					// OpenOrCreate keeps the existing bytes, so a resumed range can be written
					// after them.
					using(Stream strm_file = new FileStream(this.YFH.VideoPath, FileMode.OpenOrCreate, FileAccess.Write)) {
						if(this.CancelRequested) { return; }
						this.YFH.PrepareDownload();
						lock(this) {
							this._start_time = DateTime.Now;
						}
						if(resp.StatusCode == HttpStatusCode.PartialContent) { //206
							ContentRange range = new ContentRange(resp.GetResponseHeader("Content-Range"));
							// For example, "bytes 100-199/1000" seeks to 100, sets the content
							// length to 1000 and counts 100 bytes as already received.
							strm_file.Seek(range.First, SeekOrigin.Begin);
							lock(this) {
								this._content_length = range.Length;
								this._bytes_received = range.First;
							}
						} else {
							lock(this) {
								this._content_length = resp.ContentLength;
							}
						}
						lock(this) {
							this._response_etag = resp.GetResponseHeader("ETag");
						}
						// Truncates the file to the resume point. On a full 200 response that
						// point is 0, which drops any stale content.
						strm_file.SetLength(this.BytesReceived);
						byte[] b = new byte[20 * 1024];
						while(true) {
							ar = strm_resp.BeginRead(b, 0, b.Length, null, null);
							if(!this.CancelableWait(ar)) { return; }
							int n = strm_resp.EndRead(ar);
							if(n < 0) {
								throw new ArgumentException("NetworkStream.EndRead()が負の値を返しました。: " + n.ToString());
							} else if(n == 0) {
								break;
							} else {
								strm_file.Write(b, 0, n);
								lock(this) {
									this._bytes_received += n;
								}
							}
						}
						// A short or oversized transfer is reported as a failure rather than a
						// completion.
						if(this.ContentLength != this.BytesReceived) {
							throw new ApplicationException(this.YFH.VideoName + ": ダウンロードしたファイルのサイズが合わない。");
						}
					}
				}
			}
		}

		protected override void DoWork() {
			if(File.Exists(this.YFH.VideoPath)) { return; } //既に動画がダウンロードされている場合、処理は行わない
			this.DoDownload();
			if(this.CancelRequested) {
				// A cancel reached by any path ends here: CancelOperation receives the ETag, then
				// the base class is acknowledged.
				this.YFH.CancelOperation(this._response_etag);
				this.AcknowledgeCancel();
			} else {
				this.YFH.CompleteOperation();
			}
		}

		/// <summary>
		/// Parses "bytes first-last/len". An empty first defaults to 0. A "*" in place of the range
		/// or the length leaves that group empty, and int.Parse then throws.
		/// </summary>
		private sealed class ContentRange {
			public readonly int First;
			public readonly int Last;
			public readonly int Length;

			private static readonly Regex _get_range = new Regex(
				"bytes\\s+(?:(?<first>\\d*)-(?<last>\\d*)|\\*)/(?:(?<len>\\d+)|\\*)", RegexOptions.Compiled
			);

			public ContentRange(string content_range) {
				Match m = _get_range.Match(content_range);
				if(!m.Success) {
					throw new ArgumentException();
				}
				this.First = m.Groups["first"].Value == string.Empty ? 0 : int.Parse(m.Groups["first"].Value);
				this.Last  = int.Parse(m.Groups["last"].Value);
				this.Length = int.Parse(m.Groups["len"].Value);
			}
		}

		/// <summary>
		/// A timeout is handled like a cancellation, so the ETag is passed to CancelOperation.
		/// Every other exception calls FailOperation.
		/// </summary>
		protected override void OnFailed(Exception e) {
			if(e is TimeOutException) {
				this.YFH.CancelOperation(this._response_etag);
			} else {
				this.YFH.FailOperation();
			}
		}

		/// <summary>
		/// Cancels the running operation and blocks until it stops.
		/// </summary>
		public void Dispose() {
			this.CancelAndWait();
		}

		public delegate void DownloadEventHandler(object sender, DownloadEventArgs e);

		public delegate void DownloadExceptionEventHandler(object sender, DownloadExceptionEventArgs e);

		public class DownloadEventArgs : EventArgs {
			public readonly YFHDownloader2 Downloader;

			public DownloadEventArgs(YFHDownloader2 dl) {
				this.Downloader = dl;
			}
		}

		public class DownloadExceptionEventArgs : DownloadEventArgs {
			public readonly Exception Exception;

			public DownloadExceptionEventArgs(YFHDownloader2 dl, Exception e) : base(dl) {
				this.Exception = e;
			}
		}

		public class DownloadException : Exception {
			public DownloadException(string message) : base(message) {
			}
		}
	}
}
