/*
 * Passes download requests from a second process to the running one through a relay file in the
 * temp directory. A sender serializes a DownloadRequestInfo into the file with
 * DataContractSerializer while holding a named mutex. The receiving instance watches the file
 * through LastWriteWatcher, reads it back under the same mutex in OnRequest and raises EvRequest.
 * DownloadRequestInfo keeps only the field its mode uses.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Mordsith.Helper;
using Mordsith.Util;

namespace YourFileHost2
{
	/// <summary>
	/// ダウンロードリクエスト
	/// </summary>
	[Serializable]
	public class DownloadRequestInfo
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="download_mode">ダウンロード方法（列挙子の名前を文字列にしたもの）</param>
		/// <param name="uri">ダウンロード方法が「リンク」もしくは「すべてダウンロード」のとき、そのURI</param>
		/// <param name="selection">ダウンロード方法が「選択範囲」のときの、選択範囲テキスト</param>
		public DownloadRequestInfo(string download_mode, string uri, string selection)
		{
			// The mode name is matched ignoring case. An unknown name throws from Enum.Parse, and
			// any other parsed mode reaches the default branch.
			this.DownloadMode = (DownloadMode)Enum.Parse(typeof(DownloadMode), download_mode, true);
			switch (this.DownloadMode)
			{
				case DownloadMode.All:
					this.URI = uri;
					break;
				case DownloadMode.Link:
				case DownloadMode.File_Only:
					this.URI = Remove_ime_nu(uri);
					break;
				case DownloadMode.Select:
					this.Selection = selection;
					break;
				default:
					throw new ArgumentException();
			}
		}

		private static string Remove_ime_nu(string uri)
		{
			return uri.Replace("http://ime.nu/", "http://");
		}

		#region "フィールド"

		public readonly DownloadMode DownloadMode;

		/// <summary>
		/// ダウンロードモードがAllまたはLinkの場合に使用されるURI
		/// </summary>
		public readonly string URI = string.Empty;

		/// <summary>
		/// ダウンロードモードがSelectの場合に使用される選択範囲
		/// </summary>
		public readonly string Selection = string.Empty;
		#endregion "フィールド"
	}

	public class DownloadRequestEventArgs : EventArgs
	{
		public readonly DownloadRequestInfo RequestInfo;

		/// <param name="info">ダウンロードリクエスト情報</param>
		public DownloadRequestEventArgs(DownloadRequestInfo info)
		{
			this.RequestInfo = info;
		}
	}

	/// <summary>
	/// ユーザスクリプトから伝達される、動画のリンク
	/// </summary>
	public class DownloadRequestFromMSIE : LastWriteWatcher
	{
		private static readonly string _relay_file_name = "yfh_downloader__msie_relay_file";
		private static readonly string _relay_file_path = Path.Combine(Path.GetTempPath(), _relay_file_name);

		/// <summary>
		/// MSIE（Greasemonkey）によるダウンロードリクエストを受け取る場合の拡張
		/// </summary>
		public event DownloadRequestEventHandler EvRequest;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="target">リクエストを同期して処理するオブジェクト</param>
		public DownloadRequestFromMSIE(ISynchronizeInvoke target) 
			: base(_relay_file_path, target)
		{
            this.EvChanged += new FileSystemEventHandler(OnRequest);
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		/// <param name="info">ダウンロードリクエスト情報</param>
		public static void SendRequest(DownloadRequestInfo info)
		{
			if (info == null) 
				throw new ArgumentNullException("info");

			// The mutex is named after the relay file, so processes share it. If it is not
			// acquired within one second, the request is dropped.
			using (Mutex m = new Mutex(false, _relay_file_name))
			{
				if (m.WaitOne(1000, false))
				{ 
					// File.Create truncates, so only the newest request survives. The mutex is
					// released after the stream closes, so a reader waiting on it sees the whole
					// file.
					using (FileStream fs = File.Create(_relay_file_path))
					{
						DataContractSerializer serializer = new DataContractSerializer(typeof(DownloadRequestInfo));
						serializer.WriteObject(fs, info);
					}
					m.ReleaseMutex();
				}
			}
		}

		public void StartServer()
		{
			StartFileSystemWatcher();
		}

		public static void StartClient()
		{
			StringBuilder sb = new StringBuilder();
			// Relaunches this executable with the current arguments, skipping the program path and
			// wrapping each argument in double quotes.
			foreach (string arg in Environment.GetCommandLineArgs().Skip(1))
			{
				sb.Append('"');
				sb.Append(arg);
				sb.Append('"');
				sb.Append(' ');
			}

			using (Process client = new Process())
			{
				client.StartInfo.FileName  = Application.ExecutablePath;
				client.StartInfo.Arguments = sb.ToString();
				client.Start();
			}
		}

		/// <summary>
		/// Best-effort removal of the relay file; any error is ignored.
		/// </summary>
		~DownloadRequestFromMSIE()
		{
			try
			{
				File.Delete(FilePath);
			}
			catch
			{}
		}

		/// <summary>
		/// Starts at DateTime.MinValue, so the first request passes the one-second throttle.
		/// </summary>
		private DateTime _last_event_time;

		private void OnRequest(object sender, FileSystemEventArgs e)
		{
			// ダラダラ連射防止
			if ((DateTime.Now - _last_event_time).TotalSeconds < 1) return;

			DownloadRequestInfo result = null;

			using (Mutex m = new Mutex(false, _relay_file_name))
			{
				if (m.WaitOne(1000, false))
				{
					try
					{
						using (FileStream fs = File.OpenRead(FilePath))
						{
							DataContractSerializer serializer = new DataContractSerializer(typeof(DownloadRequestInfo));
							result = (DownloadRequestInfo)serializer.ReadObject(fs);
						}
					}
					catch (Exception ex)
					{
						// I/O, serialization and XML errors drop the request, and so do exceptions
						// outside SystemException; other system exceptions are rethrown. The
						// finally releases the mutex on every path.
						if (ex is SystemException && !(ex is IOException || ex is SerializationException || ex is XmlException)) throw;
						return;
					}
					finally
					{
						m.ReleaseMutex();
					}
				}
			}

			// Also null when the mutex wait timed out.
			if (result == null) return;

			// 外部に通知する
			if (this.EvRequest != null)
				this.EvRequest(this, new DownloadRequestEventArgs(result));

			_last_event_time = DateTime.Now;
		}
	}
}
