/*
 * Reflection helpers that move property values between objects and XML attributes and list them as
 * text. The instance form captures an object's public properties once, then either writes selected
 * ones as attributes or lists them as "name value" lines, optionally limited to a fixed set of WPF
 * names. The static methods work from an interface type: they collect the property names of that
 * interface and of every interface it inherits. They then write non-empty values as attributes, or
 * read attributes back, converting the strings to string, bool, Thickness or int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace CommonLib.util
{
    public class PropHelper
    {
        object ui;
        /// <summary>
        /// These names are the only ones allowed when listing with PropHelperType.wpf; isAccess
        /// checks against them.
        /// </summary>
        List<string> wpfTypes = new List<string>() { "Text", "Height", "Width", "HorizontalAlignment", "VerticalAlignment", "Margin", "Padding" };

        public PropHelper()
        {
        }
        /// <summary>
        /// Takes the property list from the runtime type of o, so properties added by derived types
        /// are included. The parameterless constructor leaves ui and props null, and the instance
        /// listing methods need both.
        /// </summary>
        public PropHelper(object o)
        {
            ui = o;
            Type t = o.GetType();
            props = t.GetProperties();
        }

        public static List<string> GetAllPropsOfInterfaceAsStrings(Type type)
        {
            PropertyInfo[] p = GetAllPropsOfInterface(type);

            List<string> ls = p.Select(p_ => p_.Name).ToList();
            return ls;
        }

        /// <summary>
        /// GetProperties on an interface does not return properties declared on the interfaces it
        /// inherits. For interfaces the method therefore walks the inheritance graph breadth-first,
        /// and considered makes sure each interface is visited once. For other types the public
        /// instance flags with FlattenHierarchy are used directly.
        /// </summary>
        public static PropertyInfo[] GetAllPropsOfInterface(Type type)
        {
            if (type.IsInterface)
            {
                List<PropertyInfo> propertyInfos = new List<PropertyInfo>();

                var considered = new List<Type>();
                var queue = new Queue<Type>();
                considered.Add(type);
                queue.Enqueue(type);
                while (queue.Count > 0)
                {
                    var subType = queue.Dequeue();
                    foreach (var subInterface in subType.GetInterfaces())
                    {
                        if (considered.Contains(subInterface)) continue;

                        considered.Add(subInterface);
                        queue.Enqueue(subInterface);
                    }
                    var typeProperties = subType.GetProperties(
                        BindingFlags.FlattenHierarchy
                        | BindingFlags.Public
                        | BindingFlags.Instance);

                    var newPropertyInfos = typeProperties
                        .Where(x => !propertyInfos.Contains(x));

                    // Each pass inserts its new properties at the front, so properties of base
                    // interfaces found later end up before those of the starting interface.
                    propertyInfos.InsertRange(0, newPropertyInfos);
                }

                return propertyInfos.ToArray();
            }
            else
                return type.GetProperties(BindingFlags.FlattenHierarchy
                        | BindingFlags.Public
                        | BindingFlags.Instance);

        }

        /// <summary>
        /// Converts a string for the two names it knows. "Width" is parsed as a double under the
        /// current culture and "Text" is returned unchanged; any other name throws.
        /// </summary>
        public virtual object getValueType(string name, string val)
        {
            object os;
            switch (name)
            {
                case "Width":
                    os = double.Parse(val);
                    break;
                case "Text":
                    os = val;
                    break;
                default:
                    throw new Exception("неизвестное свойство: " + name);
            }
            return os;
        }
        /// <summary>
        /// Calls act once for each public property of o1's runtime type, passing the property's
        /// current value; an exception from a getter propagates to the caller.
        /// </summary>
        public static void processProps(object o1,Action<string,object> act)
        {
            PropertyInfo[] prs = o1.GetType().GetProperties();
            foreach (PropertyInfo p in prs)
            {
                var value = p.GetValue(o1, null);
                act(p.Name, value);
            }   
        }
        PropertyInfo[] props;
        /// <summary>
        /// Only the wpf filter restricts names; every other PropHelperType value lets all names
        /// through.
        /// </summary>
        private bool isAccess(PropHelperType tp, string name)
        {
            if (tp == PropHelperType.wpf)
                return wpfTypes.Contains(name);
            return true;
        }

        /// <summary>
        /// Writes the listed properties in the order of props, not the order of list. A null value
        /// is written as the text "NULL".
        /// </summary>
        public void writeAttribs(XmlTextWriter xml, List<string> list)
        {
            foreach (PropertyInfo p in props)
            {
                if (!list.Contains(p.Name)) continue;
                object oo = p.GetValue(ui, null);
                string s = oo == null ? "NULL" : oo.ToString();
                xml.WriteAttributeString(p.Name, s);
            }
        }

        /// <summary>
        /// Each entry is "Name value". A getter that throws yields "ERROR " plus the exception
        /// message instead of stopping the listing. The result is sorted as strings, so its order
        /// follows the property names.
        /// </summary>
        public List<string> getPropsList(PropHelperType tp)
        {
            List<string> ls = new List<string>();

            foreach (PropertyInfo p in props)
            {
                if (tp != PropHelperType.all && !isAccess(tp, p.Name)) continue;
                string s;
                try
                {
                    object oo = p.GetValue(ui, null);
                    s = (oo == null) ? "NULL" : oo.ToString();
                }
                catch (Exception ee)
                {
                    s = "ERROR " + ee.Message;
                }
                ls.Add(p.Name + " " + s);
            }
            ls.Sort();
            return ls;
        }

        public static void writePropsOfInterface(XmlTextWriter w, Type type, object o)
        {
            List<string> ls = GetAllPropsOfInterfaceAsStrings(type);
            writeAttribs(w, ls, o);
        }
        
        /// <summary>
        /// Looks up each name on o's runtime type and skips names it lacks. False booleans, nulls
        /// and values whose text is empty or whitespace are left out. As a result, initFrom on the
        /// same node leaves those properties at whatever value the target already holds.
        /// </summary>
        public static void writeAttribs(XmlTextWriter w, List<string> aaa, object o)
        {
            foreach (string s in aaa)
            {
                PropertyInfo pi = o.GetType().GetProperty(s);
                if (pi == null) continue;
                object os = pi.GetValue(o, null);
                if (pi.PropertyType == typeof(bool) && !(bool)os) continue;
                if ((os != null) && !(string.IsNullOrWhiteSpace(os.ToString())))
                w.WriteAttributeString(s, os.ToString());
            }
        }

        /// <summary>
        /// Only a FormatException is turned into false; any other exception from the converter
        /// reaches the caller.
        /// </summary>
        public static bool IsThickness(string s)
        {
            try
            {
                object o = getThicknessAsObject(s);
                return o != null;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        
        static private object getThicknessAsObject(string s)
        {
            ThicknessConverter c = new ThicknessConverter();
            // Commas are turned into spaces before conversion, so "5,10" reaches the converter as
            // "5 10".
            object o = c.ConvertFromString(s.Replace(",", " "));
            return o;
        }

        public static Thickness getThickness(string s)
        {
            object o = getThicknessAsObject(s);
            return (Thickness)o;
        }

        /// <summary>
        /// Supported target types are string, bool, Thickness and int. Any other property type
        /// throws an exception that names the property and its type.
        /// </summary>
        static private object getObjectFromProp(PropertyInfo pi, string s)
        {
            if (pi.PropertyType == typeof(string))
                return s;

            if (pi.PropertyType == typeof(Boolean))
            {
                Boolean vbool = Boolean.Parse(s);
                return vbool;
            }

            if (pi.PropertyType == typeof(Thickness))
            {
                Thickness th = PropHelper.getThickness(s);
                return th;
            }

            if (pi.PropertyType == typeof(int))
            {
                return int.Parse(s);
            }
            
            throw new Exception(string.Format("свойство {0} имеет неизвестный тип {1}", pi.Name, pi.PropertyType));
        }

        public static void initFromXmlNode(Type type, object o, XmlNode n)
        {
            List<string> lss = PropHelper.GetAllPropsOfInterfaceAsStrings(type);
            initFrom(lss, o, n);
        }

        /// <summary>
        /// Attributes missing from n are skipped, so those properties keep their current values.
        /// Every listed name that does appear as an attribute must also be a property of o's
        /// runtime type.
        /// </summary>
        public static void initFrom(List<string> aaa, object o, XmlNode n)
        {
            foreach (string s in aaa)
            {
                if (n.Attributes[s] == null) continue;

                PropertyInfo pi = o.GetType().GetProperty(s);

                object os = getObjectFromProp(pi, n.Attributes[s].Value);

                pi.SetValue(o, os, null);
            }
        }

        /// <summary>
        /// Assigns the string itself without conversion, so the property must accept a string. A
        /// name that o does not have is ignored.
        /// </summary>
        public static void setValue(object oo, string propName, string s1)
        {
            PropertyInfo pi = oo.GetType().GetProperty(propName);
            if (pi == null) return;

            pi.SetValue(oo, s1, null);
        }
        /// <summary>
        /// The property must exist on o's runtime type, because the lookup result is used without a
        /// check.
        /// </summary>
        public static object getPropValue(object o, string propName)
        {
            PropertyInfo pinfo = o.GetType().GetProperty(propName);

            object oo = pinfo.GetValue(o, null);
            return oo;
        }

        /// <summary>
        /// Each line is "Name: value", with "NULL" for null values unless passNull drops them. The
        /// lines are sorted, so "Text: a" comes before "Width: 10".
        /// </summary>
        public static List<string> getValuesOfAllPropsOfInterface(object obj, Type type, bool passNull)
        {

            List<string> ls = GetAllPropsOfInterfaceAsStrings(type);
            List<string> rez = new List<string>();
            foreach (string s in ls)
            {
                object os = getPropValue(obj, s);
                if (passNull && os == null)
                {
                    continue;
                }
                string ss = "NULL";
                if (os != null)
                    ss = os.ToString();

                rez.Add(s + ": " + ss);
            }
            rez.Sort();
            return rez;
        }
    }
}
