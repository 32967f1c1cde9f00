/*
 * Validates an XML document against an XSD with XmlValidatingReader, using either file paths given
 * to the constructor or strings passed to the second Validate overload. The file-based Validate
 * reads the document to the end while ValidatorHandler appends one line per schema error and
 * counts it; ErrorMessage, getErrorText and CountErrors then report the result. The string-based
 * overload sends errors to the caller's handler and returns exception text, or null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace CommonLib.util
{
    public class XMLValidator
    {

        private string xmlFileName;
        private string xsdFileName;
        /// <summary>
        /// Static, so every instance reads and appends to the same text; only the two-argument
        /// constructor clears it, and Validate does not.
        /// </summary>
        private static string errorMessage = string.Empty;
        /// <summary>
        /// Per-instance count of schema errors, reset at the start of each Validate call.
        /// </summary>
        private int cnt = 0;

        public XMLValidator(string xml, string xsd)
        {
            xmlFileName = xml;
            xsdFileName = xsd;
            errorMessage = "";
        }

        public XMLValidator() { }


        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        //------------------------------------------------------------------------------
        // Обработчик ошибок соответствия XML документа XML схеме (XSD) 
        //------------------------------------------------------------------------------
        public void ValidatorHandler(object sender, ValidationEventArgs args)
        {
            XmlReader r = sender as XmlReader;

            // Each line carries the message, the reader's current node name and value, and the
            // line and position from the schema exception.
            string s = string.Format("{0}: [{1},{2}], стр:{3} поз:{4}", args.Message, r.Name, r.Value, args.Exception.LineNumber, args.Exception.LinePosition);

            ++cnt;

            errorMessage = errorMessage + s + "\r\n";
        }

        public string getErrorText()
        {
            if (String.IsNullOrWhiteSpace(ErrorMessage)) return "Ошибок нет";
            else return ErrorMessage;
        }

        public int CountErrors
        {
            get { return cnt; }
        }

        public void Validate()
        {
            try
            {
                cnt = 0;
                XmlTextReader schemaReader = new System.Xml.XmlTextReader(xsdFileName);
                System.Xml.Schema.XmlSchemaCollection schemas = new System.Xml.Schema.XmlSchemaCollection();
                schemas.Add(null, schemaReader);

                XmlTextReader r = new XmlTextReader(xmlFileName);

                XmlValidatingReader vr = new XmlValidatingReader(r);
                vr.Schemas.Add(schemas);
                vr.ValidationType = ValidationType.Schema;
                vr.ValidationEventHandler += ValidatorHandler;

                // Reading to the end drives validation; with a handler attached, schema errors are
                // reported to it instead of stopping the read.
                while (vr.Read())
                { }
                vr.Close();
            }
            catch (Exception c)
            {
                // Failures such as a missing file or malformed XML are appended to the message
                // text but are not counted in CountErrors.
                errorMessage = errorMessage + c.Message + "\r\n";
            }
        }

        /// <summary>
        /// Both texts are encoded as Windows-1251 bytes and parsed from memory. A null result means
        /// reading finished, even if vali received errors; cnt is reset, but the count and message
        /// text change only if vali is ValidatorHandler.
        /// </summary>
        public string Validate(string txtXml, string txtXsd, ValidationEventHandler vali)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(1251); ///windows
                byte[] bytesXml = enc.GetBytes(txtXml);
                byte[] bytesXsd = enc.GetBytes(txtXsd);

               
                MemoryStream msXml = new System.IO.MemoryStream(bytesXml);
                MemoryStream msXsd = new System.IO.MemoryStream(bytesXsd);

                cnt = 0;
                var schemaReader = new XmlTextReader(msXsd);
                var schemas = new XmlSchemaCollection();
                schemas.Add(null, schemaReader);

                var r = new XmlTextReader(msXml);

                var vr = new XmlValidatingReader(r);
                vr.Schemas.Add(schemas);

                vr.ValidationType = ValidationType.Schema;
                vr.ValidationEventHandler += vali;

                while (vr.Read())
                { }

                vr.Close();

                return null;
            }
            catch (Exception c)
            {
                return c.ToString();
            }
        }
    }
}
