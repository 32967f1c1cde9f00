/*
 * Uploads a file to the server's PostMessage endpoint as multipart form posts, splitting it into
 * pieces of MaxChankSize bytes when it is larger than that. GetResponseFromCOD reads the whole
 * file and walks it by position. It hands each piece to sendMultipartHTTPPost, which writes the
 * credentials, total size, exchange id and position as form fields, followed by the piece as a
 * file field. Only1 and StartPosition let a caller send one piece per call and resume later. The
 * answer to the last piece sent is returned, optionally reduced to its Error or State text.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace CommonLib.COD
{
    public  class SenderHTTP :SenderGenericHTTP
    {
        /// <summary>
        /// Offset at which a chunked upload begins; only Only1 mode moves it forward.
        /// </summary>
        public int StartPosition { get; set; }
        /// <summary>
        /// When true, a chunked upload sends a single piece per GetResponseFromCOD call.
        /// </summary>
        public bool Only1 { get; set; }
        public int MaxChankSize { get; set; }
        public string Email { get; set; }
        public string Filename { get; set; }
        public string EmailTo { get; set; }
        /// <summary>
        /// One XmlDocument is reused by every call that asks for the cut-down result.
        /// </summary>
        XmlDocument doc = new XmlDocument();
        
        
        public SenderHTTP():base()
        {
            MaxChankSize = 65000;
            StartPosition = 0;
        }

        public string GetResponseFromCOD()
        {
            return GetResponseFromCOD(false);
        }
        
        /// <summary>
        /// Returns the server answer to the last posted piece, which tells the upload state. With
        /// cutResultFromXml the result becomes the Error text if present, otherwise the State
        /// text, otherwise it stays whole.
        /// </summary>
        public string GetResponseFromCOD(bool cutResultFromXml)
        {
            // Uploads go to "Inbox" outside IsSoed mode, not to the "Outbox" used for receiving.
            string type = IsSoed ? "Mail" : "Inbox";
            string url = Url.TrimEnd('/') + "/" + type + "/PostMessage";
            RennefenLogger.info(string.Format("Отправляем файл {0}, URL: {1} ", Filename, url));
            string result = "";
            int chanksize = MaxChankSize;
            byte[] content = File.ReadAllBytes(Filename);
            WebResponse response = null;
            // A file of at most MaxChankSize bytes goes in one post from position 0, whatever
            // StartPosition and Only1 are.
            if (content.Length > chanksize)
            {
                int pos = StartPosition;
                int i = 0;
                while(true)
                {
                    // The last piece shrinks to what remains. For example, 150000 bytes with chunk
                    // size 65000 are sent at 0, 65000 and 130000, the last piece holding 20000
                    // bytes. pos then equals the length and the loop ends.
                    if (content.Length - pos < chanksize)
                    {
                        chanksize = content.Length - pos;
                    }

                    var content2 = new byte[chanksize];
                    Array.Copy(content, pos, content2, 0, content2.Length);

                    response = sendMultipartHTTPPost(Filename, url, content2 , pos, content.Length);
                    string res = decodeStreamAnswer(response);
                    result = res;
                    // Sending stops at the first answer containing <Error>, and later pieces are
                    // not sent.
                    if (res.Contains("<Error>"))
                        break;
                    pos += chanksize;
                    // In Only1 mode the loop stops after the first piece and stores the next
                    // offset in StartPosition, so the following call resumes there.
                    if (Only1 && i == 0)
                    {
                        StartPosition = pos;
                        break;
                    }
                    else
                        i++;
                    if (pos == content.Length)
                    {
                        break;
                    }
                    
                }
                
            }
            else
            {
                response = sendMultipartHTTPPost(Filename, url, content, 0, content.Length);
                result = decodeStreamAnswer(response);
            }

            if (cutResultFromXml)
            {
                // LoadXml throws when the server's answer is not XML.
                doc.LoadXml(result);
                XmlNode err = doc.DocumentElement.SelectSingleNode("Error");
                XmlNode state = doc.DocumentElement.SelectSingleNode("State");
                if (err != null || state != null)
                {
                    // Error text takes priority over State text when both are present.
                    result = (err != null) ? err.InnerText : state.InnerText;
                }
            }	     
            return result;
        }

        
        private string getExchangeID(string contFilename)
        {
            return new ContainerReader(contFilename).ExchangeId;
        }
        
        /// <summary>
        /// When null, the exchange id is read again from the container file for every piece posted.
        /// </summary>
        public string xMsgId { get; set; }

        /// <summary>
        /// Builds one multipart/form-data POST by hand, writes it to the request stream and returns
        /// the server's response.
        /// </summary>
        private WebResponse sendMultipartHTTPPost(string fname ,  string url, byte[] content , int pos, int totalSize)
        {
            MemoryStream ms = new MemoryStream(content);
            
            // The boundary comes from the current tick count in hex, so each post gets a new one.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            HttpWebRequest wr =  (HttpWebRequest) HttpWebRequest.Create(url);
            
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            wr.Method = "POST";
            wr.KeepAlive = true;
            Stream rs = wr.GetRequestStream();
            // Form fields are written in this order. MAX_FILE_SIZE is a fixed value, whatever the
            // piece size.
            addHeader(rs, "service", "2", boundarybytes);
            addHeader(rs, "MAX_FILE_SIZE", "102400", boundarybytes);
            addHeader(rs, IsSoed ? "Email" : "SOS", Email , boundarybytes);
            addHeader(rs, "Password", Password , boundarybytes);
            addHeader(rs, "TotalSize", totalSize.ToString(), boundarybytes);
            if (xMsgId == null)
            {
                RennefenLogger.info("xMsgId не задан, хватаем из контейнера...");
                addHeader(rs, "ExchangeId", getExchangeID(fname), boundarybytes);
            } else
                addHeader(rs, "ExchangeId", xMsgId, boundarybytes);
            addHeader(rs, "Position", pos.ToString() , boundarybytes);
            if (IsSoed)
            {
                addHeader(rs, "To", EmailTo, boundarybytes);
            }
            // The file part follows the fields: a boundary, its Content-Disposition line with the
            // bare file name, then the raw piece bytes.
            rs.Write(boundarybytes, 0, boundarybytes.Length);
            string headerTemplate =
            "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n\r\n";
            string header = string.Format(headerTemplate, "filein", Path.GetFileName(fname));
            byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
            rs.Write(headerbytes, 0, headerbytes.Length);
            byte[] buffer = new byte[4096];
            int bytesRead = 0;int totalRead = 0;
            while ((bytesRead = ms.Read(buffer, 0, buffer.Length)) != 0)
            {
                
                rs.Write(buffer, 0, bytesRead);
                totalRead += bytesRead;
            }
            // The closing boundary ends with "--" to end the body. The request stream is closed
            // before GetResponse, which then sends the request and waits for the answer.
            byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            rs.Write(trailer, 0, trailer.Length);
            rs.Close();
            
            return wr.GetResponse();

        }

        /// <summary>
        /// Writes one form field as a boundary, a Content-Disposition line, a blank line and the
        /// value. The value has no line break after it, because the next boundary begins with CRLF.
        /// </summary>
        private static void addHeader(Stream rs, string name, string value, byte[] boundarybytes)
        {
            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            rs.Write(boundarybytes, 0, boundarybytes.Length);
            string header = string.Format(headerTemplate, name, value);
            byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
            rs.Write(headerbytes, 0, headerbytes.Length);

        }
    }
}
