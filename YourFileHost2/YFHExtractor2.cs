/*
 * Fetches one container page in the background, decodes it as Shift-JIS and scans it for video
 * page URIs. It raises EvMatch for each hit, in page order and without removing duplicates, with
 * EvStart before and EvComplete after. Events go out through FireAsync under a lock on the
 * instance. Cancellation is checked around each asynchronous wait, and Dispose cancels and waits.
 * The static helpers also let the form scan arbitrary text.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Mordsith.Util;
using AsyncOperation = Mordsith.Util.AsyncOperation;

namespace YourFileHost2
{
	public class MatchEventArgs : EventArgs
	{
		public readonly string VideoUri;
		public readonly YFHExtractor2 Extractor;
		public MatchEventArgs(YFHExtractor2 ext, string video_uri)
		{
			this.Extractor = ext;
			this.VideoUri = video_uri;
		}
	}
	public class ExtractorEventArgs : EventArgs
	{
		public readonly string ContainerUri;
		public ExtractorEventArgs(string uri)
		{
			this.ContainerUri = uri;
		}
	}
	public class YFHExtractor2 : AsyncOperation, IDisposable
	{
		// 大文字小文字とか、URIエンコーディングの%とかに注意すること
		static readonly string _yfh_uri = "(www\\.)?yourfilehost\\.com/media\\.php\\?cat=[^&]+&file=[a-z0-9-_.]+";
		/// <summary>
		/// Unanchored and without a scheme, so it finds URIs anywhere in the text. ExplicitCapture
		/// keeps only the named "url" group.
		/// </summary>
		static readonly Regex _extract_yfh_uri = new Regex("(?<url>" + _yfh_uri + ")", RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
		static readonly Regex _match_yfh_uri = new Regex("^http://" + _yfh_uri + "$", RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
		public readonly string ContainerUri;
		public event MatchEventHandler EvMatch;
		public event ExtractorEventHandler EvComplete;
		public event ExtractorEventHandler EvStart;
		public YFHExtractor2(ISynchronizeInvoke target, string container_uri)
			: base(target, new TimeSpan(0, 1, 0))
		{
			this.ContainerUri = container_uri;
		}
		private void OnMatch(string video_uri)
		{
			lock (this)
				FireAsync(this.EvMatch, new object[]{this, new MatchEventArgs(this, video_uri)});
		}
		private void DoExtract()
		{
			if (CancelRequested)
				return;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.ContainerUri);
			request.UserAgent = Helper.UserAgent;
			IAsyncResult ar1 = request.BeginGetResponse(null, null);
			// If the wait gives up, the method returns before reading anything, and no matches are
			// raised.
			if (!CancelableWait(ar1))
				return;
			StringBuilder buf = new StringBuilder(1024 * 64);
			using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(ar1))
			using (Stream stream = response.GetResponseStream())
			{
				byte[] read_buf = new byte[1024 * 20];
				while (true)
				{
					IAsyncResult ar2 = stream.BeginRead(read_buf, 0, read_buf.Length, null, null);
					if (!CancelableWait(ar2))
						return;
					int n = stream.EndRead(ar2);
					if (n == 0)
						break;
					// Each chunk of up to 20 KB is decoded and appended; matching waits until the
					// whole body has been read.
					buf.Append(Encoding.GetEncoding("shift-jis").GetString(read_buf, 0, n));
				}
			}
			foreach (string video_uri in ExtractVideoUris(buf))
				OnMatch(video_uri);
		}
		public static bool MatchVideoUri(string uri)
		{
			return _match_yfh_uri.IsMatch(uri);
		}
		public static string[] ExtractVideoUris(StringBuilder text)
		{
			text.Replace("&amp;", "&");
			MatchCollection results = _extract_yfh_uri.Matches(text.ToString());
			string[] uri_list = new string[results.Count];
			int i = 0;
			foreach (Match m in results)
				uri_list[i++] = "http://" + m.Groups["url"].Value;
			return uri_list;
		}
		#region overrides
		protected override void DoWork()
		{
			lock (this)
				FireAsync(this.EvStart, new object[]{this, new ExtractorEventArgs(this.ContainerUri)});
			DoExtract();
			// A cancelled run is acknowledged and ends without EvComplete.
			if (CancelRequested)
			{
				AcknowledgeCancel();
				return;
			}
			lock (this)
				FireAsync(this.EvComplete, new object[]{this, new ExtractorEventArgs(this.ContainerUri)});
		}
		/// <summary>
		/// Left empty, so a failure raises none of this class's events.
		/// </summary>
		protected override void OnFailed(Exception e)
		{
		}
		#endregion
		#region implementation of IDisposable
		public void Dispose()
		{
			CancelAndWait();
		}
		#endregion
	}
}
