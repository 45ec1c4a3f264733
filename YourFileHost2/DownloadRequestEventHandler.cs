/*
 * Signature for handlers of download request events, which receive DownloadRequestEventArgs.
 */
namespace YourFileHost2 {
	public delegate void DownloadRequestEventHandler(object sender, DownloadRequestEventArgs e);
}
