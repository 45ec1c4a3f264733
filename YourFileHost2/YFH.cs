/*
 * Represents one video download target and manages its partial file on disk so that an interrupted
 * transfer can resume. The constructor derives the save path and looks beside it for a fragment
 * named "<video>.<etag>.etag". When one exists, CreateDownloadRequest asks for a byte range
 * starting at the fragment length, with If-Range set to that ETag, and moves the fragment back to
 * the video path. The file is hidden during download (PrepareDownload). CompleteOperation unhides
 * it, CancelOperation renames it to a fragment carrying the latest ETag, and FailOperation
 * restores the fragment or deletes the file. DecodedUri must be set before a request is made.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

using Mordsith.Helper;

namespace YourFileHost2 {
	/// <summary>
	/// YFH 動画データを表します。
	/// </summary>
	public sealed class YFH {

        /// <summary>
        /// URI文字列
        /// </summary>
        public readonly string EncodedUri;

        /// <summary>
        /// 保存先パス
        /// </summary>
        public readonly string VideoPath;
            

        /// <summary>
        /// 保存先ファイル名
        /// </summary>
        public readonly string VideoName;

        #region Fragment File

        private readonly string _fragment_path;
        private readonly string _etag;
        public readonly bool IsFragment = false;
        private readonly long _fragment_length = 0;

        #endregion

        /// <summary>
        /// Takes the text between the last two dots before ".etag": "v.flv.abc123.etag" gives
        /// "abc123".
        /// </summary>
        private static readonly Regex _get_etag = new Regex(@"\.(?<etag>[^.]+)\.etag$", RegexOptions.Compiled);


        private string _decoded_uri = null;

        public YFH(string video_uri, string save_directory, string save_video_name)
        {
            this.EncodedUri = video_uri;
            this.VideoName = Helper.GetVideoNameFromUri(this.EncodedUri);
            // save_video_name replaces the name taken from the URI when it is not null; the
            // two-argument constructor passes null.
            this.VideoPath = Path.Combine(save_directory, save_video_name ?? this.VideoName);

            // Fragment state is fixed here; later renames do not change IsFragment, ETag or
            // FragmentLength.
            this._fragment_path = this.SearchFragmentFile(this.VideoPath);

            if (this._fragment_path != null)
            {
                this.IsFragment = true;
                this._etag = this.GetETagFromPath(this._fragment_path);
                this._fragment_length = new FileInfo(this._fragment_path).Length;
            }
        }

        public YFH(string video_uri, string save_directory) : this(video_uri, save_directory, null)
        {
        }

        /// <summary>
        /// UriのGET送信要求オブジェクトを作成する
        /// </summary>
        /// <returns></returns>
        public HttpWebRequest CreateDownloadRequest()
        {
            if (this.DecodedUri == null)
                throw new InvalidOperationException();

            HttpWebRequest hwr = (HttpWebRequest) WebRequest.Create(this.DecodedUri);

            hwr.Accept = "*/*";
            hwr.Referer = this.EncodedUri;
            hwr.UserAgent = Helper.UserAgent;

            if (this.IsFragment)
            {
                // The range starts at the fragment length, e.g. a 1048576-byte fragment asks for
                // bytes 1048576 onward, and the stored ETag is quoted again for If-Range. The
                // fragment is moved to VideoPath here, and File.Move throws if VideoPath already
                // exists.
                hwr.AddRange((int) this.FragmentLength);
                hwr.Headers.Add("If-Range", String.Format("\"{0}\"", this.ETag));

                File.Move(this.FragmentPath, this.VideoPath);
            }

            return hwr;
        }

        public long GetVideoLength()
        {
            // Returns 0 when no file exists at VideoPath yet.
            return File.Exists(this.VideoPath) ? new FileInfo(this.VideoPath).Length : 0;
        }

        /// <summary>
        /// 動画ファイルを通常のファイルにする
        /// </summary>
        public void CompleteOperation()
        {
            File.SetAttributes(this.VideoPath, File.GetAttributes(this.VideoPath) & ~FileAttributes.Hidden);
        }

        /// <summary>
        /// 動画ファイルの残りをetagファイルにする
        /// </summary>
        public void CancelOperation(string etag)
        {
            if (!File.Exists(this.VideoPath))
                return;

            // 再開中に応答がなかった場合には、元の断片のetagで戻す

            if (etag == null && this.IsFragment)
                etag = String.Format("\"{0}\"", this.ETag);

            // 動画の保存先が欠損した場合には、ファイル自体を削除する

            if (etag == null || etag.Length < 2)
            {
                try { File.Delete(this.VideoPath); }
                catch (Exception) { }
                return;
            }

            // The ETag's surrounding quotes are stripped for the file name: VideoPath "v.flv" with
            // etag "\"abc\"" becomes "v.flv.abc.etag", which SearchFragmentFile finds on the next
            // construction.
            File.Move(this.VideoPath, String.Format("{0}.{1}.etag", 
                            this.VideoPath, etag.Substring(1, etag.Length - 2)));
        }

        /// <summary>
        /// 動画ファイルを削除する（再開中の断片は断片に戻す）
        /// </summary>
        public void FailOperation() 
        {
            // A resumed download goes back to being a fragment with its original ETag instead of
            // being deleted, so the bytes already fetched are kept.
            if (this.IsFragment)
            {
                this.CancelOperation(null);
                return;
            }

            try { File.Delete(this.VideoPath); }
            catch (Exception) { }
        }

        /// <summary>
        /// 再開不能なファイルを削除する
        /// </summary>
        private void DeleteInvalidFile()
        {
            // Only a hidden file, the state PrepareDownload leaves during a download, is deleted.
            if (File.Exists(this.VideoPath) && 
                (File.GetAttributes(this.VideoPath) & FileAttributes.Hidden) > 0)
                try { File.Delete(this.VideoPath); }
                catch (Exception) { }
        }

        public void PrepareDownload()
        {
            // File.GetAttributes throws if VideoPath does not exist, so the file must be created
            // before this call.
            File.SetAttributes(this.VideoPath, File.GetAttributes(this.VideoPath) | FileAttributes.Hidden);
        }

        /// <summary>
        /// デコードされたURI
        /// </summary>
		public string DecodedUri 
        {
			get { 
                lock (this)
                    return this._decoded_uri; 
            }
            set 
            {
                lock (this)
                    this._decoded_uri = value; 
            }
		}

        /// <summary>
        /// ダウンロードの途中のファイルのパス
        /// </summary>
		public string FragmentPath
        {
			get 
            {
                // FragmentPath, ETag and FragmentLength all throw InvalidOperationException when
                // no fragment was found at construction.
                if (!this.IsFragment)
                    throw new InvalidOperationException();

                return this._fragment_path;
            }
		}

        /// <summary>
        /// HttpWebにIfなんとかで使われるETag
        /// </summary>
		public string ETag
        {
			get 
            {
                if (!this.IsFragment)
                    throw new InvalidOperationException();

                return this._etag;
            }
		}

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public long FragmentLength 
        {
            get 
            {
                if (!this.IsFragment)
                    throw new InvalidOperationException();

                return this._fragment_length;
            }
        }

        private string SearchFragmentFile(string path)
        {
            string[] fragments = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + ".*.etag");

            return fragments.Length > 0 ? fragments[0] : null;
        }

        private string GetETagFromPath(string path) 
        {
            Match match = _get_etag.Match(path);

            // Returns null when the path has no ".<etag>.etag" ending.
            return match.Success ? match.Groups["etag"].Value : null;
        }
	}
}
