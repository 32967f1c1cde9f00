/*
 * Keeps a list of recently used paths and shows them in a menu's drop-down, newest first, placed
 * before the menu's last item. addPathAndMenu adds a path, or refreshes the time of an existing
 * one, and rebuilds the menu. Clicking an entry passes its text to the subscribers of click. The
 * list is stored under a "recent" element, either in settRcvMng.xml next to the executable or in a
 * document or node the caller supplies; loading replaces the list and rebuilds the menu.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CommonLib.util.recent;
using System.IO;

#endregion

namespace CommonLib.util
{
	public class RecentManager
	{
		private const string RECENT_MANAGER = "RECENT_MANAGER";
		private const string RECENT_ROOT_NODE = "recent";
		private ToolStripMenuItem menuItem;
		/// <summary>
		/// Only saveSettings and loadSettings use this file; the other load and save overloads take
		/// their own path or node.
		/// </summary>
		private string settFn = Path.Combine(Application.StartupPath, "settRcvMng.xml");

		private MenuHandlerDelegate ez = null;
		private List<RecentItem> list = new List<RecentItem>();

		public RecentManager(ToolStripMenuItem menuItem)
		{
			this.menuItem = menuItem;
		}

		public void saveSettings()
		{
			try
			{
				XmlDocument d = XmlUtils.CreateEmptyDoc("root");
				save(d.DocumentElement);
				d.Save(settFn);
			}
			catch (Exception)
			{
			}
		}

		public void loadSettings()
		{
			try
			{
				if (!File.Exists(settFn)) return;
				XmlDocument d = new XmlDocument();
				d.Load(settFn);

				load(d.DocumentElement);
			}
			catch (Exception)
			{
			}
		}

		public event MenuHandlerDelegate click
		{
			add
			{
				ez += value;
			}
			remove
			{
				ez -= value;
			}
		}

		private bool isContains(RecentItem ri)
		{
			bool b = false;
			foreach (RecentItem rr in list)
			{
				string q1 = rr.path.ToLower();
				string q2 = ri.path.ToLower();
				if (q1 == q2)
				{
					b = true;
					break;
				}
			}
			return b;
		}

		/// <summary>
		/// Paths are compared ignoring case, so "C:\A.txt" and "c:\a.txt" share one entry whose
		/// date is refreshed instead of a second entry being added.
		/// </summary>
		private void addOrUpdate(RecentItem ri)
		{
			bool b = false;
			for (int i = 0; i < list.Count; i++)
			{
				string q1 = list[i].path.ToLower();
				string q2 = ri.path.ToLower();
				if (q1 == q2)
				{
					list[i].update();
					b = true;
					break;
				}
			}
			if (!b)
			{
				list.Add(ri);
			}
		}

		public void addPathAndMenu(string s)
		{
			RecentItem ri = new RecentItem(s);
			addOrUpdate(ri);
			updMenu();
		}

		/// <summary>
		/// Removes every entry tagged RECENT_MANAGER, sorts the list by date descending, then
		/// inserts each path and a separator just before the last existing drop-down item. The menu
		/// must therefore already hold at least one item of its own. With an empty list only the
		/// removal happens.
		/// </summary>
		private void updMenu()
		{
			int cnt = menuItem.DropDownItems.Count;
			clearMenu();
			if (list.Count == 0) return;
			list.Sort((RecentItem x, RecentItem y) =>
			{
				DateTime xd = x.getDate();
				return (y.getDate()).CompareTo(xd);
			});


			foreach (RecentItem ri in list)
			{
				ToolStripMenuItem ttgiOn = new ToolStripMenuItem();
				ttgiOn.Click += new EventHandler(tt_Click);
				// The tag marks the items this class owns, so clearMenu removes only these.
				ttgiOn.Tag = RECENT_MANAGER;
				ttgiOn.Text = ri.path;

				menuItem.DropDownItems.Insert(menuItem.DropDownItems.Count - 1, ttgiOn);
			}

			ToolStripSeparator sepTop = new ToolStripSeparator();
			sepTop.Tag = RECENT_MANAGER;
			menuItem.DropDownItems.Insert(menuItem.DropDownItems.Count - 1, sepTop);
		}

		private void tt_Click(object sender, EventArgs e)
		{
			// Throws when no handler is subscribed; otherwise the path is taken from the clicked
			// item's Text.
			if (ez == null) throw new Exception("не задан обработчик click класса " + GetType().Name + ". Скорее всего ему просто нужен метод с именем файла, для открытия.");
			Type t = sender.GetType();

			ToolStripMenuItem tt = sender as ToolStripMenuItem;
			ez(tt.Text);
		}

		/// <summary>
		/// Items are collected first and removed afterwards, because removing while indexing
		/// forward would skip the item that follows each removed one.
		/// </summary>
		private void clearMenu()
		{
			List<ToolStripItem> li = new List<ToolStripItem>();
			int j = 0; ;
			for (; j < menuItem.DropDownItems.Count; j++)
			{
				ToolStripItem tt = menuItem.DropDownItems[j];
				string tag = tt.Tag as string;
				if (!string.IsNullOrWhiteSpace(tag) && tag == RECENT_MANAGER)
				{
					li.Add(tt);
				}
			}
			j = 0; ;
			for (; j < li.Count; j++)
			{
				menuItem.DropDownItems.Remove(li[j]);
			}

		}

		public void load(string fullPathToXmlDocument)
		{
			try
			{

				if (!File.Exists(fullPathToXmlDocument)) return;
				XmlDocument doc = new XmlDocument();
				doc.Load(fullPathToXmlDocument);
				load(doc.DocumentElement);
			}
			catch (Exception)
			{

			}
		}

		public void save(string fullPathToXmlDocument)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1251\"?><root></root>");
				XmlNode node = doc.DocumentElement;
				save(node);
				doc.Save(fullPathToXmlDocument);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Returns without writing anything when the list is empty. Otherwise it reuses or creates
		/// a "recent" child, passes it to XmlUtils.deleteMultiChilds with the item name, and
		/// appends one item element per entry.
		/// </summary>
		public void save(XmlNode nodeParental)
		{
			if (list.Count == 0) return;
			string nn = RECENT_ROOT_NODE;

			XmlNode xx = nodeParental.SelectSingleNode(nn);

			if (xx == null)
			{
				xx = nodeParental.OwnerDocument.CreateElement(nn);
			}
			XmlUtils.deleteMultiChilds(xx, RecentItem.ITEM);

			foreach (RecentItem ri in list)
			{
				XmlNode node = ri.getXmlItem(nodeParental.OwnerDocument);
				xx.AppendChild(node);
			}

			// A newly created element is attached here; an existing one is moved to the last
			// position under nodeParental.
			nodeParental.AppendChild(xx);
		}

		/// <summary>
		/// Without a "recent" child the current list is kept, but the menu is rebuilt in either
		/// case.
		/// </summary>
		public void load(XmlNode node)
		{
			XmlNode n = node.SelectSingleNode(RECENT_ROOT_NODE);
			if (n != null)
			{
				XmlNodeList nl = n.SelectNodes(RecentItem.ITEM);
				list = new List<RecentItem>();
				for (int i = 0; i < nl.Count; i++)
				{
					list.Add(new RecentItem(nl[i]));
				}
			}

			updMenu();
		}
	}
}
