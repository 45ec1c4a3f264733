/*
 * Reads a text file with a given encoding and keeps only the non-empty lines. GetProperties builds
 * on that list to parse "key = value" lines into a Hashtable, trimming both sides.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Mordsith.Helper
{
	public class StreamHelper
	{
		private StreamHelper() {}

		/// <summary>
		/// 空でない行を読み込む
		/// </summary>
		public static string[] GetLines(string path, Encoding encoding)
		{
			ArrayList lines = new ArrayList();
			// Lines holding only spaces have nonzero length, so only truly empty lines are
			// dropped.
			foreach (string line in File.ReadAllLines(path, encoding))
				if (line.Length > 0) lines.Add(line);
			return (string[])lines.ToArray(typeof(string));
		}

		/// <summary>
		/// 「キー = 値」の行を読み込む
		/// </summary>
		public static IDictionary GetProperties(string path, Encoding encoding)
		{
			IDictionary dict = new Hashtable();
			foreach (string line in GetLines(path, encoding))
			{
				// Splits at the first '=', so a value may contain '='; for example "a = b=c" gives
				// key "a" and value "b=c".
				int i = line.IndexOf('=');
				// Lines with no '=' are ignored.
				if (i < 0) continue;
				// A repeated key keeps the value from its last line.
				dict[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
			}
			return dict;
		}
	}
}
