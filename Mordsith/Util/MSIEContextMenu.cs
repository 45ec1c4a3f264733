/*
 * Edits Internet Explorer's per-user context menu entries in the registry. Each item is a subkey
 * under MenuExt named by its text. Its default value holds the script path, and its Contexts DWORD
 * holds flags for where the item appears.
 */
using System;
using Microsoft.Win32;

namespace Mordsith.Util
{
	/// <summary>
	/// インターネットエクスプローラーのコンテキストメニューの表示場所
	/// </summary>
	[Flags]
	public enum MenuContexts
	{
		Page = 0x1,
		Selection = 0x10,
		Link = 0x20,
	}

	/// <summary>
	/// インターネットエクスプローラーのコンテキストメニュー（HKCU\...\MenuExt）を編集する
	/// </summary>
	public class MSIEContextMenu : IDisposable
	{
		private static readonly string _menu_ext = @"Software\Microsoft\Internet Explorer\MenuExt";
		/// <summary>
		/// Created or opened when the instance is built, and closed by Dispose.
		/// </summary>
		private readonly RegistryKey _key = Registry.CurrentUser.CreateSubKey(_menu_ext);

		public static bool MenuExists(string text)
		{
			// Uses its own read-only key, so it needs no instance.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_menu_ext + @"\" + text))
				return key != null;
		}

		/// <param name="text">メニューに表示する文字列</param>
		/// <param name="path">実行するスクリプトのパス</param>
		public void AddMenu(string text, string path, MenuContexts contexts)
		{
			using (RegistryKey key = _key.CreateSubKey(text))
			{
				key.SetValue(string.Empty, path);
				key.SetValue("Contexts", (int)contexts, RegistryValueKind.DWord);
			}
		}

		public void RemoveMenu(string text)
		{
			// Passing false makes removing a missing item do nothing instead of throwing.
			_key.DeleteSubKeyTree(text, false);
		}

		public void Dispose()
		{
			_key.Close();
		}
	}
}
