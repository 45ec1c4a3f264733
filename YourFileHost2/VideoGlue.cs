/*
 * Joins Windows Media files dropped onto a control by running an external joiner executable, then
 * deletes the input files when the join succeeds. OnFileDropped reloads the output folder from
 * Setting. If the stored executable path is missing, it asks for the path through AsfbinDialog and
 * saves it. It then makes sure the folder exists and calls Join. Join starts the process with
 * arguments from CreateArguments, which also records _output_path; the Exited handler OnJoined
 * checks the exit code and passes the inputs to Delete, which skips _output_path.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Text.RegularExpressions;

using Mordsith.Util;

namespace YourFileHost2 {
    /// <summary>
    /// Windows Media Fileを結合する機能を提供します
    /// </summary>
    public class VideoGlue : FileDragDrop {

        private Process _asfbin = null;

        public VideoGlue(Control control) : base(control) 
        {
        }

        /// <summary>
        /// 不要になったファイルを削除する
        /// </summary>
        /// <param name="videos"></param>
        public void Delete(string[] videos)
        {
            foreach (string item in videos)
            {
                // The joined output is never deleted even if it appears among the inputs; a failed
                // delete is ignored and that file stays.
                if (item == _output_path)
                    continue;

                try
                {
                    File.Delete(item);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// These field initializers read Setting when the object is built; _joined_directory is
        /// read again on each drop.
        /// </summary>
        private string _joined_directory = Setting.Instance.GetString("JoinedDirectory");

        private string _asfbin_path = Setting.Instance.GetString("AsfbinPath");

        /// <summary>
        /// Captures a name that ends in letters, underscores or hyphens followed by trailing
        /// digits, and drops the digits: "clip_a01" gives "clip_a". A name with no trailing digits,
        /// or with dots or spaces, does not match.
        /// </summary>
        private readonly static Regex _get_name_without_numbers = new Regex(@"^(?<name>[a-zA-Z0-9_-]+[a-zA-Z_-]+)\d+$", RegexOptions.Compiled);

        /// <summary>
        /// 結合するためのコマンドライン引数を生成する
        /// </summary>
        /// <param name="videos"></param>
        /// <returns></returns>
        private string CreateArguments(ArrayList videos)
        {
            // Sorting orders the inputs as strings, so "x10" comes before "x2"; the first sorted
            // name also names the output, and an empty list throws at videos[0].
            videos.Sort();
            
            StringBuilder sb    = new StringBuilder();

            foreach (string item in videos)
                sb.AppendFormat("-i \"{0}\" ", item);

            Match match         = _get_name_without_numbers.Match(Path.GetFileNameWithoutExtension((string)videos[0]));
            string name_no_num  = match.Success ? 
                        match.Groups["name"].Value : 
                        Path.GetFileNameWithoutExtension((string)videos[0]);

            sb.Append("-o ");
            sb.Append('"');
            // Example: clip_a01.wmv and clip_a02.wmv give -i "…clip_a01.wmv" -i "…clip_a02.wmv" -o
            // "<JoinedDirectory>\clip_a.asf" -noscripts.
            sb.Append(this._output_path = Path.Combine(this._joined_directory, name_no_num + ".asf"));
            sb.Append('"');

            sb.Append(" ");
            sb.Append("-noscripts");

            return sb.ToString();
        }

        /// <summary>
        /// ファイルを結合する
        /// </summary>
        /// <param name="videos"></param>
        public void Join(string[] videos)
        {
            try
            {
                _asfbin = new Process();
                _asfbin.EnableRaisingEvents = true;
                // EnableRaisingEvents must be true for Exited to fire; the handler captures the
                // original input array, so OnJoined deletes exactly those files.
                _asfbin.Exited += delegate(object sender, EventArgs e) { this.OnJoined(sender, videos); };

                _asfbin.StartInfo.FileName = _asfbin_path;
                _asfbin.StartInfo.Arguments = this.CreateArguments(new ArrayList(videos));
	            _asfbin.Start();
            }
            catch
            {
                // Once the Process exists, any failure to configure or start it disposes the
                // process and rethrows the exception.
                if (_asfbin == null)
                    return;

                _asfbin.Dispose();

                throw;
            }
        }

        /// <summary>
        /// asfbinがファイルを結合した際に実行されるイベント
        /// </summary>
        public void OnJoined(object sender, string[] videos)
        {
            Process asfbin = (Process)sender;
            // ExitCode is read before Dispose; a nonzero code keeps all input files.
            int exit_code = asfbin.ExitCode;
            asfbin.Dispose();

            if (exit_code != 0)
                return;

            Delete(videos);
        }

        /// <summary>
        /// asfbinのセットアップ
        /// </summary>
        private string SetupAsfbin()
        {
            using (AsfbinDialog frm = new AsfbinDialog()) 
                if (frm.ShowDialog() == DialogResult.OK)
                    return frm.AsfbinPath;
            return null;
        }

        private string _output_path;

        /// <summary>
        /// ファイルがドロップされた際に実行されるイベント
        /// </summary>
        /// <param name="paths"></param>
        public override void OnFileDropped(string[] paths) 
        {
            // ディレクトリを再取得しましょう。

            this._joined_directory = Setting.Instance.GetString("JoinedDirectory");

            // 場合によっては再度 asfbin.exe のパスを尋ねる

            if (!File.Exists(this._asfbin_path)) 
            {
                string path = this.SetupAsfbin();
                
                if (path == null) 
                {
                    MessageBox.Show(
                                "動画は結合されませんでした。", 
                                "asfbin.exeが見つかりません。");
                    return;
                }

                Setting.Instance.SetObject("AsfbinPath", path);
                this._asfbin_path = path;
            }

            if (!Directory.Exists(this._joined_directory))
                Directory.CreateDirectory(this._joined_directory);

            Join(paths);
        }
    }

}
