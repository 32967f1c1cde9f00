/*
 * Base for settings objects that persist their own public properties to an XML file. save writes a
 * root element with one child per public property, named after the property and holding its
 * ToString text, then lets SaveAfter append extra elements before the root closes. load reads the
 * file back and assigns each child's text to the same-named property of the runtime type, so
 * subclasses only declare properties. Only string, bool, int and double properties can be read
 * back.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;


namespace CommonLib.util
{
    public class SettHelper
    {

        string filename;
        /// <summary>
        /// The file is written in code page 1251, and the XML declaration records that encoding for
        /// load.
        /// </summary>
        Encoding enc1251 = Encoding.GetEncoding(1251);
        /// <summary>
        /// Invoked with the writer while the root element is still open, so anything it writes
        /// lands inside root.
        /// </summary>
        public Action<XmlTextWriter> SaveAfter = null;

        /// <param name="filename1">имя файла, где сериализуются настройки</param>
        public SettHelper(string filename1)
        {
            filename = filename1;

        }

        public void getProps()
        {
            PropertyInfo[] props = this.GetType().GetProperties();
        }

        /// <summary>
        /// Last loaded document, which includes elements that match no property.
        /// </summary>
        public XmlDocument docLast; 

        public void load()
        {
            // A missing file leaves every property unchanged.
            if (!System.IO.File.Exists(filename)) return;


            Type type = GetType();

            docLast = new XmlDocument();
            try
            {
                docLast.Load(filename);
            }
            catch (Exception)
            {

                 // An unreadable file is ignored and properties keep their values; docLast is left
                 // as an empty document.
                 return;
            }

            foreach (XmlNode xn in docLast.DocumentElement.ChildNodes)
            {
                    string xnVal = xn.InnerText;
                    // Empty text is skipped, so a null string saved as an empty element loads back
                    // as the property's current value, not as an empty string.
                    if (string.IsNullOrWhiteSpace(xnVal)) continue;

                
                    // The lookup is case-sensitive by element name, and elements with no matching
                    // property are skipped.
                    PropertyInfo pi1 = type.GetProperty(xn.Name);
                    if (pi1 == null)
                    {
                        continue;
                    }

                    // Parse failures and unsupported property types throw out of load; nothing
                    // here catches them.
                    object val1 = getValueOfNode(xnVal, pi1);

                    pi1.SetValue(this, val1, null);

            }



        }

        private object getValueOfNode(string s, PropertyInfo pi)
        {
            if (pi.PropertyType == typeof(string)) return s;
            else if (pi.PropertyType == typeof(bool))
            {
                // Accepts True and False as written by bool's ToString.
                return bool.Parse(s);
            }
            else if (pi.PropertyType == typeof(int))
            {
                return int.Parse(s);
            } else if (pi.PropertyType == typeof(double))
            {
                // The double is written with ToString and read with double.Parse, both under the
                // current culture.
                return double.Parse(s);
            }

            throw new Exception("Неизвестный тип: " + pi.PropertyType.Name);
        }

        public void save()
        {

            // FileMode.Create truncates an existing file.
            var fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            XmlTextWriter writer = new XmlTextWriter(fs, enc1251);
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            writer.Formatting = Formatting.Indented;



            Type type = GetType();
            PropertyInfo[] props = type.GetProperties();


            writer.WriteStartDocument();

            writer.WriteStartElement("root");

            
            foreach(PropertyInfo pi in props)
            {
                object val1 = pi.GetValue(this, null);
                // A null string is written as an empty element; nulls of any other type are left
                // out.
                if (val1 == null)
                {
                    if(pi.PropertyType == typeof(System.String))
                        val1 = "";
                    else
                    {
                        continue;
                    }
                }

                writer.WriteStartElement(pi.Name);
                    writer.WriteString(val1.ToString());
                writer.WriteEndElement();


            }


            if (SaveAfter != null) SaveAfter(writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            // Closing the writer also closes the underlying FileStream.
            writer.Close();

        }
    }
}
