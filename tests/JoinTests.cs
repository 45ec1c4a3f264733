/*
 * Tests for joining dropped video parts with a stub joining program. Part files are written to a
 * parts folder and passed to the window's private _vg field through reflection, as if they had
 * been dropped. The joined file is expected in a subfolder of the save folder. The form is created
 * on the first drop only, after the program path setting is stored, so the window starts with that
 * setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using YourFileHost2;

namespace Tests
{
	[Collection("YFH")]
	public class JoinTests : IDisposable
	{
		/// <summary>
		/// The stub program lives four folder levels above the test output folder, under stubs.
		/// </summary>
		private static readonly string Asfbin = Path.GetFullPath(Path.Combine(TestEnvironment.Dir, "../../../../stubs/asfbin"));
		private static readonly string Parts = Path.Combine(TestEnvironment.Dir, "parts");
		private static readonly string Joined = Path.Combine(TestEnvironment.SaveDirectory, "結合済み動画");
		private YFHDownloaderForm _form;

		public JoinTests()
		{
			TestEnvironment.Init();
			Directory.CreateDirectory(Parts);
		}

		public void Dispose()
		{
			_form.Close();
			_form.Dispose();
		}

		private static string Part(string name, string content)
		{
			string path = Path.Combine(Parts, name);
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>
		/// メインウィンドウの VideoGlue にファイルをドロップする
		/// </summary>
		private void Drop(string asfbin_path, params string[] paths)
		{
			// Later drops in the same test reuse this window, so the asfbin_path argument then has
			// no effect.
			if (_form == null)
			{
				Setting.Instance.SetObject("AsfbinPath", asfbin_path);
				_form = new YFHDownloaderForm();
				_form.Show();
				Application.DoEvents();
			}
			// The field is private, so reflection is used to reach it. OnFileDropped is then
			// called directly, in place of a real drop.
			VideoGlue vg = (VideoGlue)typeof(YFHDownloaderForm).GetField("_vg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
			vg.OnFileDropped(paths);
		}

		[Fact]
		public void DroppedPartsAreJoinedAfterAskingForAsfbinAndTheSourcesDeleted()
		{
			// The parts are listed out of order. The expected result AAABBB means clip01 must be
			// joined before clip02, and the output name is clip.
			string[] parts = { Part("clip02.wmv", "BBB"), Part("clip01.wmv", "AAA") };
			// The stored path does not exist, so the window has to ask for the program. The
			// callback supplies the stub path, which must then be written to the settings file.
			using (Timer t = TestEnvironment.OnDialog<AsfbinDialog>(d => { d.Controls.OfType<TextBox>().First().Text = Asfbin; d.DialogResult = DialogResult.OK; }))
				Drop(Path.Combine(Parts, "no_asfbin"), parts);
			Assert.True(TestEnvironment.PumpUntil(() => !File.Exists(parts[0]) && !File.Exists(parts[1]), 10));
			Assert.Equal("AAABBB", File.ReadAllText(Path.Combine(Joined, "clip.asf")));
			Assert.Contains("AsfbinPath = " + Asfbin, File.ReadAllText("設定.txt", TestEnvironment.ShiftJis));
		}

		[Fact]
		public void NameWithoutTrailingDigitsIsUsedWhole()
		{
			// The sorted first name, movie, has no trailing digits, so the output is expected to
			// take that name unchanged.
			Drop(Asfbin, Part("movie_b.wmv", "2"), Part("movie.wmv", "1"));
			Assert.True(TestEnvironment.PumpUntil(() => File.Exists(Path.Combine(Joined, "movie.asf")), 10));
		}

		[Fact]
		public void SecondDropDuringAJoinJoinsBothBatches()
		{
			// The test relies on ASFBIN_DELAY keeping the first join busy when the second drop
			// arrives 500 ms later. The variable is cleared in finally so later tests run without
			// it.
			Environment.SetEnvironmentVariable("ASFBIN_DELAY", "1");
			try
			{
				string[] first = { Part("first1.wmv", "1"), Part("first2.wmv", "2") };
				Drop(Asfbin, first);
				System.Threading.Thread.Sleep(500);
				string[] second = { Part("second1.wmv", "3"), Part("second2.wmv", "4") };
				Drop(Asfbin, second);
				Assert.True(TestEnvironment.PumpUntil(() => !first.Concat(second).Any(File.Exists), 10));
				Assert.Equal("12", File.ReadAllText(Path.Combine(Joined, "first.asf")));
				Assert.Equal("34", File.ReadAllText(Path.Combine(Joined, "second.asf")));
			}
			finally
			{
				Environment.SetEnvironmentVariable("ASFBIN_DELAY", null);
			}
		}

		[Fact]
		public void FailedJoinLeavesTheSources()
		{
			string part = Part("keep1.wmv", "K");
			// keep2.wmv is never written, so the join cannot succeed. The three-second wait is
			// expected to time out with the existing part still in place.
			Drop(Asfbin, part, Path.Combine(Parts, "keep2.wmv"));
			TestEnvironment.PumpUntil(() => !File.Exists(part), 3);
			Assert.True(File.Exists(part));
			Assert.False(File.Exists(Path.Combine(Joined, "keep.asf")));
		}
	}
}
