using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using CommonLib.util;
using CommonLib;

namespace CommonLib.components
{
    public class ButtonRestorer : ToolStripDropDownButton
    {
        public event ControlsUpdaterDelegate OnControlUpdate = null;

        public ButtonRestorer()
        {
            doc = XmlUtils.CreateEmptyDoc("root");
        }

        private XmlDocument doc;

        private string cm;

        public string FilenameFull
        {
            get { return cm; }
            set { cm = value; }
        }

        public void Reload()
        {
            try
            {

            if (!File.Exists(FilenameFull)) return;

            // a file that fails to load leaves the presets held so far
            XmlDocument loaded = new XmlDocument();
            loaded.Load(FilenameFull);
            doc = loaded;
            
            DropDownItems.Clear();
            foreach (XmlNode cn in doc.DocumentElement.SelectNodes("node"))
            {
                ToolStripMenuItem newmi = new ToolStripMenuItem();
                newmi.Text = XmlUtils.ReadAttr(cn, "name");
                newmi.Tag = XmlUtils.ReadAttr(cn, "value");
                newmi.Click += new EventHandler(item_Click);
                DropDownItems.Add(newmi);
                
            }
            }
            catch
            {
            }


        }

        private void item_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            string settings = item.Tag as string;

            if (OnControlUpdate != null)
                OnControlUpdate(settings);
            
        }

        public void Save(string name, Control ctrl)
        {
            string content = CommonUtils.getControlsValuesViaXml_BaseB64(ctrl);
            XmlElement e = XmlUtils.CreateElementWithAttributes(doc, "node", true, "name", name, "value", content);

            doc.DocumentElement.AppendChild(e);
            doc.Save(FilenameFull);
            Reload();

        }

    }
}
