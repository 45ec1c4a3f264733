/*
 * Watches one file for last-write changes and forwards each Changed notification through
 * EvChanged. The notification is raised either directly on the watcher's thread or marshalled to
 * the target's thread. Watching begins only when a subclass calls StartFileSystemWatcher.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Mordsith.Util
{
	/// <summary>
	/// ファイルの書き込みを監視し、EvChanged で通知する
	/// </summary>
	public class LastWriteWatcher
	{
		public readonly string FilePath;
		private readonly ISynchronizeInvoke _target;
		private FileSystemWatcher _watcher;

		public event FileSystemEventHandler EvChanged;

		/// <param name="path">監視するファイルのパス（カレントフォルダからの相対パスも可）</param>
		/// <param name="target">通知を同期して処理するオブジェクト（null ならば監視スレッドで通知）</param>
		public LastWriteWatcher(string path, ISynchronizeInvoke target)
		{
			FilePath = path;
			_target = target;
		}

		protected void StartFileSystemWatcher()
		{
			// Resolving to a full path lets a relative path yield both the directory to watch and
			// the file-name filter.
			string full_path = Path.GetFullPath(FilePath);
			_watcher = new FileSystemWatcher(Path.GetDirectoryName(full_path), Path.GetFileName(full_path));
			_watcher.NotifyFilter = NotifyFilters.LastWrite;
			_watcher.Changed += new FileSystemEventHandler(OnChanged);
			_watcher.EnableRaisingEvents = true;
		}

		private void OnChanged(object sender, FileSystemEventArgs e)
		{
			// Copying the delegate keeps an unsubscribe between the null check and the call from
			// causing a null invocation.
			FileSystemEventHandler handler = EvChanged;
			if (handler == null) return;
			if (_target == null)
				handler(this, e);
			else
				_target.BeginInvoke(handler, new object[] { this, e });
		}
	}
}
