/*
 * Tests of the download filters and of leftover partial files. ShouldDownload is checked against
 * each list and against the save folder, first with all three filter settings on and then with
 * them off. The fragment tests plant a .etag file and check whether a downloader replaces it or
 * keeps it.
 */
using System;
using System.IO;
using Xunit;
using YourFileHost2;

namespace Tests
{
	[Collection("YFH")]
	public class RuleTests
	{
		public RuleTests() { TestEnvironment.Init(); }

		[Fact]
		public void ShouldDownloadAppliesEachFilterUnlessItsSettingIsOff()
		{
			Directory.CreateDirectory(TestEnvironment.SaveDirectory);
			File.WriteAllText(Path.Combine(TestEnvironment.SaveDirectory, "there.wmv"), "x");
			DownloadedVideoList.Instance.Add("done.wmv");
			NgVideoList.Instance.Add("ngvideo.wmv");
			NgWordList.Instance.Add("badword");
			// Waits until all three lists report their new entry, since the additions are not
			// visible to Contains and Match at once.
			Assert.True(TestEnvironment.PumpUntil(() => DownloadedVideoList.Instance.Contains("done.wmv") && NgVideoList.Instance.Contains("ngvideo.wmv") && NgWordList.Instance.Match("a_badword_b.wmv"), 10));

			// Builds a video URI from a bare name and asks whether it should be saved to the save
			// folder.
			Func<string, bool> should = name => Helper.ShouldDownload(StubSite.VideoUri(name), TestEnvironment.SaveDirectory);
			Assert.True(should("fine.wmv"));
			Assert.False(should("done.wmv"));
			Assert.False(should("ngvideo.wmv"));
			Assert.False(should("a_badword_b.wmv"));
			Assert.False(should("there.wmv"));
			// A URI that is not a video URI is refused.
			Assert.False(Helper.ShouldDownload("http://example.com/", TestEnvironment.SaveDirectory));
			try
			{
				// Turns off all three filters in one chained assignment. finally sets them back to
				// true, so the shared settings stay on for other tests.
				Setting.Instance.ExcludePreviouslyDonwloaded = Setting.Instance.ExcludeNgVideo = Setting.Instance.ExcludeNgWord = false;
				Assert.True(should("done.wmv"));
				Assert.True(should("ngvideo.wmv"));
				Assert.True(should("a_badword_b.wmv"));
				// A file already in the save folder stays refused even with all three filters off.
				Assert.False(should("there.wmv"));
			}
			finally
			{
				Setting.Instance.ExcludePreviouslyDonwloaded = Setting.Instance.ExcludeNgVideo = Setting.Instance.ExcludeNgWord = true;
			}
		}

		[Fact]
		public void FragmentWithAnotherETagIsDownloadedWhole()
		{
			string uri = StubSite.AddVideo("stale.wmv", 5000);
			Directory.CreateDirectory(TestEnvironment.SaveDirectory);
			// The fragment's tag differs from the server's, and its 7000 bytes exceed the
			// 5000-byte video.
			string fragment = Path.Combine(TestEnvironment.SaveDirectory, "stale.wmv.0123abcd.etag");
			File.WriteAllBytes(fragment, new byte[7000]);
			using (YFHDownloader2 dl = new YFHDownloader2(null, uri, TestEnvironment.SaveDirectory))
			{
				// The downloader must notice the fragment when it is constructed, before Start.
				Assert.True(dl.YFH.IsFragment);
				dl.Start();
				dl.WaitUntilDone();
				Assert.Equal(VideoState.Completed, dl.VideoState);
			}
			StubSite.AssertSame("stale.wmv");
			// Completion must bring the full file and remove the stale fragment.
			Assert.False(File.Exists(fragment));
		}

		[Fact]
		public void FragmentIsKeptWhenTheResumeFails()
		{
			// 動画ページのリンク先が 404 を返す
			File.WriteAllText(Path.Combine(StubSite.Folder, "expired.html"), "\"http://38.1.2.3/dl/" + new string('0', 32) + "/00000000/video/expired.wmv\"");
			Directory.CreateDirectory(TestEnvironment.SaveDirectory);
			string fragment = Path.Combine(TestEnvironment.SaveDirectory, "expired.wmv.0123abcd.etag");
			File.WriteAllBytes(fragment, new byte[3000]);
			using (YFHDownloader2 dl = new YFHDownloader2(null, "http://pages.example.com/expired.html?cat=video&file=expired.wmv", TestEnvironment.SaveDirectory))
			{
				dl.Start();
				dl.WaitUntilDone();
				Assert.Equal(VideoState.Failed, dl.VideoState);
			}
			// The failed resume must leave all 3000 bytes of the fragment for a later attempt.
			Assert.Equal(3000, new FileInfo(fragment).Length);
		}
	}
}
