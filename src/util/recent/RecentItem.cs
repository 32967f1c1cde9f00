/*
 * One recent entry, holding a path and the time it was last used, read from and written to an
 * "item" element with "path" and "date" attributes. Dates are written with DateTime.ToString and
 * read back with DateTime.Parse, both under the current culture.
 */
#region

using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;

#endregion

namespace CommonLib.util.recent
{
	public class RecentItem
	{
		public const string ITEM = "item";
		public const string PATH = "path";
		public const string DATE = "date";
		private DateTime dt;

		/// <summary>
		/// The date text must be parseable by DateTime.Parse under the current culture, or
		/// construction throws.
		/// </summary>
		public RecentItem(XmlNode n)
		{
			this.path = XmlUtils.ReadAttr(n, PATH);
			string dts = XmlUtils.ReadAttr(n, DATE);
			dt = DateTime.Parse(dts);
		}

		public void writeItem(XmlTextWriter w)
		{
			w.WriteStartElement(ITEM);
			w.WriteAttributeString(PATH, path);
			w.WriteAttributeString(DATE, dt.ToString());
			w.WriteEndElement();
		}

		public XmlNode getXmlItem(XmlDocument doc)
		{
			XmlNode n = doc.CreateElement(ITEM);
			XmlUtils.SetAttr(n, PATH, path, true);
			XmlUtils.SetAttr(n, DATE, getDate().ToString(), true);


			return n;
		}

		private string pathValue;
		public string path
		{
			get { return pathValue; }
			set { pathValue = value; }
		}

		public RecentItem(string p)
		{
			path = p;
			update();
		}

		/// <summary>
		/// Stamps the entry with the current time; both managers sort on this value, newest first.
		/// </summary>
		public void update()
		{
			dt = DateTime.Now;
		}

		public string pathPure
		{
			get
			{
				return Path.GetFileNameWithoutExtension(path);
			}
		}

		public DateTime Date
		{
			get
			{
				return dt;
			}
		}

		public DateTime getDate()
		{
			return dt;
		}

		public override string ToString()
		{
			return path + " (" + dt.ToString() + ")";
		}
	}
}
