/*
 * Sorts an ArrayList in place and removes duplicates, leaving each distinct value once.
 */
using System;
using System.Collections;

namespace Mordsith.Helper
{
	public class CollectionHelper
	{
		private CollectionHelper() {}

		/// <summary>
		/// 並べ替えて重複を取り除く
		/// </summary>
		public static void Unique(ArrayList list)
		{
			list.Sort();
			// Walking backward keeps the indexes of unvisited items valid after each RemoveAt.
			for (int i = list.Count - 1; i > 0; i--)
				if (Equals(list[i], list[i - 1])) list.RemoveAt(i);
		}
	}
}
