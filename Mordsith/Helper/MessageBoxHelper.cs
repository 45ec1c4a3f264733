/*
 * Wraps MessageBox calls. One pair shows an exception's message as an error dialog with an OK
 * button, with or without an owner window. The other asks a yes/no question and returns the button
 * pressed.
 */
using System;
using System.Windows.Forms;

namespace Mordsith.Helper
{
	public class MessageBoxHelper
	{
		private MessageBoxHelper() {}

		public static void ShowException(string caption, Exception e)
		{
			ShowException(null, caption, e);
		}

		public static void ShowException(IWin32Window owner, string caption, Exception e)
		{
			MessageBox.Show(owner, e.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <param name="default_yes">「はい」を既定のボタンにするか</param>
		public static DialogResult ShowYesNo(string text, string caption, bool default_yes)
		{
			// In the YesNo layout, Button1 is Yes and Button2 is No.
			return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
				default_yes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2);
		}
	}
}
