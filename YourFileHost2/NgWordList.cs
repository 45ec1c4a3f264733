/*
 * Singleton list of words from the NgWordPath file; any video name containing one is skipped
 * through Match.
 */
using System.Text;

namespace YourFileHost2
{
	public sealed class NgWordList : StringListFile
	{
		private static NgWordList _ins    = null;
		private NgWordList() : base(Setting.Instance.GetString("NgWordPath")) {}

		public static NgWordList Instance
		{
			get
			{
				lock(typeof(NgWordList))
				{
					if (_ins == null)
					{
						_ins = new NgWordList(); 
					}
					return _ins;
				}
			}
		}
	}
}
