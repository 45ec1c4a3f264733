/*
 * Tests for download requests coming from outside the window. They cover separate program
 * processes started under mono, a client thread that relays a request the way the browser menu
 * would, the installer for the browser menu scripts, and a single downloader used without any
 * window. Each test first adds a stub video so the stub server is running, and deletes the saved
 * queue so a started window does not ask about it. Dispose kills any window process still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Mordsith.Util;
using Xunit;
using YourFileHost2;

namespace Tests
{
	[Collection("YFH")]
	public class RequestTests : IDisposable
	{
		private static readonly string Exe = Path.Combine(TestEnvironment.Dir, "YFHDownloader.exe");
		private Process _window;

		public RequestTests() { StubSite.AddVideo("warmup.wmv", 1); File.Delete("前回のダウンロードキュー.txt"); }

		public void Dispose()
		{
			if (_window != null && !_window.HasExited) _window.Kill();
		}

		private static Process StartProgram(string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args);
			psi.UseShellExecute = false;
			// The child process gets the stub server's address in http_proxy.
			psi.EnvironmentVariables["http_proxy"] = StubSite.Proxy;
			return Process.Start(psi);
		}

		private static bool Saved(string name)
		{
			return TestEnvironment.PumpUntil(() => File.Exists(Path.Combine(TestEnvironment.SaveDirectory, name)), 30);
		}

		[Fact]
		public void RequestFromSecondProcessIsHandedToTheRunningWindow()
		{
			string uri = StubSite.AddVideo("selected.wmv", 3000);
			_window = StartProgram("");
			// Gives the first process three seconds to open its window, so the second process
			// finds it running.
			System.Threading.Thread.Sleep(3000);
			// The second process must hand the selection over and exit with code 0 within ten
			// seconds. The first process keeps running and saves the video.
			using (Process second = StartProgram("Select \"text " + uri + " text\""))
			{
				Assert.True(second.WaitForExit(10000));
				Assert.Equal(0, second.ExitCode);
			}
			Assert.True(Saved("selected.wmv"));
			Assert.False(_window.HasExited);
		}

		[Fact]
		public void RequestWithNothingRunningOpensTheWindowAndCarriesItOut()
		{
			StubSite.AddPage("linkpage.html", StubSite.AddVideo("frompage.wmv", 3000));
			// With no window open, the Link request itself must open one and download the video
			// linked from the page.
			_window = StartProgram("Link http://pages.example.com/linkpage.html");
			Assert.True(Saved("frompage.wmv"));
			Assert.False(_window.HasExited);
		}

		[Fact]
		public void RequestsFromClientThreadsAfterABrokenOneAreAllCarriedOut()
		{
			using (YFHDownloaderForm form = new YFHDownloaderForm())
			{
				form.Show();
				// Leaves the relay file in the temp folder holding just x, the broken request that
				// the requests sent afterwards must get past.
				File.WriteAllText(Path.Combine(Path.GetTempPath(), "yfh_downloader__msie_relay_file"), "x");
				foreach (string name in new[] { "thread1.wmv", "thread2.wmv" })
				{
					TestEnvironment.PumpUntil(() => false, 2); // 連射防止の 1 秒を空ける
					string uri = StubSite.AddVideo(name, 1000);
					// Each request is sent from a fresh thread that is joined at once. The UI is
					// then pumped until the downloaded list names the video.
					Thread client = new Thread(() => DownloadRequestFromMSIE.SendRequest(new DownloadRequestInfo("Link", uri, uri)));
					client.Start();
					client.Join();
					Assert.True(TestEnvironment.PumpUntil(() => DownloadedVideoList.Instance.Contains(name), 20));
				}
				form.Close();
			}
		}

		[Fact]
		public void ScriptInstallerWritesScriptsAndMenusAndUninstallRemovesThem()
		{
			ScriptInstaller msi = new ScriptInstaller(Exe);
			// Uninstalls first, so the test starts with no scripts and no menus whatever an
			// earlier run left behind.
			ScriptInstaller.Uninstall();
			Assert.True(msi.ShouldInstall);
			msi.Install();
			Assert.False(msi.ShouldInstall);
			string script = File.ReadAllText(Path.Combine(TestEnvironment.Dir, "script", "link.htm"), TestEnvironment.ShiftJis);
			// The link script must call the program path, followed by an escaped quote and the
			// Link mode.
			Assert.Contains(Exe + "\\\" Link ", script);
			foreach (string key in new[] { "MSIEContextMenu_DownloadAll", "MSIEContextMenu_DownloadLink", "MSIEContextMenu_DownloadSelect" })
				Assert.True(MSIEContextMenu.MenuExists(Setting.Instance.GetString(key)));
			ScriptInstaller.Uninstall();
			Assert.True(msi.ShouldInstall);
			Assert.False(MSIEContextMenu.MenuExists(Setting.Instance.GetString("MSIEContextMenu_DownloadAll")));
		}

		[Fact]
		public void SingleDownloadSavesUnderTheChosenName()
		{
			string uri = StubSite.AddVideo("single.wmv", 4000);
			string dir = Path.Combine(TestEnvironment.Dir, "single");
			Directory.CreateDirectory(dir);
			using (YFHDownloader2 dl = new YFHDownloader2(null, uri, dir, "chosen.wmv"))
			{
				dl.Start();
				dl.WaitUntilDone();
				Assert.True(dl.HasCompleted);
			}
			byte[] data = File.ReadAllBytes(Path.Combine(StubSite.Folder, "single.wmv"));
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "chosen.wmv")));

			// 選んだ名前で残した断片から再開する
			File.Delete(Path.Combine(dir, "chosen.wmv"));
			// The fragment name is the chosen name, the lowercase hex MD5 of the full content
			// without dashes, and .etag. The test expects this to match the server's tag, so the
			// download resumes from the fragment.
			string fragment = Path.Combine(dir, "chosen.wmv." + BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "").ToLower() + ".etag");
			// Keeps the first 1500 of the 4000 bytes. The second run must complete the file and
			// delete the fragment.
			File.WriteAllBytes(fragment, data.Take(1500).ToArray());
			using (YFHDownloader2 dl = new YFHDownloader2(null, uri, dir, "chosen.wmv"))
			{
				dl.Start();
				dl.WaitUntilDone();
			}
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "chosen.wmv")));
			Assert.False(File.Exists(fragment));
		}
	}
}
