/*
 * Keeps named profiles as "profile" elements under the root of an XML file and mirrors them as
 * menu items on a split button. The constructor loads the file, or starts from an empty root when
 * the file is missing or unreadable, writes it back at once and then builds the menu. addData
 * appends a profile, lets a subclass fill it through processNewNode, saves and rebuilds the menu.
 * Clicking a menu item passes the subclass's getData result to the subscribers of handler.
 */
#region

using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;

#endregion

namespace CommonLib.util
{
	public class Profiler : XmlDocument
	{
		ToolStripSplitButton butt;
		string profilesFileName;

		/// <summary>
		/// Saving before the button is assigned means the file exists once construction succeeds;
		/// any exception in loading, saving or building the menu ends the constructor without being
		/// reported.
		/// </summary>
		public Profiler(string filename, ToolStripSplitButton butt1)
		{
			profilesFileName = filename;
			try
			{
				string rawDoc = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root></root>";
				try
				{
					if (File.Exists(profilesFileName))
					{
						this.Load(profilesFileName);
					}
					else
						LoadXml(rawDoc);
				}
				catch (Exception)
				{
					LoadXml(rawDoc);
				}

				saveAll();
				butt = butt1;
				reloadButton();
			}
			catch (Exception)
			{
				return;
			}
		}

		private void reloadButton()
		{
			butt.DropDownItems.Clear();
			ToolStripMenuItem item;
			foreach (XmlNode node in DocumentElement.SelectNodes("profile"))
			{
				// Each profile node must carry a "name" attribute. The node itself is kept in Tag
				// so the click handler can hand it to getData.
				item = new ToolStripMenuItem(node.Attributes["name"].Value);

				item.Tag = node;
				item.Click += new EventHandler(item_Click);
				butt.DropDownItems.Add(item);
			}
		}

		public void addData(string profileName, object o)
		{
			XmlNode node = CreateElement("profile");

			XmlAttribute attrName = CreateAttribute("name");
			attrName.Value = profileName;
			node.Attributes.Append(attrName);
			DocumentElement.AppendChild(node);

			processNewNode(node, o);

			saveAll();

			reloadButton();
		}

		//Для каждого делаем свое. 
		protected virtual void processNewNode(XmlNode node, object o)
		{

		}

		EventHandler er = null;
		void item_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			// With no subscriber a click does nothing and getData is not called. The event's
			// sender is the loaded object, not the menu item.
			if (er != null)
			{
				object o = getData(item.Tag as XmlNode);
				er(o, EventArgs.Empty);
			}
		}

		protected virtual object getData(XmlNode profileNode)
		{
			return null;
		}

		public event EventHandler handler
		{
			add
			{
				er += value;
			}
			remove
			{
				er -= value;
			}
		}

		public void saveAll()
		{
			this.Save(profilesFileName);
			return;
		}

		protected XmlNodeList getProfileNodes()
		{
			XmlNodeList nodes = DocumentElement.SelectNodes("profile");
			return nodes;
		}

		public bool checkIsProfileNameExists(string s)
		{
			XmlNodeList nodes = DocumentElement.SelectNodes("profile");

			foreach (XmlNode node in nodes)
			{
				XmlAttribute attr = node.Attributes["name"];
				if (attr != null && attr.Value == s)
					return true;
			}
			return false;
		}
	}
}
