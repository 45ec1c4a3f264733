/*
 * Makes a control accept dropped files. The constructor enables dropping and hooks the drag
 * events. Entering offers a copy effect only when file paths are being dragged, and a drop passes
 * the path array to the subclass.
 */
using System;
using System.Windows.Forms;

namespace Mordsith.Util
{
	/// <summary>
	/// コントロールへのファイルのドロップを受け付ける
	/// </summary>
	public abstract class FileDragDrop
	{
		protected FileDragDrop(Control control)
		{
			control.AllowDrop = true;
			control.DragEnter += new DragEventHandler(OnDragEnter);
			control.DragDrop += new DragEventHandler(OnDragDrop);
		}

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void OnDragDrop(object sender, DragEventArgs e)
		{
			string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
			// Skipped when the dropped data has no file list.
			if (paths != null) OnFileDropped(paths);
		}

		/// <summary>
		/// ファイルがドロップされた
		/// </summary>
		public abstract void OnFileDropped(string[] paths);
	}
}
