/*
 * Asks the service for the upload state of a file. getAnswer sends a GET to /Mail/QueryUploadState
 * in SOED mode or to /Inbox/QueryUploadState otherwise, puts the file name and ID in headers, and
 * returns the decoded reply text.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;

namespace CommonLib.COD
{
    public class QueryUploadState : SenderGenericHTTP
    {
  

        public QueryUploadState()
        {
        }

     

        public string getAnswer(string filename)
        {
            string tail = IsSoed ? "Mail" : "Inbox";
            HttpWebRequest req = getRequest("/" + tail + "/" + "QueryUploadState");
            RennefenLogger.info("Получаем инфу по недозагруженному, URL: "+"/"+tail+"/"+"QueryUploadState");
            req.Headers.Add("FileName", filename);
            req.Headers.Add(IsSoed ? "Email" : "SOS", ID);



  
            WebResponse wres = req.GetResponse();
            return decodeStreamAnswer(wres);
        }


    }
}
