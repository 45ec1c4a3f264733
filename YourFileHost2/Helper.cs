/*
 * Static utilities for the downloader: pulling the video name and etag out of strings, finding
 * partial download files, appending to the download log, and deciding whether a video URI should
 * be queued.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace YourFileHost2
{
	/// <summary>
	/// ヘルパークラス
	/// </summary>
	public class Helper
	{
		private Helper() {}

		/// <summary>
		/// Takes everything after the first "&amp;file=" to the end, so "...?id=1&amp;file=a.flv"
		/// gives "a.flv"; without a match, GetVideoNameFromUri returns null.
		/// </summary>
		private static readonly Regex _get_video_name_from_uri =
			new Regex("&file=(?<file_name>.+)$", RegexOptions.Compiled);

		public static readonly string UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
		
		/// <summary>
		/// Takes the segment before a trailing ".etag", so "a.flv.x1.etag" gives "x1".
		/// </summary>
		private static readonly Regex _get_etag = new Regex(@"\.(?<etag>[^.]+)\.etag$", RegexOptions.Compiled);
		
		/// <summary>
		/// Computed once when the type is first used, so a later change to SaveDirectory does not
		/// move the log.
		/// </summary>
		private static readonly string _download_log_path = 
			Path.Combine(Setting.Instance.GetString("SaveDirectory"), "ダウンロードログ.txt");

		/// <summary>
		/// 動画のURIの配列から動画の名前の配列を取得する。
		/// </summary>
		public static string[] GetVideoNamesFromVideoUris(string[] video_uris)
		{
			string[] names = new string[video_uris.Length];
			int i = 0;
			foreach (string uri in video_uris) 
			{
				names[i++] = GetVideoNameFromUri(uri);
			}
			return names;
		}

		/// <summary>
		/// 動画のURIから動画の名前を取得する。
		/// </summary>
		public static string GetVideoNameFromUri(string url)
		{
			Match m = _get_video_name_from_uri.Match(url);
			if (!m.Success) return null; 
			return m.Groups["file_name"].Value;
		}

		public static void OpenFolder()
		{
			Process.Start(Setting.Instance.GetString("SaveDirectory"));
		}

		public static string SearchFragmentFile(string path)
		{
			// For "dir\a.flv" this looks for "a.flv.*.etag" in "dir" and returns the first hit, or
			// null when there is none.
			string[] hit = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + ".*.etag");

			if (hit.Length > 0) 
				return hit[0];
			else
				return null;
		}

		/// <summary>
		/// 一時ファイルのパスからetag を取り出す
		/// </summary>
		public static string GetETagFromPath(string path)
		{
			if (path == null) return null;

			Match m = _get_etag.Match(path);
			if (!m.Success) return null;
			return m.Groups["etag"].Value;
		}

		[Conditional("DEBUG")]
		public static void ShowHeaders(HttpWebResponse res)
		{
			foreach (string key in res.Headers.AllKeys)
			{
			}
		}

		public static void WriteDownloadLog(YFHDownloader2 dl, bool success, Exception e) 
		{
			using(StreamWriter sw = new StreamWriter(_download_log_path, true, Encoding.GetEncoding("shift-jis")))
			{
				// The log file is already open for append here, so a failure reported without an
				// exception creates the file and then throws.
				if (!success && e == null) throw new ArgumentNullException();
				if (!success) sw.Write("! ");
				// Each line holds the time, video name and received/total bytes, with "! " in
				// front and the error message after on failure.
				sw.Write("{0} {1} {2}/{3}", DateTime.Now, dl.YFH.VideoName, dl.BytesReceived, dl.ContentLength);
				if (e != null) sw.Write(" ダウンロード失敗: {0}", e.Message);
				sw.WriteLine();
			}
		}

		public static bool ShouldDownload(string video_uri, string save_directory) 
		{
			// Rejects, in order: URIs without a file name, names already downloaded, exact NG
			// video names, names containing an NG word, and names already in the save directory.
			// Each list check runs only when its setting is on, and a path error also counts as
			// rejection.
			string video_name = GetVideoNameFromUri(video_uri);
			if (video_name == null) return false;

			// ダウンロード済みはダウンロードしない
			if (Setting.Instance.ExcludePreviouslyDonwloaded && DownloadedVideoList.Instance.Contains(video_name)) 
				return false;
			// NgVideoはダウンロードしない
			if (Setting.Instance.ExcludeNgVideo && NgVideoList.Instance.Contains(video_name))
				return false;
			// NgWordに当てはまるファイルはダウンロードしない
			if (Setting.Instance.ExcludeNgWord && NgWordList.Instance.Match(video_name))
				return false;
			// 保存先ディレクトリに既に存在するファイルはダウンロードしない
			try
			{
				string path = Path.Combine(save_directory, video_name);
				if (File.Exists(path)) return false;
			}
			catch (Exception) { return false; }

			return true;
		}
	}
}
