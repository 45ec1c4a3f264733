/*
 * Lazily created singleton list of container page URIs, loaded from the file named by the
 * ContainerUriPath setting and kept current through StringListFile.
 */
using System.Text;

////////////////////////////////////////////////////////////////////////
namespace YourFileHost2
{
	public sealed class ContainerUriList : StringListFile
	{
		private static ContainerUriList _ins    = null;
		private ContainerUriList() : base(Setting.Instance.GetString("ContainerUriPath")) {}

		public static ContainerUriList Instance
		{
			get
			{
				lock(typeof(ContainerUriList))
				{
					if (_ins == null) 
					{
						_ins = new ContainerUriList();
					}
					return _ins;
				}
			}
		}
	}
}
