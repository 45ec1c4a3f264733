/*
 * Runs a Python stub web server for the tests and makes it the default proxy, so WebRequests in
 * the test process go to it. The static constructor picks a free loopback port and starts the
 * server on it with the site folder. It then collects the server's stderr lines into Log and waits
 * up to ten seconds for the port to accept connections. Helpers place random video files and link
 * pages in that folder and compare saved files with the originals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>
	/// stubs/yfh_server.py を空いているポートで起動し、プロキシにする
	/// </summary>
	public static class StubSite
	{
		public static readonly string Folder = Path.Combine(TestEnvironment.Dir, "site");
		public static readonly string Proxy;
		public static readonly List<string> Log = new List<string>();
		private static readonly Process _server;

		static StubSite()
		{
			TestEnvironment.Init();
			Directory.CreateDirectory(Folder);
			// Port 0 lets the system choose a free port. The listener is closed at once so the
			// server can bind that port.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			string script = Path.GetFullPath(Path.Combine(TestEnvironment.Dir, "../../../../stubs/yfh_server.py"));
			ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + Folder + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["YFH_RATE"] = "400000";
			_server = Process.Start(psi);
			// Lines arrive on a reader thread, so readers of Log must take the same lock.
			_server.ErrorDataReceived += (s, e) => { lock (Log) if (e.Data != null) Log.Add(e.Data); };
			_server.BeginErrorReadLine();
			Proxy = "http://127.0.0.1:" + port;
			WebRequest.DefaultWebProxy = new WebProxy(Proxy);
			TestEnvironment.PumpUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 10);
		}

		public static void Stop()
		{
			if (!_server.HasExited) _server.Kill();
		}

		/// <summary>
		/// 動画ファイルを置き、その動画URIを返す
		/// </summary>
		public static string AddVideo(string name, int length)
		{
			byte[] data = new byte[length];
			// Seeding with the name's hash makes the content depend on the name within one run.
			new Random(name.GetHashCode()).NextBytes(data);
			File.WriteAllBytes(Path.Combine(Folder, name), data);
			return VideoUri(name);
		}

		public static string VideoUri(string name)
		{
			return "http://www.yourfilehost.com/media.php?cat=video&file=" + name;
		}

		public static void AddPage(string name, params string[] video_uris)
		{
			// Each URI becomes an anchor on its own line, with & escaped as &amp; as HTML
			// requires. For example, two URIs give two a elements.
			File.WriteAllText(Path.Combine(Folder, name), "<a href=\"" + string.Join("\">x</a>\n<a href=\"", video_uris).Replace("&", "&amp;") + "\">x</a>");
		}

		public static void AssertSame(string name)
		{
			// Compares the site copy with the saved copy byte by byte.
			Xunit.Assert.Equal(File.ReadAllBytes(Path.Combine(Folder, name)), File.ReadAllBytes(Path.Combine(TestEnvironment.SaveDirectory, name)));
		}
	}
}
