/*
 * Downloads incoming messages over HTTP. GetList asks the server which messages are waiting,
 * getMessage pulls one message in slices through repeated getPortion calls, and MarkMessageRead
 * reports it as read. The two Benchmark methods only time plain requests. Every request comes from
 * the base class's getRequest, and IsSoed picks the path prefix "Mail" or "Outbox" for each call.
 * getPortion and getMessage share currentTS, the total size the server reports, so getMessage
 * resets it before its loop.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

namespace CommonLib.COD
{
    public class ReceiverHTTP : SenderGenericHTTP
    {
	    /// <summary>
	    /// Sent as the From header of GetList, and only in IsSoed mode.
	    /// </summary>
	    public string From { get; set; }
	    /// <summary>
	    /// GetList appends the request URL, the reply or the error text here on each call; nothing
	    /// in this class clears it.
	    /// </summary>
	    public string RecvText { get; set; }
        /// <summary>
        /// When true, GetList sends a QuickCheck header and returns the Count attribute as a string
        /// instead of a message list.
        /// </summary>
        public bool IsQuick { get; set; }

        /// <summary>
        /// Holds the TotalSize header of the last portion read; getMessage compares it with the
        /// bytes gathered so far to know when to stop.
        /// </summary>
        private int currentTS = 0;
        public ReceiverHTTP()
            : base()
        {
            // Slice size that getMessage asks for, sent as MaxChunkSize with each portion request.
            MaxSize = 65000;
            IsQuick = false;
        }

        public void test()
        {
            string url = "http://203.0.113.10/codsos/";
            url = "http://vm3.example/codsos";
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            wr.ContentType = "text/xml;charset=\"utf-8\"";
            wr.Method = "GET";
            wr.KeepAlive = true;
            WebResponse response = wr.GetResponse();
            string answer = decodeStreamAnswer(response);
        }

        /// <summary>
        /// Chains to the default constructor, so MaxSize and IsQuick get their defaults before the
        /// credentials are set.
        /// </summary>
        public ReceiverHTTP(string id, string pass, string url): this()
        {
            ID = id;
            Password = pass;
            Url = url;
        }

	    /// <summary>
	    /// The result type depends on the outcome: null when building or sending the request fails,
	    /// the Count string when IsQuick is set, and otherwise a List&lt;IncomeMsg&gt;. Callers
	    /// must check which one they got.
	    /// </summary>
	    public object GetList()
	        {    
	           List<IncomeMsg> res = new List<IncomeMsg>();
               string type, message, uri;
               HttpWebRequest wr;
               WebResponse wresp;
               try
               {
                   type = IsSoed ? "Mail" : "Outbox";
                   uri = type + "/ReadMessageList";
                   wr = getRequest(uri);
                   
                   RennefenLogger.info("Получаем список, URL: /" + type + "/ReadMessageList");
                   RecvText += wr.RequestUri + "\n";
                   // The credential header name follows the mode: Email in IsSoed mode, SOS
                   // otherwise.
                   wr.Headers.Add(IsSoed ? "Email" : "SOS", ID);
                   wr.Headers.Add("Password", Password);
                   if (IsQuick) wr.Headers.Add("QuickCheck", "true");
                   
                   if (IsSoed) wr.Headers.Add("From", From);
                   
                   wresp = wr.GetResponse();
                   message = decodeStreamAnswer(wresp);
                   
               }
               catch (Exception ex)
               {
                   RennefenLogger.error(ex.ToString());
                   RecvText += ex.Message;
                   // Request failures end here with null, and the error message is also appended
                   // to RecvText.
                   return null;
               }
               RecvText += message;
               XmlDocument doc = new XmlDocument();
               // Parsing runs outside the try, so malformed XML or a missing Count, Id or
               // ExchangeId attribute throws to the caller instead of returning null.
               doc.LoadXml(message);
               if (IsQuick) {
                   string res1 = doc.DocumentElement.Attributes["Count"].Value;
                   return res1;
               }
               else {
                   // Each Msg child of the root element becomes one IncomeMsg, built from its Id
                   // and ExchangeId attributes and its inner text.
                   XmlNodeList list = doc.DocumentElement.SelectNodes("Msg");
                   foreach (XmlNode node in list)
                   {
                       string id = node.InnerText;
                       IncomeMsg msg = new IncomeMsg(node.Attributes["Id"].Value, node.Attributes["ExchangeId"].Value, id);
                       res.Add(msg);
                   }
               }
               return res;
            }

       /// <summary>
       /// Sends count Benchmark requests with CloseConnectionsAfterEachPart switched off; each
       /// response is closed as it is read.
       /// </summary>
       public void getBenchMarkPacketly(int size, int count, bool detail)
        {
            string type = IsSoed ? "Mail" : "Outbox";
            // This base-class setting stays false after the method returns.
            CloseConnectionsAfterEachPart = false;
            RennefenLogger.info("отключаем закрывание соединения после каждого пакета");
            WebResponse wresp = null;
            for (int i = 0; i < count; i++)
            {
                HttpWebRequest wr = getRequest("/" + type + "/Benchmark" );
                // ServicePointManager.ServerCertificateValidationCallback is process-wide, so this
                // assignment applies to every HTTPS request in the process. It accepts a
                // certificate only when there are no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                });
                wr.KeepAlive = true;
                // A size of 0 sends no AnswerSize header, which leaves the answer size to the
                // server.
                if (size != 0)
                    wr.Headers.Add("AnswerSize", size.ToString());
                wresp = wr.GetResponse();
                string answer = decodeStreamAnswer(wresp);
                if (detail)
                    RennefenLogger.info("получено байт: " + answer.Length);

            }
            if (wresp != null)
            {
                RennefenLogger.info(Thread.CurrentThread.Name + ": закрываем сессию");
                wresp.Close();
            }
        }

        public string getBenchMark(int size)
        {
            string type = IsSoed ? "Mail" : "Outbox";
            HttpWebRequest wr = getRequest("/" + type + "/Benchmark");
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            });
            wr.KeepAlive = true;
            if (size != 0)
                wr.Headers.Add("AnswerSize", size.ToString());
            WebResponse wresp = wr.GetResponse();

            // The using block disposes the response after decodeStreamAnswer has read it.
            using (wresp)
            {
                Stream stream = wresp.GetResponseStream();
                return decodeStreamAnswer(wresp);
            }

         }

        /// <summary>
        /// Fetches one slice of message id, starting at position and at most max bytes long, and
        /// stores the server's TotalSize in currentTS. int.Parse throws when the header is missing.
        /// </summary>
        private byte[] getPortion(string id, string filename, int position, int max)
        {
            string type = IsSoed ? "Mail" : "Outbox";
            HttpWebRequest wr = getRequest("/"+type+"/ReadMessage");
            if (ExtendedLogging)
                RennefenLogger.info("Получаем порцию, URL: /"+type+"/ReadMessage");
            wr.Headers.Add("Id", id.ToString());
            wr.Headers.Add("MaxChunkSize",max.ToString());
            wr.Headers.Add("Position", position.ToString());
            wr.Headers.Add("FileName", filename);
            WebResponse wresp = wr.GetResponse();
            string ts = wresp.Headers["TotalSize"];
            currentTS = int.Parse(ts);
            Stream stream = wresp.GetResponseStream();

            MemoryStream buffer = new MemoryStream();
            // Copies the body one byte at a time until end of stream, so the slice is as long as
            // whatever the server sent, which can be shorter than max.
            while(true)
            {
                int b = stream.ReadByte();
                if (b == -1)
                    break;
                buffer.WriteByte((byte)b);
            }
            // The response is closed once read, so its connection is free for the next request.
            wresp.Close();
            return buffer.ToArray();
        }

        /// <summary>
        /// Worked example: with TotalSize 150000 and MaxSize 65000, portions are read at positions
        /// 0, 65000 and 130000 with lengths 65000, 65000 and 20000. currentPos then reaches 150000
        /// and the loop ends. It stops only when the gathered count equals TotalSize exactly.
        /// </summary>
        public byte[] getMessage(string id, string filename) 
        {
            MemoryStream buffer = new MemoryStream();
            int currentPos = 0;
            currentTS = 0;
            while (true)
            {
                byte[] Chank = getPortion(id, filename, currentPos, MaxSize);
                buffer.Write(Chank, 0, Chank.Length);
                currentPos += Chank.Length;
                if (currentTS == currentPos)
                    break;
            }
            return buffer.ToArray();
        }
        
        /// <summary>
        /// Returns the server's decoded answer to the read mark for message id and filename.
        /// </summary>
        public string MarkMessageRead(string id, string filename)
        {
            string type = IsSoed ? "Mail" : "Outbox";
            HttpWebRequest wr = getRequest("/" + type + "/MarkMessageRead");
            if (ExtendedLogging)
                RennefenLogger.info("Помечаем прочитанным, URL: /" + type + "/MarkMessageRead");
            wr.Headers.Add("Id", id.ToString());
            wr.Headers.Add("FileName", filename);
            WebResponse wresp = wr.GetResponse();
            return decodeStreamAnswer(wresp);
           
        }
    }
}
