/*
 * Sends every FNS*.zip container from a folder the user picks to an HTTP service, in parallel
 * batches. The constructor asks for the folder and splits the files into lists of ten. Send starts
 * one background thread per list. Each thread posts its files one by one through SenderHTTP, logs
 * the reply and deletes a file once its reply holds no <Error>. The threads share only
 * threadsCount: each one decrements it when done, and a separate watcher thread waits for zero and
 * then shows the final message.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;
using CommonLib.cert;
using System.Security.Cryptography.X509Certificates;

namespace CommonLib.COD
{
    public class PacketSenderHTTP
    {
        /// <summary>
        /// Read once per file in SendThread and copied to that file's SenderHTTP.
        /// </summary>
        private bool _isSOED = false;

        public bool IsSoed
        {
            get { return _isSOED; }
            set { _isSOED = value; }
        }
        #region fields
      

        /// <summary>
        /// Общее количество файлов, подлежащих отправке
        /// </summary>
        private int totalFiles;
        /// <summary>
        /// Общее количество потоков, в которых производится отправка файлов
        /// </summary>
        private int threadsCount;
        /// <summary>
        /// Каталог с файлами, подлежащими отправке
        /// </summary>
        private string sourceDir;
        /// <summary>
        /// Список списков файлов. Каждый внутренний список используется в своём потоке.
        /// </summary>
        List<List<string>> list = new List<List<string>>();
        #endregion
        #region PacketSenderHTTP
        public PacketSenderHTTP()
        {
            IsSoed = false;
            // If the dialog is cancelled, the constructor returns with list empty and sourceDir
            // null, and Send then only reports that no containers were found.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Выберите папку, в которой находится много контейнеров:";
                if(File.Exists(@"d:\arhiv\out.txt")) fbd.SelectedPath=@"D:\doc\C SHARP 2010\Sender.NET\bin\Debug\COD\";
                if (fbd.ShowDialog() != DialogResult.OK) return;
                sourceDir = fbd.SelectedPath;
                string[] files = Directory.GetFiles(sourceDir, "FNS*.zip", SearchOption.TopDirectoryOnly);
                totalFiles = files.Length;
                int count=0;
                List <string>inList=new List<string>();
                // count runs from 0 to 9, and a batch closes after the file that finds count equal
                // to inc. So each batch holds inc+1 = 10 files: 23 files give batches of 10, 10
                // and 3.
                int inc=9;
                foreach (string filename in files)
                {
                    inList.Add(filename);
                    if (count == inc)
                    {
                        list.Add(inList);
                        inList = new List<string>();
                        count = 0;
                    }
                    else count++;
                }
                // Keeps the short last batch. When the total is a multiple of ten this list is
                // empty and skipped, so no thread gets an empty list.
                if (inList.Count > 0)
                {
                    list.Add(inList);
                }
            }
        }
        #endregion
        #region Send
 

        public void Send(string email, string password, string url, string emailTo)
        {
            if (list.Count == 0)
            {
                Dialog.Tell(string.Format("В папке {0} не обнаружено контейнеров!", sourceDir), false);
                return;
            }
            int count = 0;
            // Set to the number of batches before any worker starts. A worker that finishes early
            // then decrements from the full count, and the watcher cannot see zero too soon.
            threadsCount = list.Count;
            foreach (List<string> inList in list)
            {
                Thread thread = new Thread(new ParameterizedThreadStart(SendThread))
                {
                    IsBackground = true,
                    Name = "Thread_" + count
                };
                // The arguments travel as an object array, and its order must match the casts at
                // the top of SendThread.
                thread.Start(new object[] { email, password, url, inList, emailTo });
                count++;
            }
            new Thread(new ThreadStart(threadCounter)) { IsBackground = true }.Start();
        }

        #endregion
        #region threadCounter

        private void threadCounter()
        {
            while (Thread.VolatileRead(ref threadsCount) != 0) ;
            Dialog.Tell(string.Format("Закончен процесс отправки файлов (Потоков: {0}, файлов: {1}).", list.Count, totalFiles), false);
        }

        #endregion
        #region SendThread
 
       
        private void SendThread(object param)
        {
            object[] inParam = (object[])param;
            string email = (string)inParam[0];
            string pass = (string)inParam[1];
            string url = (string)inParam[2];
            List<string> files = (List<string>)inParam[3];
            string emailTo = (string)inParam[4];
            RennefenLogger.info("начал работу поток " + Thread.CurrentThread.Name);
            foreach (string file in files)
            {
                SenderHTTP sn = new SenderHTTP();
                sn.IsSoed = IsSoed;
                sn.Email = email;
                sn.Password = pass;
                sn.Filename = file;
                sn.Url = url;
                sn.EmailTo = emailTo;
                RennefenLogger.info(Thread.CurrentThread.Name + " отправлен файл " + Path.GetFileName(file));
                try
                {
                    string resp=sn.GetResponseFromCOD();
                    RennefenLogger.info(Thread.CurrentThread.Name + " ответ: " + resp);
                    RtfLogger.LogOut(Thread.CurrentThread.Name+" ответ: "+SenderGenericHTTP.processResult(resp)+"\n");
                    // The file is deleted only when the server took it; refused or failed files
                    // stay for a later run.
                    if (!resp.Contains("<Error>"))
                        File.Delete(file);
                }
                catch (Exception ex)
                {
                    // An exception from one file is logged, the file stays in place, and the loop
                    // moves on to the next file.
                    RennefenLogger.error(Thread.CurrentThread.Name + " " + ex.ToString() + "\n");
                    RtfLogger.LogOut(Thread.CurrentThread.Name + " " + ex.Message + "\n");
                }
            }
            // Reached only after the whole batch has been tried; this is the signal the watcher
            // waits for.
            Interlocked.Decrement(ref threadsCount);
            RennefenLogger.info("закончил работу поток " + Thread.CurrentThread.Name);
         
        }
        #endregion
        #region ShowDir
        /// <summary>
        /// Отобразить рабочий каталог
        /// </summary>
        public void ShowDir()
        {
            System.Windows.Forms.MessageBox.Show(sourceDir);
        }
        #endregion

    }
}
