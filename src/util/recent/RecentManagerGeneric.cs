/*
 * Keeps recent paths in recent.xml in the application's base directory, matching paths without
 * regard to case. addAndSave adds a path or refreshes the existing entry's time, sorts newest
 * first and rewrites the whole file. load replaces the list with one item per child of the root
 * element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace CommonLib.util.recent
{
	public class RecentManagerGeneric
	{
		string fnPure = "recent.xml";

		private string fnFull
		{
			get
			{
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fnPure);
			}
		}
		protected List<RecentItem> list = new List<RecentItem>();
		public RecentManagerGeneric()
		{

		}

		protected void processItems()
		{
			int f = 0;
			for (; f < list.Count; f++)
			{
			}
		}

		/// <summary>
		/// Two items are equal when their upper-cased paths match.
		/// </summary>
		private class MyComparer : IEqualityComparer<RecentItem>
		{
			#region IEqualityComparer<RecentItem> Members

			public bool Equals(RecentItem x, RecentItem y)
			{
				return x.path.ToUpper().Equals(y.path.ToUpper());
			}

			public int GetHashCode(RecentItem obj)
			{
				return obj.GetHashCode();
			}

			#endregion
		}

		/// <summary>
		/// Sorts the list as a side effect and returns the newest path, or null when the list is
		/// empty.
		/// </summary>
		public string getLastPath
		{
			get
			{
				string s = null;
				if (list.Count > 0)
				{
					sort();
					s = list[0].path;
				}
				return s;
			}
		}

		public virtual void addAndSave(string s)
		{
			RecentItem ri = new RecentItem(s);
			bool quit = false;
			for (int gg = 0; gg < list.Count; gg++)
			{
				RecentItem cur = list[gg];
				if (cur.path.ToUpper() == ri.path.ToUpper())
				{
					cur.update();
					quit = true;
					break;
				}
			}
			if (!quit)
			{
				list.Add(ri);
			}

			sort();
			save();
		}

		protected void sort()
		{
			// The parameters are named in reverse, so comparing r1 to r2 puts later dates first.
			list.Sort(delegate(RecentItem r2, RecentItem r1)
			{
				return (r1.Date).CompareTo(r2.Date);
			});
		}

		private void save()
		{
			Stream str = new FileStream(fnFull, FileMode.Create);
			// The writer uses code page 1251, and FileMode.Create truncates any existing file
			// before writing.
			XmlTextWriter w = new XmlTextWriter(str, Encoding.GetEncoding(1251));
			XmlUtils.setStandardIndents(w);
			w.WriteStartDocument();
			w.WriteStartElement("recent");

			foreach (RecentItem ri in list)
			{
				ri.writeItem(w);
			}

			w.WriteEndElement();
			w.WriteEndDocument();
			w.Flush();
			w.Close();
		}

		public void load()
		{
			if (!File.Exists(fnFull)) return;
			XmlDocument doc = new XmlDocument();
			doc.Load(fnFull);
			list = new List<RecentItem>();
			// Each child of the root becomes a RecentItem, so the file must hold only item
			// elements with parseable dates.
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
			{
				RecentItem r = new RecentItem(n);
				list.Add(r);
			}
		}
	}
}
