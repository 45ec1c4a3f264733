namespace YourFileHost2 {
	/// <summary>
	/// ビデオの状態
	/// </summary>
	public enum VideoState:int {
		/// <summary>
		/// The first five values are reasons a video is skipped before download. ListedForDownload
		/// onward describe a queued video.
		/// </summary>
		PreviouslyDownloaded=0,	//ダウンロード済みだからスキップしないといけない
		AlreadyExists,		//すでにダウンロードキューにいる（抽出時のみ）
		NgVideo,		//除外ビデオと一致する名前だから除外する
		NgWord,		//ダウンロードしてはいけない単語が含まれている
		InvalidName,		//ファイル名に使えない文字がある
		ListedForDownload,	//ダウンロードリストに入ったばかり。DLチェックをする。
		Decoding,		//デコード中
		Preparing,		//ダウンロード準備中
		Downloading,	//ダウンロード中
		Cancelling,		//キャンセルしてる
		Completed,		//ダウンロード完了
		Failed,		//ダウンロードに失敗した
		Cancelled,		//キャンセルした or 起動中にエラーがおきて中止になった
		TimeOut,		//中止（デコード処理画長時間帰ってきていない）
	}
}
