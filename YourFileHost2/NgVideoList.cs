/*
 * Singleton list of video names never to download, loaded from the NgVideoPath file;
 * Helper.ShouldDownload tests names against it exactly through Contains.
 */
using System.Text;

////////////////////////////////////////////////////////////////////////
namespace YourFileHost2
{
	public sealed class NgVideoList : StringListFile
	{
		private static NgVideoList _ins    = null;
		private NgVideoList() : base(Setting.Instance.GetString("NgVideoPath")) {}

		public static NgVideoList Instance
		{
			get
			{
				lock(typeof(NgVideoList))
				{
					if (_ins == null)
					{
						_ins = new NgVideoList(); 
					}
					
					return _ins;
				}
			}
		}
	}
}
