/*
 * Performs web requests through WebRequest, optionally via a proxy with credentials that is set up
 * once per instance and applied to every request. getInfo returns a response body decoded with a
 * given encoding, UTF-8 by default. getHeaders sends a HEAD request and returns the response
 * headers, and DownloadFile streams a resource into a local file. getLastMody and getETag read the
 * Last-Modified and ETag entries from the map that getHeaders returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

namespace CommonLib.util
{
    public class WebRequester
    {
        /// <summary>
        /// While null, requests keep WebRequest's default proxy setting.
        /// </summary>
        WebProxy wPro = null;
        Encoding enc = Encoding.UTF8;

        public WebRequester(ProxyInfo pi)
        {
            // A null ProxyInfo leaves the proxy unset.
            if (pi != null) initProxy(pi.addr,pi.port,pi.login, pi.passw);
        }

        private void initProxy(string proxyUrl, int proxyPort, string proxyLogin, string proxyPassw)
        {
            wPro = new WebProxy(proxyUrl, proxyPort);
            wPro.Credentials = new NetworkCredential(proxyLogin, proxyPassw);
        }

        public WebRequester()
        {

        }

        public WebRequester(string proxyUrl, int proxyPort, string proxyLogin, string proxyPassw)
        {            
            initProxy(proxyUrl, proxyPort, proxyLogin, proxyPassw);
        }

        public string getInfo(string url)
        {
            return getInfo(url, enc);
        }

        /// <summary>
        /// Builds its own proxy for each call and ignores wPro; otherwise it behaves like getInfo.
        /// </summary>
        public string TEST(string url, Encoding enc1, string proxyUrl, int proxyPort, string proxyLogin, string proxyPassw)
        {
            WebProxy wp = new WebProxy(proxyUrl, proxyPort);
            wp.Credentials = new NetworkCredential(proxyLogin, proxyPassw);

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            wr.Proxy = wp;
            HttpWebResponse httpResp = (HttpWebResponse)wr.GetResponse();
            StreamReader rdr = new StreamReader(httpResp.GetResponseStream(), enc1);
            string outHtml = rdr.ReadToEnd();
            httpResp.Close();
            return outHtml;
        }

        public string getInfo(string url, Encoding enc1)
        {
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            if(wPro!=null)wr.Proxy = wPro;

            // HttpWebRequest throws WebException for error status codes, so only successful bodies
            // are returned.
            HttpWebResponse httpResp = (HttpWebResponse)wr.GetResponse();
            // The given encoding is used whatever charset the response declares.
            StreamReader rdr = new StreamReader(httpResp.GetResponseStream(), enc1);
            string outHtml = rdr.ReadToEnd();
            httpResp.Close();
            return outHtml;
        }

        public Dictionary<string, string> getHeaders(string url)
        {
            try
            {
                Dictionary<string, string> map = new Dictionary<string, string>();



                WebResponse response = null;
                try
                {
                    WebRequest request = WebRequest.Create(url);
                    if (wPro != null) request.Proxy = wPro;

                    // HEAD asks for the headers without the body.
                    request.Method = "HEAD";
                    response = request.GetResponse();
                    for (int i = 0; i < response.Headers.Count; ++i)
                    {
                        // WebHeaderCollection joins repeated headers into one value, so keys do
                        // not repeat. The dictionary is case-sensitive, so getETag and getLastMody
                        // find their header only when the name matches their spelling exactly.
                        map.Add(response.Headers.Keys[i], response.Headers[i]);
                    }

                    return map;

                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (response != null) response.Close();
                }

            }
            catch (Exception e11)
            {
                // Logs and rethrows the same exception.
                RennefenLogger.error(e11.ToString());
                throw;
            }

        }

        /// <summary>
        /// загрузка файла
        /// </summary>
        /// <param name="remoteFilename">Путь к загружаемому файлу</param>
        /// <param name="localFilename">Путь для сохранения загруженного файла</param>
        /// <returns></returns>
        public int DownloadFile(string remoteFilename, string localFilename)
        {
            // An existing local file is deleted first, so a failed download leaves no old copy,
            // and may leave a partly written one.
            if(File.Exists(localFilename))File.Delete(localFilename);

            string path = Path.GetDirectoryName(localFilename);

            // A bare file name gives an empty directory part, so nothing is created and the file
            // goes to the current directory.
            if(!string.IsNullOrEmpty(path) && !Directory.Exists(path)) Directory.CreateDirectory(path);

            // Функция возвращает количество загруженных байт
            int bytesProcessed = 0;
            // Считываем файл из Интернета (т.е. скачиваем)
            Stream remoteStream = null;
            // Создаем объект для записи в файл
            Stream localStream = null;
            // Объект ответа Интернет-сервера
            WebResponse response = null;
            try
            {
                // Создаем объект запроса к Интернет-серверу
                WebRequest request = WebRequest.Create(remoteFilename);
                // Отправляем запрос к серверу и получаем ответ от него
                if(wPro!=null)request.Proxy = wPro;
                if (request != null)
                {
                    response = request.GetResponse();

                    if (response != null)
                    {

                        remoteStream = response.GetResponseStream();
                        localStream = File.Create(localFilename);
                        // Буфер для считываемых данных
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        // Copies 1024-byte chunks until Read returns 0; the last pass writes zero
                        // bytes. The int total wraps past 2,147,483,647 bytes.
                        do
                        {
                            bytesRead = remoteStream.Read(buffer, 0, buffer.Length);
                            localStream.Write(buffer, 0, bytesRead);
                            bytesProcessed += bytesRead;
                        } while (bytesRead > 0);



                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (response != null) response.Close();
                if (remoteStream != null) remoteStream.Close();
                if (localStream != null) localStream.Close();
            }
            // Stays 0 when no request or response object was obtained.
            return bytesProcessed;


        }

        public DateTime getLastMody(Dictionary<string,string> map)
        {

            const string LAST_MODIFIED = "Last-Modified";
            // A missing header yields default(DateTime), which is DateTime.MinValue.
            if (!map.ContainsKey(LAST_MODIFIED)) return default(DateTime);

            string lastModified = map[LAST_MODIFIED];
            // DateTime.Parse throws FormatException when the header text cannot be parsed.
            DateTime dt = DateTime.Parse(lastModified);
            return dt;


        }

        public string getETag(Dictionary<string, string> map)
        {
            // A missing ETag throws KeyNotFoundException. Quotes are trimmed at both ends, so
            // "abc" becomes abc, while W/"abc" becomes W/"abc because only its trailing quote is
            // at an end.
            return map["ETag"].Trim(new char[] { '"' });
        }
    }


}
