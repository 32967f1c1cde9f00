// Заглушка (stand-in) сервера обмена (ЦОД), с которым работают клиенты CommonLib.COD: настоящий
// сервер недоступен. Небольшой HTTP-сервер на 127.0.0.1 для одной учетной записи с паролем,
// данные хранит в папке:
//   <папка>/upload/<имя файла>            - принятые части контейнеров (и <имя>.exchangeid)
//   <папка>/messages/<Id>/<имя файла>     - входящие сообщения; рядом файл .exchangeid
//   <папка>/read/<Id>/                    - сообщения, помеченные прочитанными
// Пути под адресом клиента: .../Inbox/..., .../Outbox/..., .../Mail/... (СОЭД):
//   POST PostMessage, GET QueryUploadState, ReadMessageList, ReadMessage, MarkMessageRead, Benchmark.
// Ответ - XML, корень которого содержит <State> или <Error>.
// Запуск вручную: mono CodServer.exe ПОРТ ПАПКА УЧЕТНАЯ_ЗАПИСЬ ПАРОЛЬ
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace CodServer
{
    public class CodServer
    {
        static readonly Encoding enc = Encoding.GetEncoding(1251);
        readonly HttpListener listener = new HttpListener();
        readonly string folder, account, password;
        Thread thread;

        public CodServer(int port, string folder, string account, string password)
        {
            this.folder = folder;
            this.account = account;
            this.password = password;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("CodServer ПОРТ ПАПКА УЧЕТНАЯ_ЗАПИСЬ ПАРОЛЬ");
                return 1;
            }
            CodServer s = new CodServer(int.Parse(args[0]), args[1], args[2], args[3]);
            s.Start();
            Console.WriteLine("Сервер обмена слушает http://127.0.0.1:" + args[0] + "/, Enter - остановить");
            Console.ReadLine();
            s.Stop();
            return 0;
        }

        public void Start()
        {
            Directory.CreateDirectory(Path.Combine(folder, "upload"));
            Directory.CreateDirectory(Path.Combine(folder, "messages"));
            Directory.CreateDirectory(Path.Combine(folder, "read"));
            listener.Start();
            thread = new Thread(loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        void loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(o => handle(ctx));
            }
        }

        void handle(HttpListenerContext ctx)
        {
            try
            {
                string[] parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                string box = parts.Length >= 2 ? parts[parts.Length - 2] : "";
                string op = parts[parts.Length - 1];
                if (box != "Inbox" && box != "Outbox" && box != "Mail" || ctx.Request.Url.AbsolutePath.Contains("//"))
                    answer(ctx, error("Неизвестный путь: " + ctx.Request.Url.AbsolutePath), 404);
                else if (op == "PostMessage" && ctx.Request.HttpMethod == "POST")
                    answer(ctx, postMessage(readForm(ctx.Request)));
                else if (op == "QueryUploadState")
                    answer(ctx, state(uploaded(ctx.Request.Headers["FileName"]).ToString()));
                else if (op == "ReadMessageList")
                    answer(ctx, messageList(ctx.Request.Headers));
                else if (op == "ReadMessage")
                    readMessage(ctx);
                else if (op == "MarkMessageRead")
                    answer(ctx, markRead(ctx.Request.Headers["Id"]));
                else if (op == "Benchmark")
                    send(ctx, new byte[int.Parse(ctx.Request.Headers["AnswerSize"] ?? "0")], 200);
                else
                    answer(ctx, error("Неизвестная операция: " + op), 404);
            }
            catch (Exception ex)
            {
                try { answer(ctx, error(ex.Message), 500); } catch (Exception) { }
            }
        }

        static string xml(string inner)
        {
            return "<?xml version=\"1.0\" encoding=\"windows-1251\"?><Answer>" + inner + "</Answer>";
        }

        static string state(string s) { return xml("<State>" + SecurityElement.Escape(s) + "</State>"); }

        static string error(string s) { return xml("<Error>" + SecurityElement.Escape(s) + "</Error>"); }

        static void answer(HttpListenerContext ctx, string text, int status = 200)
        {
            ctx.Response.ContentType = "text/xml; charset=windows-1251";
            send(ctx, enc.GetBytes(text), status);
        }

        static void send(HttpListenerContext ctx, byte[] body, int status)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        bool loggedIn(string acc, string pass)
        {
            return acc == account && pass == password;
        }

        string uploadPath(string fileName)
        {
            return Path.Combine(folder, "upload", Path.GetFileName(fileName));
        }

        long uploaded(string fileName)
        {
            FileInfo fi = new FileInfo(uploadPath(fileName));
            return fi.Exists ? fi.Length : 0;
        }

        string postMessage(Dictionary<string, object> form)
        {
            string acc = (string)(form.ContainsKey("Email") ? form["Email"] : form["SOS"]);
            if (!loggedIn(acc, (string)form["Password"]))
                return error("Неверная учетная запись или пароль");
            string fileName = (string)form["filein.filename"];
            byte[] piece = (byte[])form["filein"];
            long held = uploaded(fileName);
            long pos = long.Parse((string)form["Position"]);
            long total = long.Parse((string)form["TotalSize"]);
            if (pos != held)
                return error(string.Format("Позиция {0} не совпадает с принятым объемом {1}", pos, held));
            using (FileStream fs = new FileStream(uploadPath(fileName), FileMode.Append))
                fs.Write(piece, 0, piece.Length);
            File.WriteAllText(uploadPath(fileName) + ".exchangeid", (string)form["ExchangeId"]);
            held += piece.Length;
            return state(held >= total ? "Контейнер принят полностью" : held.ToString());
        }

        /// <summary>
        /// Разбирает multipart/form-data: поля - строки, файл - байты (и его имя в "имя.filename")
        /// </summary>
        static Dictionary<string, object> readForm(HttpListenerRequest req)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string boundary = "--" + req.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim();
            byte[] bnd = Encoding.ASCII.GetBytes(boundary);
            Dictionary<string, object> form = new Dictionary<string, object>();
            int start = indexOf(body, bnd, 0);
            while (start >= 0)
            {
                int partStart = start + bnd.Length + 2;
                int next = indexOf(body, bnd, partStart);
                if (next < 0) break;
                int headEnd = indexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                string head = Encoding.UTF8.GetString(body, partStart, headEnd - partStart);
                int dataStart = headEnd + 4;
                byte[] data = new byte[next - 2 - dataStart];
                Array.Copy(body, dataStart, data, 0, data.Length);
                string name = attribute(head, "name");
                string file = attribute(head, "filename");
                if (file != null)
                {
                    form[name] = data;
                    form[name + ".filename"] = file;
                }
                else
                    form[name] = Encoding.UTF8.GetString(data);
                start = next;
            }
            return form;
        }

        static string attribute(string head, string name)
        {
            string key = " " + name + "=\"";
            int i = head.IndexOf(key);
            if (i < 0) return null;
            i += key.Length;
            return head.Substring(i, head.IndexOf('"', i) - i);
        }

        static int indexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        string messageList(System.Collections.Specialized.NameValueCollection h)
        {
            if (!loggedIn(h["Email"] ?? h["SOS"], h["Password"]))
                return error("Неверная учетная запись или пароль");
            List<string> ids = Directory.GetDirectories(Path.Combine(folder, "messages")).Select(Path.GetFileName).OrderBy(s => s).ToList();
            if (h["QuickCheck"] == "true")
                return "<?xml version=\"1.0\" encoding=\"windows-1251\"?><Answer Count=\"" + ids.Count + "\"/>";
            StringBuilder sb = new StringBuilder();
            foreach (string id in ids)
            {
                string dir = Path.Combine(folder, "messages", id);
                string file = Directory.GetFiles(dir).Select(Path.GetFileName).First(f => f != ".exchangeid");
                string xid = File.Exists(Path.Combine(dir, ".exchangeid")) ? File.ReadAllText(Path.Combine(dir, ".exchangeid")).Trim() : "";
                sb.AppendFormat("<Msg Id=\"{0}\" ExchangeId=\"{1}\">{2}</Msg>", SecurityElement.Escape(id), SecurityElement.Escape(xid), SecurityElement.Escape(file));
            }
            return "<?xml version=\"1.0\" encoding=\"windows-1251\"?><Answer Count=\"" + ids.Count + "\">" + sb + "</Answer>";
        }

        string messageDir(string id)
        {
            return Path.Combine(folder, "messages", Path.GetFileName(id ?? ""));
        }

        void readMessage(HttpListenerContext ctx)
        {
            var h = ctx.Request.Headers;
            string file = Path.Combine(messageDir(h["Id"]), Path.GetFileName(h["FileName"] ?? ""));
            if (!File.Exists(file))
            {
                answer(ctx, error("Сообщение не найдено: " + h["Id"]), 404);
                return;
            }
            byte[] all = File.ReadAllBytes(file);
            int pos = int.Parse(h["Position"] ?? "0");
            int len = Math.Max(0, Math.Min(int.Parse(h["MaxChunkSize"] ?? all.Length.ToString()), all.Length - pos));
            byte[] part = new byte[len];
            Array.Copy(all, pos, part, 0, len);
            ctx.Response.Headers["TotalSize"] = all.Length.ToString();
            send(ctx, part, 200);
        }

        string markRead(string id)
        {
            string dir = messageDir(id);
            if (!Directory.Exists(dir))
                return error("Сообщение не найдено: " + id);
            string read = Path.Combine(folder, "read", Path.GetFileName(dir));
            if (Directory.Exists(read)) Directory.Delete(read, true);
            Directory.Move(dir, read);
            return state("Прочитано");
        }
    }
}
