/*
 * Copies a control tree into another container. For each child it creates a new control of the
 * same runtime type, then assigns a chosen set of property values read through reflection. The
 * name list, which AddPropertyName extends without duplicates, decides which public properties are
 * copied; names a type lacks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

namespace CommonLib.util
{
    public class ControlCloner
    {
        protected List<string> list;
        public ControlCloner()
        {
            // Default set of copied properties; names such as Loadable or TagName match only
            // control types that declare them.
            list = new List<string>(new string[]{"Checked", "Top", "Left", "Text", "Name", "Width", "Height", "BorderStyle", 
                        "Font", "TextAlign", "TabIndex", "Loadable", "TagName", "Tag", "Text1", "Multiline", "BackColor", "BorderStyle"});
        
        }

        public void AddPropertyName(string[] sarr)
        {
            for (int i = 0; i < sarr.Length; i++)
            {
                if (!list.Contains(sarr[i]))
                    list.Add(sarr[i]);
            }
        }

        protected Dictionary<string, object> getPropsMap(Control ctrl)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            PropertyInfo[] arr = ctrl.GetType().GetProperties();
            foreach (PropertyInfo pi in arr)
            {
                if (list.Contains(pi.Name))
                    map.Add(pi.Name, pi.GetValue(ctrl, null));
            }
            return map;
        }
        /// <summary>
        /// Each child's type needs a public parameterless constructor. Properties are set before
        /// the new control joins dest. Reference values such as Font or Tag are assigned rather
        /// than cloned, so both trees share those objects.
        /// </summary>
        public virtual void copy(Control source, Control dest)
        {
            for (int i = 0; i < source.Controls.Count; i++)
            {

                Dictionary<string, object> props = getPropsMap(source.Controls[i]);
                Control newc = Activator.CreateInstance(source.Controls[i].GetType()) as Control;

                setPropsOntoControl(newc, props);

                dest.Controls.Add(newc);

                Control s = source.Controls[i];
                // a control whose own constructor builds its children (UserControl, NumericUpDown) keeps them
                if (s.HasChildren && newc.Controls.Count == 0)
                {
                    copy(s, newc);
                }
            }
            dest.Refresh();
        }

        protected void setPropsOntoControl(Control dest, Dictionary<string, object> map)
        {
            foreach (KeyValuePair<string, object> kvp in map)
            {
                PropertyInfo pi = dest.GetType().GetProperty(kvp.Key);
                // Read-only properties named in the list are skipped.
                if(pi.CanWrite)
                    pi.SetValue(dest, kvp.Value, null);
            }
        }
    }
}
