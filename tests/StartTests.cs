/*
 * Tests of start-up pieces that need no download. They cover column widths saved to the
 * preferences file, the settings file, the string list file, and how request arguments are parsed
 * into a mode, a URI and a selection. Each test first resets the environment through
 * TestEnvironment.Init.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using YourFileHost2;

namespace Tests
{
	[Collection("YFH")]
	public class StartTests
	{
		public StartTests() { TestEnvironment.Init(); }

		[Fact]
		public void MainWindowLoadsColumnWidthsAndSavesThemOnClose()
		{
			using (YFHDownloaderForm form = new YFHDownloaderForm())
			{
				form.Show();
				Application.DoEvents();
				ListView lv = (ListView)form.Controls.Find("_lv_status", false)[0];
				// Every column starts at width 100. Widening column 1 to 150 must reach the
				// preferences file when the form closes.
				Assert.All(lv.Columns.Cast<ColumnHeader>(), c => Assert.Equal(100, c.Width));
				lv.Columns[1].Width = 150;
				form.Close();
			}
			Assert.Contains("<a:int>150</a:int>", File.ReadAllText("preferences"));
		}

		[Fact]
		public void SettingReadsItsFileAndWritesChanges()
		{
			// Expected defaults are two retries and the browser menu switched off.
			Assert.Equal(2, Setting.Instance.GetInteger("RetryCount"));
			Assert.False(Setting.Instance.MSIEContextMenu);
			Assert.Equal("NG動画リスト.txt", Setting.Instance.GetString("NgVideoPath"));
			Setting.Instance.ExcludeNgWord = false;
			// Changing a switch writes it to the settings file at once, as no.
			Assert.Contains("ExcludeNgWord = no", File.ReadAllText("設定.txt", TestEnvironment.ShiftJis));
			// Set back so later tests run with the NG word filter on.
			Setting.Instance.ExcludeNgWord = true;
			// An unknown key throws instead of returning a default.
			Assert.Throws<ArgumentException>(() => Setting.Instance.GetString("NoSuchKey"));
		}

		[Fact]
		public void StringListFileReadsUniqueLinesAndRereadsAfterAdd()
		{
			// Blank lines and duplicates are dropped and the rest is sorted, so b, blank, a, b
			// gives a, b.
			File.WriteAllText("list.txt", "b.wmv\n\na.wmv\nb.wmv\n", TestEnvironment.ShiftJis);
			StringListFile list = new StringListFile("list.txt");
			Assert.Equal(new[] { "a.wmv", "b.wmv" }, list.Items);
			// The Japanese name checks that the file is written and reread in Shift JIS.
			list.Add("動画.wmv");
			Assert.True(TestEnvironment.PumpUntil(() => list.Contains("動画.wmv"), 10));
			Assert.Contains("動画.wmv", File.ReadAllLines("list.txt", TestEnvironment.ShiftJis));
		}

		[Theory]
		[InlineData("all", DownloadMode.All)]
		[InlineData("Link", DownloadMode.Link)]
		[InlineData("File_Only", DownloadMode.File_Only)]
		public void DownloadRequestInfoTakesUriModes(string mode, DownloadMode expected)
		{
			DownloadRequestInfo dri = new DownloadRequestInfo(mode, "http://ime.nu/example.com/a", "x");
			Assert.Equal(expected, dri.DownloadMode);
			// The leading host part before example.com is removed for Link and File_Only but kept
			// for All. The lowercase "all" row shows that the mode name is matched without regard
			// to case.
			Assert.Equal(expected == DownloadMode.All ? "http://ime.nu/example.com/a" : "http://example.com/a", dri.URI);
			Assert.Equal(string.Empty, dri.Selection);
		}

		[Fact]
		public void DownloadRequestInfoTakesSelectionAndRefusesUnknownMode()
		{
			// Select keeps the text as Selection and leaves URI empty. An unknown mode throws.
			DownloadRequestInfo dri = new DownloadRequestInfo("Select", "text", "text");
			Assert.Equal("text", dri.Selection);
			Assert.Equal(string.Empty, dri.URI);
			Assert.Throws<ArgumentException>(() => new DownloadRequestInfo("Foo", "x", "x"));
		}
	}
}
