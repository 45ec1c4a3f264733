/*
 * Saves pending video URIs as UTF-8 lines in a fixed file relative to the working directory,
 * overwriting it each time. Reading returns an empty array when the file is absent.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace YourFileHost2
{
	public class DownloadQueueFile
	{
		private static readonly string _path = "前回のダウンロードキュー.txt";

		public DownloadQueueFile()
		{
		}

		public void WriteVideoUris(ICollection uris)
		{
			StringBuilder sb = new StringBuilder(70 * uris.Count);
			foreach (var uri in uris)
			{
				// Any non-video entry throws before the file is opened, leaving the previous file
				// intact.
				if (!YFHExtractor2.MatchVideoUri((string)uri)) throw new ArgumentException();
				sb.Append(uri);
				sb.Append(Environment.NewLine);
			}

			using (StreamWriter sw = new StreamWriter(_path, false, Encoding.UTF8, 4096))
			{
				sw.Write(sb.ToString());
			}
		}

		public string[] ReadVideoUris() 
		{
			if (!File.Exists(_path)) return new string[] {};
			return Mordsith.Helper.StreamHelper.GetLines(_path, Encoding.UTF8);
		}
	}
}
