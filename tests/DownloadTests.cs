/*
 * UI tests that drive the main download window by clicking its buttons by control name. They then
 * check the stub site's files, the save folder, the download log and the list files. Each test
 * gets a freshly shown form, and the saved queue file is deleted so no test begins with a leftover
 * queue. Run clicks a button and waits until the start button is enabled again, which is how a
 * finished download round is recognised.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using YourFileHost2;

namespace Tests
{
	/// <summary>
	/// Sharing the YFH collection makes xUnit run these classes one at a time, because they share
	/// working-directory files and singleton lists.
	/// </summary>
	[Collection("YFH")]
	public class DownloadTests : IDisposable
	{
		private readonly YFHDownloaderForm _form = new YFHDownloaderForm();

		public DownloadTests()
		{
			// Touching StubSite runs its static constructor, so the stub server is up before the
			// form makes any request.
			StubSite.AddVideo("warmup.wmv", 1);
			File.Delete("前回のダウンロードキュー.txt");
			_form.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			_form.Close();
			_form.Dispose();
		}

		private T Find<T>(string name) where T : Control
		{
			// Also searches nested controls. If no control has that name, indexing the empty
			// result throws and the test fails.
			return (T)_form.Controls.Find(name, true)[0];
		}

		private static void WriteList(string path, StringListFile list, params string[] lines)
		{
			// Writes the list file and then waits until the list object holds the non-empty lines
			// sorted by current culture. For example, the lines "" and "naughty" must give just
			// "naughty".
			File.WriteAllLines(path, lines, TestEnvironment.ShiftJis);
			Assert.True(TestEnvironment.PumpUntil(() => list.Items.SequenceEqual(lines.Where(s => s.Length > 0).OrderBy(s => s, StringComparer.CurrentCulture)), 10));
		}

		/// <summary>
		/// ボタンを押し、ダウンロードが終わってボタンが戻るまで待つ
		/// </summary>
		private void Run(string button)
		{
			Find<Button>(button).PerformClick();
			// The start button must be disabled right after the click, proving a round began. The
			// button then has up to 60 seconds to come back.
			Assert.False(Find<Button>("_btn_start").Enabled);
			Assert.True(TestEnvironment.PumpUntil(() => Find<Button>("_btn_start").Enabled, 60));
		}

		private static string[] LogLines(string name)
		{
			// Matching the name with a space on each side keeps a longer file name that merely
			// contains it from counting.
			return File.ReadAllLines(Path.Combine(TestEnvironment.SaveDirectory, "ダウンロードログ.txt"), TestEnvironment.ShiftJis).Where(l => l.Contains(" " + name + " ")).ToArray();
		}

		[Fact]
		public void DownloadFindsVideosInContainerPagesAndSkipsFilteredOnes()
		{
			WriteList("抽出元URLリスト.txt", ContainerUriList.Instance, "http://pages.example.com/c1.html");
			WriteList("NGワードリスト.txt", NgWordList.Instance, "", "naughty");
			// One container page links three videos. The third contains the NG word, so no file
			// may appear for it.
			StubSite.AddPage("c1.html", StubSite.AddVideo("c1a.wmv", 30000), StubSite.AddVideo("c1b.wmv", 20000), StubSite.AddVideo("c1naughty.wmv", 10));
			Run("_btn_start");
			StubSite.AssertSame("c1a.wmv");
			StubSite.AssertSame("c1b.wmv");
			Assert.False(File.Exists(Path.Combine(TestEnvironment.SaveDirectory, "c1naughty.wmv")));
			Assert.Contains("c1b.wmv", File.ReadAllLines("ダウンロード済み動画リスト.txt", TestEnvironment.ShiftJis));
			// Exactly one log line for the video must report its full length as received over
			// total.
			Assert.Single(LogLines("c1a.wmv"), l => l.EndsWith(" 30000/30000"));
			Assert.Contains("c1a.wmv", Find<TextBox>("_tb_complete").Text);
			// The list is polled rather than checked once, which gives it time to pick up the name
			// added by the download.
			Assert.True(TestEnvironment.PumpUntil(() => DownloadedVideoList.Instance.Contains("c1a.wmv"), 10));
		}

		[Fact]
		public void DownloadWithoutContainersReadsTheBlogPagesOfTheLastDays()
		{
			WriteList("抽出元URLリスト.txt", ContainerUriList.Instance);
			WriteList("ブログURLリスト.txt", BlogList.Instance, "http://blog.example.com/");
			// With the container list empty, the page dated four days back is expected to be read.
			// The page dated five days back, built the same way, must not lead to a download.
			StubSite.AddPage("blog-date-" + DateTime.Now.AddDays(-4).ToString("yyyyMMdd") + ".html", StubSite.AddVideo("blog4.wmv", 1000));
			StubSite.AddPage("blog-date-" + DateTime.Now.AddDays(-5).ToString("yyyyMMdd") + ".html", StubSite.AddVideo("blog5.wmv", 1000));
			Run("_btn_start");
			StubSite.AssertSame("blog4.wmv");
			Assert.False(File.Exists(Path.Combine(TestEnvironment.SaveDirectory, "blog5.wmv")));
		}

		[Fact]
		public void VideoWithoutLinkIsRetriedAndLoggedAsFailed()
		{
			// The callback fills the extractor dialog with a URI that has no file on the stub site
			// and confirms it. Disposing the timer after Run stops it from answering again.
			using (Timer t = TestEnvironment.OnDialog<ExtractorDialog>(d => { d.Controls.OfType<TextBox>().First().Text = StubSite.VideoUri("gone.wmv"); d.DialogResult = DialogResult.OK; }))
				Run("_btn_input");
			string[] lines = LogLines("gone.wmv");
			// One first attempt plus RetryCount retries gives the number of failure lines, e.g. 3
			// lines when RetryCount is 2.
			Assert.Equal(1 + Setting.Instance.GetInteger("RetryCount"), lines.Length);
			Assert.All(lines, l => Assert.StartsWith("! ", l));
			Assert.Contains("ダウンロード失敗", lines[0]);
		}

		[Fact]
		public void StopKeepsTheFragmentAndRestartResumesIt()
		{
			// The video is large enough that the transfer is still running when the test stops it.
			string uri = StubSite.AddVideo("long.wmv", 2000000);
			using (Timer t = TestEnvironment.OnDialog<ExtractorDialog>(d => { d.Controls.OfType<TextBox>().First().Text = "see " + uri; d.DialogResult = DialogResult.OK; }))
				Find<Button>("_btn_input").PerformClick();
			Assert.True(TestEnvironment.PumpUntil(() => _form.Controls.Find("_lv_status", true).Cast<ListView>().Any(lv => lv.Items.Count > 0 && lv.Items[0].SubItems[2].Text.StartsWith("4")), 20));
			Find<Button>("_btn_stop").PerformClick();
			TestEnvironment.PumpUntil(() => false, 1); // 停止の通知を受け取ってから再開する
			// Stopping must leave exactly one partial file, named after the video and ending in
			// .etag, that is shorter than the full 2,000,000 bytes. The saved queue must hold just
			// this URI.
			string fragment = Directory.GetFiles(TestEnvironment.SaveDirectory, "long.wmv.*.etag").Single();
			long kept = new FileInfo(fragment).Length;
			Assert.InRange(kept, 1, 1999999);
			Assert.Equal(new[] { uri }, File.ReadAllLines("前回のダウンロードキュー.txt"));

			// Restart takes the saved queue. A 206 response for long.wmv in the server log shows
			// that only the missing range was fetched, and the fragment must be gone once the file
			// is complete.
			Run("_btn_restart");
			StubSite.AssertSame("long.wmv");
			Assert.False(File.Exists(fragment));
			// Log is filled from the server's stderr on another thread, so it is read under the
			// same lock.
			lock (StubSite.Log) Assert.Contains(StubSite.Log, l => l.Contains("/long.wmv ") && l.Contains("\" 206 "));
		}

		[Fact]
		public void SavedQueueIsKeptWhenTheUserAnswersNo()
		{
			File.WriteAllText("前回のダウンロードキュー.txt", StubSite.VideoUri("queued.wmv") + "\n");
			string[] names = null;
			// Records the names the dialog shows and answers No. The expected name is the file
			// part of the queued URI, queued.wmv.
			using (Timer t = TestEnvironment.OnDialog<DownloadTaskDialog>(d => { names = d.Controls.OfType<TextBox>().First().Lines; d.DialogResult = DialogResult.No; }))
			{
				Find<Button>("_btn_start").PerformClick();
				Assert.True(TestEnvironment.PumpUntil(() => names != null, 10));
			}
			Assert.Equal(new[] { "queued.wmv" }, names);
			// After No nothing starts, so the start button stays enabled.
			Assert.True(Find<Button>("_btn_start").Enabled);
		}

		[Fact]
		public void RestartWithoutSavedQueueOnlyTellsSo()
		{
			string text = null;
			// Records the caption of the window that appears over the main form and closes it.
			using (Timer t = TestEnvironment.OnDialog<Form>(d => { text = d.Text; d.Close(); }, _form))
			{
				Find<Button>("_btn_restart").PerformClick();
			}
			Assert.Equal("ダウンロードの再開", text);
			Assert.True(Find<Button>("_btn_start").Enabled);
		}

		[Fact]
		public void TextWithoutLinksStartsNothing()
		{
			// Text without links must leave the window idle, with start enabled and stop disabled.
			using (Timer t = TestEnvironment.OnDialog<ExtractorDialog>(d => { d.Controls.OfType<TextBox>().First().Text = "no links"; d.DialogResult = DialogResult.OK; }))
				Find<Button>("_btn_input").PerformClick();
			Assert.True(Find<Button>("_btn_start").Enabled);
			Assert.False(Find<Button>("_btn_stop").Enabled);
		}
	}
}
