using System;
using Mordsith.Resource;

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
	}
}
