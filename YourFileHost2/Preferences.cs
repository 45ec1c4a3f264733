/*
 * Singleton of user interface settings persisted with DataContractSerializer to a file named
 * "preferences" in the working directory. Instance writes defaults when the file is missing or
 * unreadable, and setting a property saves at once.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace YourFileHost2
{
	[Serializable]
	public class Preferences
	{
		private static readonly string _path = "preferences";
		private static Preferences _ins = null;

		private Preferences() 
		{
			// Defaults give seven list view columns a width of 100 each. DataContractSerializer
			// does not run this constructor when loading, so loaded widths come from the file.
			_downloaders_list_view_header_widths = new int[] { 100, 100, 100, 100, 100, 100, 100 };
		}

		private static Preferences Create()
		{
			if (!File.Exists(_path)) (new Preferences()).Save();
			try
			{
				// If loading fails, the file is overwritten with defaults and loaded again; a
				// second failure propagates.
				return Load();
			}
			catch
			{
				// ロード失敗の場合新たな設定を書き込む
				(new Preferences()).Save();
				return Load();
			}
		}

		private static Preferences Load()
		{
			using (FileStream fs = File.OpenRead(_path))
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(Preferences));
				return (Preferences)serializer.ReadObject(fs);
			}
		}

		public static Preferences Instance
		{
			get 
			{
				if (_ins == null) _ins = Create();
				return _ins;
			}
		}

		private void Save()
		{
			using (FileStream fs = File.Create(_path))
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(Preferences));
				serializer.WriteObject(fs, this);
			}
		}

		private int[] _downloaders_list_view_header_widths;
		public int[] DownloadersListViewHeaderWidths
		{
			get { return _downloaders_list_view_header_widths; }
			set 
			{
				// Only a different array reference saves; editing the returned array's elements
				// and assigning it back writes nothing.
				if (_downloaders_list_view_header_widths == value)
					return;

				_downloaders_list_view_header_widths = value;
				Save();
			}
		}
	}
}
