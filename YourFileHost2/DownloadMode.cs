namespace YourFileHost2 {
	/// <summary>
	/// ダウンロードする方法を指定します
	/// </summary>
	public enum DownloadMode:int {
		/// <summary>
		/// Values are parsed from their names in command-line arguments, so renaming a member
		/// breaks existing requests.
		/// </summary>
		All= 0,     //すべて
		Link,       //指定単語を含まないのみ
		Select,     //選択したもの
		File_Only,  //単一ファイル
	}
}
