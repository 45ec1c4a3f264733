/*
 * Keeps an in-memory copy of a Shift-JIS text file with one entry per line, reloading it whenever
 * the base LastWriteWatcher reports a change. The constructor creates the file if it is missing,
 * reads it, then starts watching. Add and AddRange only append to the file; the list picks up new
 * lines through the change event.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Mordsith.Helper;
using Mordsith.Util;

namespace YourFileHost2
{
	/// <summary>
	/// 設定に記述されているファイルを管理するクラス
	/// </summary>
	public class StringListFile : LastWriteWatcher
	{
		/// <param name="path">パス</param>
		public StringListFile(string path) : base(path, null)
		{
			// Reads before subscribing and starting the watcher, so Items is filled as soon as
			// construction returns.
			ReadFile();
			this.EvChanged += new FileSystemEventHandler(OnFileChanged);
			StartFileSystemWatcher();
		}

		/// <summary>
		/// パスの内容（文字列の配列）
		/// </summary>
		public string[] Items
		{
			get
			{
				lock (_rg_entry.SyncRoot)
				{
					string[] rg_entry = new string[_rg_entry.Count];
					_rg_entry.CopyTo(rg_entry);
					return rg_entry;
				}
			}
		}

		public bool Match(string s)
		{
			lock (_rg_entry.SyncRoot)
			{
				// Substring test: true when any entry occurs anywhere in s.
				foreach (string entry in _rg_entry)
					if (s.IndexOf(entry) != -1)
						return true;

				return false;
			}
		}

		public bool Contains(string s)
		{
			lock(this)
			{
				// BinarySearch gives a correct answer only if the entries are in sorted order.
				return _rg_entry.BinarySearch(s) >= 0;
			}
		}

		public void Add(string line)
		{
			lock(this)
			{
				using(StreamWriter sw = new StreamWriter(this.FilePath, true, Encoding.GetEncoding("shift-jis"))) 
					sw.WriteLine(line);
			}
		}

		public void AddRange(ICollection c)
		{
			lock(this)
			{
				// 連結
				StringBuilder sb = new StringBuilder();
				// The source collection stays locked while it is enumerated, so writers that also
				// lock its SyncRoot wait.
				lock(c.SyncRoot)
				{
					foreach(string s in c) 
					{
						sb.Append(s);
						sb.Append(Environment.NewLine);
					}
				}

				using (StreamWriter sw = new StreamWriter(this.FilePath, true, Encoding.GetEncoding("shift-jis"), 4096))
				{
					sw.Write(sb.ToString());
				}
			}
		}

		/// <summary>
		/// 設定の読み込み
		/// </summary>
		private void ReadFile()
		{
			lock(this)
			{
				// A missing file is created empty, giving an empty list.
				if (!File.Exists(this.FilePath)) File.Create(this.FilePath).Close();

				_rg_entry.Clear();
				_rg_entry.AddRange(StreamHelper.GetLines(this.FilePath, Encoding.GetEncoding("shift-jis")));
				CollectionHelper.Unique(_rg_entry);
			}
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			ReadFile();
		}

		private readonly ArrayList _rg_entry       = ArrayList.Synchronized(new ArrayList());
	}
}
