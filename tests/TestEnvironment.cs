/*
 * Resets and drives a shared test setup. The static constructor runs once: it moves the working
 * directory to the exe folder, clears leftover .txt files, "preferences" and the save folder, then
 * writes a fresh Shift-JIS 設定.txt. Calling the empty Init forces that constructor to run.
 * PumpUntil and OnDialog work through the WinForms message loop so tests can wait for conditions
 * and answer dialogs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// すべてのテストの後で stubs のサーバーを止める
	/// </summary>
	[CollectionDefinition("YFH")]
	public class YFHCollection : ICollectionFixture<YFHCollection>, IDisposable
	{
		/// <summary>
		/// Runs once, after every test in the "YFH" collection has finished.
		/// </summary>
		public void Dispose() { StubSite.Stop(); }
	}

	/// <summary>
	/// テストはプログラムと同じく exe のフォルダで動き、設定.txt と保存先をそこに置く
	/// </summary>
	public static class TestEnvironment
	{
		public static readonly Encoding ShiftJis = Encoding.GetEncoding("shift-jis");
		public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly string SaveDirectory = Path.Combine(Dir, "save");

		static TestEnvironment()
		{
			// The relative paths below resolve against this directory, so it must be set first.
			Environment.CurrentDirectory = Dir;
			// Deletes every .txt here, including any earlier 設定.txt.
			foreach (string f in Directory.GetFiles(Dir, "*.txt")) File.Delete(f);
			File.Delete("preferences");
			if (Directory.Exists(SaveDirectory)) Directory.Delete(SaveDirectory, true);
			File.WriteAllText("設定.txt", "SaveDirectory = " + SaveDirectory + "\nJoinedDirectory = " + Path.Combine(SaveDirectory, "結合済み動画")
				+ "\nVersion = 100\nConnectionLimit = 2\nRetryCount = 2\nMSIEContextMenu = no\n", ShiftJis);
		}

		public static void Init() {}

		/// <summary>
		/// 条件が満たされるまでメッセージを処理する
		/// </summary>
		public static bool PumpUntil(Func<bool> done, int seconds = 30)
		{
			DateTime limit = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				// Returns false on timeout; a condition that is already true returns at once.
				if (DateTime.Now > limit) return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>
		/// 開いたダイアログ（except 以外）を見つけたら一度だけ操作するタイマー
		/// </summary>
		public static Timer OnDialog<T>(Action<T> act, Form except = null) where T : Form
		{
			Timer t = new Timer();
			t.Interval = 100;
			// The WinForms timer only ticks while messages are pumped, for example by PumpUntil.
			// It stops before act runs, so a modal act cannot trigger a second call.
			t.Tick += (s, e) => { T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f != except); if (dlg != null) { t.Stop(); act(dlg); } };
			t.Start();
			return t;
		}
	}
}
