/*
 * Starts the downloader by first aligning the Internet Explorer context-menu script with the
 * MSIEContextMenu setting, then choosing what to run from the arguments. Two arguments build a
 * download request: a file-only request whose URI matches the video pattern opens a
 * single-download window. Any other request is handed to an already running instance if one
 * exists. Only a process that is the single running instance reaches the main downloader form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Mordsith.Util;
using Mordsith.Helper;
using YourFileHost2;

namespace YFH_Downloader {
	/// <summary>
	/// エントリポイントを含むクラスです
	/// </summary>
	public class EntryPoint {
		/// <summary>
		/// シングルトンのためのフィールド
		/// </summary>
		private static EntryPoint _ins;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		private EntryPoint(){
		}

		/// <summary>
		/// シングルトン取得のためのプロパティ
		/// </summary>
		public static EntryPoint Me{
			get{
				if (EntryPoint._ins == null) {
					EntryPoint._ins = new EntryPoint();
				}
				return EntryPoint._ins;
			}
		}

		/// <summary>
		/// MSIEのコンテキストメニューへのインストールとアンインストールを行う
		/// </summary>
		public void InstallScript(){
			bool use_menu = Setting.Instance.MSIEContextMenu;
			try{
				ScriptInstaller msi = new ScriptInstaller(Application.ExecutablePath);

				if(use_menu){
					//インストールされていなければ
					if(msi.ShouldInstall){
						// Declining records "no" in the setting instead of installing.
						if(MessageBoxHelper.ShowYesNo("インターネットエクスプローラーにメニューを追加しますか？", "インストールの確認", true) == DialogResult.No){
							Setting.Instance.SetObject("MSIEContextMenu", "no");
						}else{
							msi.Install();
							ScriptInstaller.ShowMessageSuccessInstall();
						}
					}
				}else{
					//インストールされていれば
					if(!msi.ShouldInstall){
						ScriptInstaller.Uninstall();
						ScriptInstaller.ShowMessageSuccessUninstall();
					}
				}
			}catch(Exception e){
				// System exceptions go up to Main's handler, which reports a startup failure;
				// other failures show a message and startup continues.
				if(e is SystemException)
					throw;
				else
					MessageBoxHelper.ShowException(use_menu ? "インストール失敗" : "アンインストール失敗", e);
			}
		}

		[STAThread]
		private static void Main(string[] args){
			try{
				Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
				Me.InstallScript();

				if(args.Length == 2){
					DownloadRequestInfo dri = new DownloadRequestInfo(args[0], args[1], args[1]);

					//単一ファイルのダウンロード
					if(dri.DownloadMode == DownloadMode.File_Only && YFHExtractor2.MatchVideoUri(dri.URI)){
						YFHSingleDownloaderForm f = new YFHSingleDownloaderForm();
						f.VideoUri = dri.URI;
						Application.Run(f);
						return;
					}else{
						//重複起動されない場合は起動を継続する
						if(!new InstanceControl().Singleton){
							DownloadRequestFromMSIE.SendRequest(dri);
							return;
						}
					}
				}else{
					// Without exactly two arguments, a second instance just exits.
					if(!new InstanceControl().Singleton){
						return;
					}
				}
			}catch(Exception e){
				//起動失敗通知。
				MessageBoxHelper.ShowException("起動時にエラーが発生しました。", e);
				return;
			}

			// A two-argument start reaches this form only when it is not a single video download.
			Application.Run(new YFHDownloaderForm());
		}
	}
}
