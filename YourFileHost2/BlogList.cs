/*
 * Singleton holding the blog base URIs read from the file named by the BlogUriPath setting, and
 * expanding them into daily archive page URIs.
 */
using System;
using System.Collections;
using System.Text;

////////////////////////////////////////////////////////////////////////
namespace YourFileHost2
{
	public sealed class BlogList : StringListFile
	{
		private static BlogList _ins    = null;
		private BlogList() : base(Setting.Instance.GetString("BlogUriPath")) {}

		public static BlogList Instance
		{
			get
			{
				lock (typeof(BlogList))
				{
					if (_ins == null)
					{
						_ins = new BlogList();
					}
					return _ins;
				}
			}
		}

		public string[] GetLastNDaysVideos(int days)
		{
			DateTime now  = DateTime.Now;
			ArrayList al  = new ArrayList();

			foreach (string uri in this.Items)
			{
				// For days = 2 the loop visits today (difference 0) and yesterday (1) and stops at
				// 2, so each base URI U yields U + "blog-date-" + yyyyMMdd + ".html" for two days.
				// Days of 0 or less yield nothing, and U must end with its own separator.
				for (DateTime dt = now; (now - dt).Duration().Days < days; dt = dt.AddDays(-1))
					// blog-date-yyyyMMdd.html とblog-date-yyyy-mm-dd.html の二種類があるが、
					// ドメインによって違うとかではないばず・・。
					al.Add(String.Format("{0}blog-date-{1:0000}{2:00}{3:00}.html", uri, dt.Year, dt.Month, dt.Day));
			}

			string[] result = new string[al.Count];
			al.CopyTo(result);
			return result;
		}
	}
}
