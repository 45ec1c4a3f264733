/*
 * Captures a snapshot of one downloader's progress, copying its video name, byte counts,
 * percentage, speed, remaining time and status message when constructed.
 */
using System;

namespace YourFileHost2 {
	/// <summary>
	/// ダウンローダの情報
	/// </summary>
	public class DownloaderInfo {
		public readonly string VideoName;
		public readonly long BytesReceived;
		public readonly long ContentLength;
		public readonly float Percentage;
		public readonly float KBytesPerSecond;
		public readonly TimeSpan EstimateTime;
		public readonly string Message; //labelに表示するなにか

		/// <param name="dl">ダウンローダ（待機中ならば null）</param>
		public DownloaderInfo(YFHDownloader2 dl) {
			// For a waiting slot only VideoName is set, to empty; the other fields keep their
			// defaults.
			if (dl == null) {
				this.VideoName = string.Empty;
				return;
			}
			this.VideoName = dl.YFH.VideoName;
			this.BytesReceived = dl.BytesReceived;
			this.ContentLength = dl.ContentLength;
			this.Percentage = dl.Percentage;
			this.KBytesPerSecond = dl.KBytesPerSecond;
			this.EstimateTime = dl.EstimateTime;
			this.Message = dl.StatusMessage;
		}
	}
}
