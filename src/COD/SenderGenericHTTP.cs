/*
 * Base for the HTTP senders: holds the service URL, ID, password and mode flags, builds GET
 * requests against the URL, turns a response body into text and pulls the error text out of an XML
 * reply. Subclasses call getRequest, add their headers, get the response and pass it to
 * decodeStreamAnswer, which also closes it. processResult is static and works on any reply string.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CommonLib.COD
{
    public class SenderGenericHTTP
    {
        bool closeConnectionsAfterEachPart;
        public bool CloseConnectionsAfterEachPart
        {
            get { return closeConnectionsAfterEachPart; }
            set
            {
                closeConnectionsAfterEachPart = value;
                // Every assignment is logged, even when the value does not change.
                RennefenLogger.info(ToString() + ": прибиваем WebResponse после завершения: " + closeConnectionsAfterEachPart.ToString());
            }
        }

        public SenderGenericHTTP()
        {
            IsSoed = false;
        }

        private bool extended;
        public bool ExtendedLogging
        {
            get { return extended; }
            set { extended = value; }
        }

        bool isSoed;
        public bool IsSoed
        {
            get { return isSoed; }
            set { isSoed=value; }
        }

        

        private string targetUri;
        public string Url
        {
            get { return targetUri; }
            set { targetUri = value; }
        }
        private string id;
        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        private string password;
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        private int maxSize;
        public int MaxSize
        {
            get { return maxSize; }
            set { maxSize = value; }
        }

        /// <summary>
        /// Keep-alive is on, so consecutive requests can reuse one connection. The caller adds any
        /// headers and calls GetResponse itself.
        /// </summary>
        protected HttpWebRequest getRequest(string tail)
        {
            // Exactly one slash joins Url and tail, whether either side has one or not.
            string query = Url.TrimEnd('/') + "/" + tail.TrimStart('/');
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(query);
            req.ContentType = "text/xml;charset=\"utf-8\"";
            req.Method = "GET";
            req.KeepAlive = true;
            return req;
        }

        /// <summary>
        /// Преобразование в строку ответить, возвращаемого от веб-сервиса
        /// </summary>
        /// <param name="wresp"></param>
        /// <returns></returns>
        protected string decodeStreamAnswer(WebResponse wresp)
        {
            // The body is copied byte by byte until ReadByte returns -1, so the whole reply is
            // held in memory before it is decoded.
            Stream rstr = wresp.GetResponseStream();
            string result;
            using (MemoryStream ms = new MemoryStream())
            {
                int sz=0;
                while (true)
                {
                    int b = rstr.ReadByte();
                    if (b == -1)
                    {
                        break;
                    }

                    ms.WriteByte((byte)b);
                    sz++;
                }

                // The bytes are decoded as Windows-1251, whatever charset the response declares.
                result = Encoding.GetEncoding(1251).GetString(ms.ToArray());
                 
            }
            // The response is closed once read, so its connection is free for the next request.
            wresp.Close();
            return result;
        }

        /// <summary>
        /// Возвращает текст элемента Error из ответа, а если его нет - сам ответ
        /// </summary>
        /// <param name="s">вывод Web-сервиса</param>
        /// <returns></returns>
        public static string processResult(string s)
        {
            try
            {
               
                
                RennefenLogger.info("Обрабатываем ответный xml: "+s);
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch any external DTD or entity that the
                // reply refers to.
                doc.XmlResolver = null;
                doc.LoadXml(s);
              
                XmlNodeList xnl = doc.GetElementsByTagName("Error");

              

                // Only the first Error element is used, at any depth. For example, <R><Error>Bad
                // sign</Error></R> gives "Bad sign", while <R>Ok</R> comes back unchanged.
                if (xnl.Count > 0) return xnl[0].InnerText;
                else return s;
            }
            catch (Exception ex)
            {
                // Text that is not well-formed XML, such as a plain HTML error page, ends up here,
                // and the caller gets this message instead of the reply.
                RennefenLogger.error("Ошибка при обработке ответа: " + ex.ToString());
                return "Ошибка при обработке ответа: " + ex.Message;
            }
        }



      

    }
}
