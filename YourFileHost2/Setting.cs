/*
 * Holds application settings as string key/value pairs in a synchronized sorted list, kept in step
 * with a shift-jis text file in the working directory. The single instance is created on first
 * access to Instance. It fills in defaults, writes the file if it is absent, overlays the file's
 * non-empty values, and writes the merged set back so that new default keys reach the file. If the
 * file had no Version line, the version read stays "000" and the upgrade step seeds the
 * downloaded-video list. Typed getters parse the stored strings, and each SetObject that changes a
 * value rewrites the whole file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

using Mordsith.Helper;

namespace YourFileHost2 {

    public class Setting {

        /// <summary>
        /// The path is relative, so the file is resolved against the current working directory.
        /// </summary>
        private readonly static string SettingPath = "設定.txt";

        /// <summary>
        /// SortedList keeps the keys ordered, so WriteSetting emits its lines in key order.
        /// </summary>
        private readonly IDictionary _items = SortedList.Synchronized(new SortedList());

        private static Setting _ins = null;

        private Setting()
        {
            // Defaults are set before the file is read, so any key missing from the file keeps its
            // default; the GetString call on the next line works because SaveDirectory has just
            // been added.
            _items["SaveDirectory"]                     = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "yfh_downloads");
            _items["JoinedDirectory"]                   = Path.Combine(GetString("SaveDirectory"), "結合済み動画");
            _items["NgVideoPath"]                       = "NG動画リスト.txt";
            _items["NgWordPath"]                        = "NGワードリスト.txt";
			_items["ConnectionLimit"]                   = "10";
			_items["ContainerUriPath"]                  = "抽出元URLリスト.txt";
            _items["AsfbinPath"]                        = string.Empty;
            _items["BlogUriPath"]                       = "ブログURLリスト.txt";
			_items["NDaysVideo"]                        = "5";
            _items["DownloadedVideoListPath"]           = "ダウンロード済み動画リスト.txt";
            _items["Version"]                           = "100";
            _items["RetryCount"]                        = "3";
            _items["MSIEContextMenu"]                   = "yes";
            _items["MSIEContextMenu_DownloadAll"]       = "+ YFH Downloader: すべてをダウンロード";
            _items["MSIEContextMenu_DownloadSelect"]    = "+ YFH Downloader: 選択範囲をダウンロード";
            _items["MSIEContextMenu_DownloadLink"]      = "+ YFH Downloader: リンクをダウンロード";
            _items["ExcludeNgVideo"]                    = "yes";
            _items["ExcludeNgWord"]                     = "yes";
            _items["ExcludePreviouslyDonwloaded"]       = "yes";


            #region [--------------------設定を読み込む--------------------]

   			// Writing first when the file is missing means ReadSetting always finds a file; the
   			// write after reading adds any default keys that an older file lacked.
   			if (!File.Exists(SettingPath))
                WriteSetting();

            string version = ReadSetting();

		    WriteSetting();

            #endregion

            #region [--------------------アップグレード--------------------]

            // A file newly written from defaults already holds Version = 100, so the upgrade runs
            // only when an existing file had no Version entry or had 000.
            if (version == "000")
                Upgrade000To100();

            #endregion
        }

        private bool GetBoolean(string key)
        {
            // Any value other than "yes" in any letter case reads as false, e.g. "Yes" is true
            // while "no" or "1" is false.
            lock (this)
                return (this.GetString(key).ToLower() == "yes");
        }

        private void SetBoolean(string key, bool flag)
        {
            lock (this)
                this.SetObject(key, flag ? "yes" : "no");
        }

        public bool MSIEContextMenu {
            get { return GetBoolean("MSIEContextMenu"); }
            set { SetBoolean("MSIEContextMenu", value); }
        }

        public bool ExcludeNgVideo {
            get { return GetBoolean("ExcludeNgVideo"); }
            set { SetBoolean("ExcludeNgVideo", value); }
        }

        public bool ExcludeNgWord {
            get { return GetBoolean("ExcludeNgWord"); }
            set { SetBoolean("ExcludeNgWord", value); }
        }

        public bool ExcludePreviouslyDonwloaded {
            get { return GetBoolean("ExcludePreviouslyDonwloaded"); }
            set { SetBoolean("ExcludePreviouslyDonwloaded", value); }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void ShowItems_Debug(IDictionary dict)
        {
            foreach (DictionaryEntry entry in dict)
            {
                System.Diagnostics.Debug.WriteLine(string.Format(
                        "key   => {0}\r\n" + 
                        "value => {1}",
                        entry.Key,
                        entry.Value.ToString()), "設定.cs#void ShowItems(IDictionary)");
            }
        }

        /// <summary>
        /// Lazily creates the single instance under a type-wide lock; the constructor reads and
        /// writes the settings file, so the first access does file I/O.
        /// </summary>
        public static Setting Instance 
        {
			get
            {
                lock (typeof(Setting))
                    return _ins = (_ins == null) ? new Setting() : _ins;
            }
		}

        #region 読み込み・書き込み

        private void WriteSetting()
        {
            // Overwrites the file with one "key = value" line per entry, e.g. "RetryCount = 3".
            using (StreamWriter sw = new StreamWriter(Setting.SettingPath, false, Encoding.GetEncoding("shift-jis")))
                foreach (DictionaryEntry entry in _items)
                    sw.WriteLine("{0} = {1}", entry.Key, entry.Value.ToString());
        }

        private string ReadSetting()
        {
            IDictionary dict = StreamHelper.GetProperties(Setting.SettingPath, Encoding.GetEncoding("shift-jis"));
            // Stays "000" unless the file has a non-empty Version entry.
            string version = "000";

            foreach (DictionaryEntry entry in dict)
            {
                // File entries with an empty string value are skipped, so "SaveDirectory = " keeps
                // the default path; keys that have no default are still added.
                if (entry.Value is String && (string)entry.Value == string.Empty)
                    continue;
                
                _items[entry.Key] = entry.Value;

                if (((string)entry.Key) == "Version")
                    version = (string)entry.Value;
            }

            return version;
        }

        #endregion

        #region アップグレード

        private void Upgrade000To100()
        {
            // Adds the file names of everything in the save directory, plus the NG-video list, to
            // the downloaded-video list with duplicates removed. Directory.GetFiles throws if
            // SaveDirectory does not exist.
            string[] ng_videos          = NgVideoList.Instance.Items;
            string[] downloaded_videos  = Directory.GetFiles(this.GetString("SaveDirectory"));
            ArrayList videos            = new ArrayList(ng_videos.Length + downloaded_videos.Length);

            foreach (string item in downloaded_videos)
                videos.Add(Path.GetFileName(item));

            videos.AddRange(ng_videos);
            CollectionHelper.Unique(videos);


            DownloadedVideoList.Instance.AddRange(videos);
        }

        #endregion
        
        #region アクセサメソッド

        public string GetString(string key)
        {
            string value;

            lock (this._items.SyncRoot)
            {
                // Unknown keys throw ArgumentException; only keys that were given defaults in the
                // constructor or were read from the file exist.
                if (!this._items.Contains(key)) 
                    throw new ArgumentException();

                value = (string)this._items[key];
            }

            return value;
        }

        public int GetInteger(string key)
        {
            int value;

            lock (this._items.SyncRoot)
            {
                if (!this._items.Contains(key)) 
                    throw new ArgumentException();

                // Int32.Parse throws FormatException for a value that is not numeric, such as
                // "ten".
                value = Int32.Parse((string)this._items[key]);
            }

            return value;
        }

        public void SetObject(string key, object val)
        {
            lock (this._items.SyncRoot)
            {                
                if (!this._items.Contains(key))
                    throw new ArgumentException();

                // Returns without writing when val is the same reference as the stored value;
                // otherwise the value is stored and the whole file is rewritten while the lock is
                // held.
                if (this._items[key] == val)
                    return;

                this._items[key] = val;

                this.WriteSetting();
            }
        }

        #endregion
    }

}
