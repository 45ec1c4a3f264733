/*
 * Detects whether another process with the same app domain name is running. It locks the first
 * byte of a per-name file in the temp folder, and the static stream holds that lock for the life
 * of the process.
 */
using System;
using System.IO;

namespace Mordsith.Util
{
	/// <summary>
	/// プログラムの重複起動を調べる。最初に起動したプロセスが終了するまでロックを保持する。
	/// </summary>
	public class InstanceControl
	{
		private static FileStream _lock;

		public InstanceControl()
		{
			lock (typeof(InstanceControl))
			{
				// Later instances in the same process reuse the lock already held.
				if (_lock != null) return;
				string path = Path.Combine(Path.GetTempPath(), AppDomain.CurrentDomain.FriendlyName + ".instance");
				FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				try
				{
					// Throws IOException when another process holds the byte, leaving Singleton
					// false.
					fs.Lock(0, 1);
					_lock = fs;
				}
				catch (IOException)
				{
					fs.Close();
				}
			}
		}

		/// <summary>
		/// このマシンで最初に起動したプロセスか
		/// </summary>
		public bool Singleton { get { return _lock != null; } }
	}
}
