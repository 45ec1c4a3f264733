/*
 * Singleton list of finished video names, loaded from the DownloadedVideoListPath file;
 * DownloadManager2 appends to it and Helper.ShouldDownload checks it.
 */
namespace YourFileHost2
{
	/// <summary>
	/// 既にダウンロードした動画を記録したリスト
	/// </summary>
	public sealed class DownloadedVideoList : StringListFile
	{
		private static DownloadedVideoList _ins = null;
		private DownloadedVideoList(): base(Setting.Instance.GetString("DownloadedVideoListPath")) {}
		
		public static DownloadedVideoList Instance
		{
			get
			{
				lock(typeof(DownloadedVideoList))
				{
					if (_ins == null) 
						_ins = new DownloadedVideoList();
					return _ins;
				}
			}
		}
	}
}
