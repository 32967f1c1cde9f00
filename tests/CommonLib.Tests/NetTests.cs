/*
 * Exercises the library's HTTP upload and download client, socket client, web requester, subject
 * parser, certificate row mapping and certificate store helpers against real local endpoints. Each
 * test instance gets a fresh temporary folder and starts a CodServer on a loopback port picked by
 * FreePort, with its store under "server"; Dispose stops it and deletes the folder. Container
 * builds zip packages whose description carries an exchange id, and Sender wraps one in a
 * SenderHTTP with 1200-byte pieces, so a 3000-byte payload takes several requests. Other tests run
 * their own listeners or the certmgr tool, and restore any process-wide state they change in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CommonLib.cert;
using CommonLib.COD;
using CommonLib.network;
using CommonLib.SQL;
using CommonLib.util;
using Xunit;
using ASN1Parser = CommonLib.util.ASN1Parser;

namespace CommonLib.Tests
{
    public class NetTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and server
        /// store.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string store;
        /// <summary>
        /// Chosen during field initialisation, before the constructor runs, so Url and the server
        /// use the same port.
        /// </summary>
        readonly int port = FreePort();
        readonly CodServer.CodServer server;
        /// <summary>
        /// The upload endpoint on loopback; one test appends a trailing slash to check that form is
        /// accepted too.
        /// </summary>
        string Url { get { return "http://127.0.0.1:" + port + "/codsos"; } }

        public NetTests()
        {
            store = Path.Combine(dir, "server");
            Directory.CreateDirectory(dir);
            // The account "7707-abonent" with password "secret" is what the tests treat as valid;
            // Sender defaults to it, and "wrong" must be refused.
            server = new CodServer.CodServer(port, store, "7707-abonent", "secret");
            server.Start();
        }

        public void Dispose()
        {
            // The server is stopped before the recursive delete so request handling has ended when
            // its store is removed.
            server.Stop();
            Directory.Delete(dir, true);
        }

        static int FreePort()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped right away so the
            // caller can bind that number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Транспортный контейнер: packageDescription.xml с идентификатором и данные заданного размера
        /// </summary>
        string Container(string name, string exchangeId, int size)
        {
            // Seeding Random with the size gives the same bytes for the same size, and random
            // bytes barely compress, so a 3000-byte payload yields a zip over 2400 bytes.
            var data = new byte[size];
            new Random(size).NextBytes(data);
            var files = new List<MemoryFile> {
                new MemoryFile("packageDescription.xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><транспортныйПакет идентификаторДокументооборота=\"" + exchangeId + "\"/>")),
                new MemoryFile("data.bin", data) };
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, ZipUtils.zipToMemory(files, 0));
            return path;
        }

        SenderHTTP Sender(string file, string password = "secret")
        {
            // MaxChankSize 1200 means a file over 2400 bytes needs at least three pieces.
            return new SenderHTTP { Url = Url, Email = "7707-abonent", Password = password, Filename = file, MaxChankSize = 1200 };
        }

        [Fact]
        public void ContainerUploadsInPieces()
        {
            string file = Container("FNS_1.zip", "3f2a-0001", 3000);
            // ContainerReader reads the exchange id back out of packageDescription.xml inside the
            // zip.
            Assert.Equal("3f2a-0001", new ContainerReader(file).ExchangeId);
            // Guarantees at least three 1200-byte pieces.
            Assert.True(new FileInfo(file).Length > 2400);
            Assert.Equal("Контейнер принят полностью", Sender(file).GetResponseFromCOD(true));
            // The reassembled upload must match the source byte for byte, and the server keeps the
            // exchange id in a sidecar ".exchangeid" file.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(store, "upload", "FNS_1.zip")));
            Assert.Equal("3f2a-0001", File.ReadAllText(Path.Combine(store, "upload", "FNS_1.zip.exchangeid")));

            // The same file sent with a bad password gets the account error text as the answer.
            Assert.Equal("Неверная учетная запись или пароль", Sender(file, "wrong").GetResponseFromCOD(true));

            // an address that ends in a slash
            string file2 = Container("FNS_1s.zip", "3f2a-0003", 500);
            var slash = Sender(file2);
            slash.Url = Url + "/";
            Assert.Equal("Контейнер принят полностью", slash.GetResponseFromCOD(true));
            Assert.Equal(File.ReadAllBytes(file2), File.ReadAllBytes(Path.Combine(store, "upload", "FNS_1s.zip")));
        }

        [Fact]
        public void UploadResumesFromServerState()
        {
            // Same size as the first test, so the payload bytes match it, but the exchange id
            // differs.
            string file = Container("FNS_2.zip", "3f2a-0002", 3000);
            var first = Sender(file);
            // Only1 sends just the first piece; the answer is the byte count the server now holds,
            // and StartPosition moves to 1200.
            first.Only1 = true;
            Assert.Equal("1200", first.GetResponseFromCOD(true));
            Assert.Equal(1200, first.StartPosition);

            var q = new QueryUploadState { Url = Url, ID = "7707-abonent" };
            // processResult returns the whole answer when it has no Error element, so the State
            // tag stays visible.
            string held = SenderGenericHTTP.processResult(q.getAnswer("FNS_2.zip"));
            Assert.Contains("<State>1200</State>", held);

            var again = Sender(file);
            // Resuming at 1200 sends the remaining pieces, 1200 to 2400 and 2400 to the end.
            again.StartPosition = 1200;
            Assert.Equal("Контейнер принят полностью", again.GetResponseFromCOD(true));
            // a piece from a position the server does not hold is refused
            var wrong = Sender(file);
            // Position 10 does not match what the server holds, so the piece is refused with text
            // naming that position.
            wrong.StartPosition = 10;
            Assert.StartsWith("Позиция 10", wrong.GetResponseFromCOD(true));
            // The refused piece leaves the completed upload unchanged.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(store, "upload", "FNS_2.zip")));
        }

        void Message(string id, string file, string xid, byte[] content)
        {
            // Lays out a message as the server reads it: folder messages/<id> with the file and a
            // ".exchangeid" text file.
            string d = Path.Combine(store, "messages", id);
            Directory.CreateDirectory(d);
            File.WriteAllBytes(Path.Combine(d, file), content);
            File.WriteAllText(Path.Combine(d, ".exchangeid"), xid);
        }

        [Fact]
        public void IncomingMessagesAreListedDownloadedAndMarked()
        {
            var big = new byte[3000];
            new Random(1).NextBytes(big);
            Message("101", "ON_1.zip", "x-101", big);
            Message("102", "ON_2.zip", "x-102", new byte[] { 1, 2, 3 });
            // MaxSize 1000 is below the 3000-byte message, so the byte-for-byte check on
            // getMessage covers a download larger than MaxSize.
            var r = new ReceiverHTTP("7707-abonent", "secret", Url) { MaxSize = 1000 };
            var list = (List<IncomeMsg>)r.GetList();
            // Messages come back in id order with their exchange ids, and ToString gives the file
            // name.
            Assert.Equal(new[] { "101", "102" }, list.Select(m => m.Id));
            Assert.Equal("x-101", list[0].ExchangeId);
            Assert.Equal("ON_1.zip", list[0].ToString());
            Assert.Equal(big, r.getMessage("101", "ON_1.zip"));
            // Marking a message read returns the server's answer, which carries a State element.
            Assert.Contains("<State>", r.MarkMessageRead("101", "ON_1.zip"));
            r.IsQuick = true;
            // With IsQuick set GetList returns text rather than a list; here it is "1" after one
            // of the two messages was marked read.
            Assert.Equal("1", r.GetList());
            Assert.Equal(1000, r.getBenchMark(1000).Length);
            // Only checked to finish without throwing.
            r.getBenchMarkPacketly(10, 5, true);
        }

        [Fact]
        public void ProcessResultGivesErrorTextOrWholeAnswer()
        {
            // An Error element yields just its text, any other XML answer is returned whole, and
            // non-XML input yields a message starting with "Ошибка при обработке ответа".
            Assert.Equal("Нет доступа", SenderGenericHTTP.processResult("<Answer><Error>Нет доступа</Error></Answer>"));
            Assert.Equal("<Answer><State>5</State></Answer>", SenderGenericHTTP.processResult("<Answer><State>5</State></Answer>"));
            Assert.StartsWith("Ошибка при обработке ответа", SenderGenericHTTP.processResult("не xml"));
        }

        /// <summary>
        /// Отправитель пачки; на его диалог выбора папки тест отвечает папкой src
        /// </summary>
        static PacketSenderHTTP PacketSender(string src)
        {
            // The PacketSenderHTTP constructor shows a folder dialog; the callback gets the dialog
            // form, reaches its FolderBrowserDialog through the private "owner" field, sets
            // SelectedPath to src and clicks OK.
            using (new ModalCloser(f =>
            {
                ((FolderBrowserDialog)f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).SelectedPath = src;
                f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                return true;
            }))
                return new PacketSenderHTTP();
        }

        [Fact]
        public void FolderOfContainersGoesOnThreads()
        {
            string src = Path.Combine(dir, "out");
            Directory.CreateDirectory(src);
            // Twelve 500-byte containers are moved into the send folder; readme.txt is not a
            // container and must stay behind.
            for (int i = 0; i < 12; i++)
                File.Move(Container("FNS_p" + i + ".zip", "p-" + i, 500), Path.Combine(src, "FNS_p" + i + ".zip"));
            File.WriteAllText(Path.Combine(src, "readme.txt"), "не контейнер");
            PacketSenderHTTP ps = PacketSender(src);
            using (var closer = new ModalCloser())
            {
                ps.Send("7707-abonent", "secret", Url, null);
                var sw = Stopwatch.StartNew();
                // DoEvents keeps window messages flowing while the sender works on other threads;
                // the loop ends on the completion message or after 60 seconds.
                while (!closer.All.Contains("Закончен процесс отправки") && sw.Elapsed.TotalSeconds < 60) { Application.DoEvents(); Thread.Sleep(50); }
                // The summary reports 2 threads for the 12 files.
                Assert.Contains("(Потоков: 2, файлов: 12)", closer.All);
            }
            // Sent containers are removed from the source folder, so only readme.txt remains, and
            // all 12 arrive in the upload store.
            Assert.Equal(new[] { "readme.txt" }, Directory.GetFiles(src).Select(Path.GetFileName));
            Assert.Equal(12, Directory.GetFiles(Path.Combine(store, "upload"), "*.zip").Length);
        }

        [Fact]
        public void RefusedContainersStay()
        {
            string src = Path.Combine(dir, "out");
            Directory.CreateDirectory(src);
            File.Move(Container("FNS_r.zip", "r-1", 500), Path.Combine(src, "FNS_r.zip"));
            PacketSenderHTTP ps = PacketSender(src);
            // RtfLogger.rtf is static, so a created RichTextBox captures the log here and is reset
            // to null in finally for other tests.
            RtfLogger.rtf = new RichTextBox();
            RtfLogger.rtf.CreateControl();
            try
            {
                using (var closer = new ModalCloser())
                {
                    ps.Send("7707-abonent", "wrong", Url, null);
                    var sw = Stopwatch.StartNew();
                    while (!closer.All.Contains("Закончен процесс отправки") && sw.Elapsed.TotalSeconds < 30) { Application.DoEvents(); Thread.Sleep(50); }
                }
                // The refusal reaches the log with the server's answer text.
                Assert.Contains("ответ: Неверная учетная запись или пароль", RtfLogger.rtf.Text);
            }
            finally { RtfLogger.rtf = null; }
            // Nothing is stored on the server and the refused container stays in the source
            // folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(store, "upload")));
            Assert.True(File.Exists(Path.Combine(src, "FNS_r.zip")));
        }

        [Fact]
        public void SocketTextMessages()
        {
            int p = FreePort();
            var server = new SocketServer(p);
            string got = null;
            // Type fires with each received text; got keeps the last one.
            server.Type += s => got = s;
            new Thread(server.Listen) { IsBackground = true }.Start();
            var c = new SocketClient("127.0.0.1", p);
            c.Connect();
            // The reply quotes a figure equal to the text's character count, 12 for this text.
            Assert.Equal("вы прислали 12 bytes" + Environment.NewLine, c.Send("Привет, мир!"));
            // several messages on one connection, then the end of the session, then the next client
            var session = System.Threading.Tasks.Task.Run(() =>
            {
                Assert.Equal("вы прислали 3 bytes" + Environment.NewLine, c.Send("еще"));
                // SendBye is answered with a bare newline and ends the session; the server must
                // then accept the next client on the same port.
                Assert.Equal(Environment.NewLine, c.SendBye());
                c.Close();
                var next = new SocketClient("127.0.0.1", p);
                next.Connect();
                Assert.Equal("вы прислали 1 bytes" + Environment.NewLine, next.Send("2"));
                next.Close();
            });
            Assert.True(session.Wait(10000));
            // The last text the server saw comes from the second client.
            Assert.Equal("2", got);
        }

        [Fact]
        public void WebRequesterGetHeadDownloadAndProxy()
        {
            int p = FreePort();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + p + "/");
            http.Start();
            // Answers any path with "файл " plus the path and fixed Last-Modified and ETag
            // headers; HEAD gets headers and length but no body.
            var t = new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once http.Close runs in finally, which ends the thread.
                    try { ctx = http.GetContext(); } catch { return; }
                    byte[] body = Encoding.UTF8.GetBytes("файл " + ctx.Request.Url.AbsolutePath);
                    ctx.Response.Headers["Last-Modified"] = "Sat, 12 Dec 2026 10:00:00 GMT";
                    ctx.Response.Headers["ETag"] = "\"v42\"";
                    ctx.Response.ContentLength64 = body.Length;
                    if (ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true };
            t.Start();
            try
            {
                string url = "http://127.0.0.1:" + p + "/a.txt";
                var w = new WebRequester();
                // Three calls on one WebRequester check that repeated requests keep returning the
                // body.
                for (int i = 0; i < 3; i++)
                    Assert.Equal("файл /a.txt", w.getInfo(url));
                var h = w.getHeaders(url);
                // getETag returns the tag without its surrounding quotes: "\"v42\"" gives "v42".
                Assert.Equal("v42", w.getETag(h));
                // Compared in UTC so the machine's time zone does not affect the check.
                Assert.Equal(new DateTime(2026, 12, 12, 10, 0, 0, DateTimeKind.Utc), w.getLastMody(h).ToUniversalTime());
                string local = Path.Combine(dir, "sub", "a.txt");
                // The "sub" folder does not exist yet; DownloadFile returns the byte count, which
                // is the UTF-8 length of the body, not its character count.
                Assert.Equal(Encoding.UTF8.GetByteCount("файл /a.txt"), w.DownloadFile(url, local));
                Assert.Equal("файл /a.txt", File.ReadAllText(local));

                // the proxy gets the whole address of the request
                int pp = FreePort();
                // A bare TCP proxy reads the request line, skips headers up to the blank line and
                // replies with a fixed 7-byte body "proxied".
                var proxy = new TcpListener(IPAddress.Loopback, pp);
                proxy.Start();
                string requestLine = null;
                var pt = new Thread(() =>
                {
                    using (var client = proxy.AcceptTcpClient())
                    using (var s = client.GetStream())
                    {
                        var rd = new StreamReader(s, Encoding.ASCII);
                        requestLine = rd.ReadLine();
                        while (!string.IsNullOrEmpty(rd.ReadLine())) { }
                        byte[] resp = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 7\r\nConnection: close\r\n\r\nproxied");
                        s.Write(resp, 0, resp.Length);
                    }
                }) { IsBackground = true };
                pt.Start();
                var wp = new WebRequester(new ProxyInfo("127.0.0.1", pp, "u", "p"));
                // The host is never resolved; only the proxy sees it, so the request line must
                // carry the absolute address.
                Assert.Equal("proxied", wp.getInfo("http://files.example.invalid/b.txt"));
                // Waits, up to 5 seconds, for the proxy thread to store requestLine before it is
                // checked.
                pt.Join(5000);
                proxy.Stop();
                Assert.StartsWith("GET http://files.example.invalid/b.txt", requestLine);
            }
            finally { http.Close(); }
        }

        [Fact]
        public void SubjectParts()
        {
            // Values are split on commas outside quotes, and doubled quotes inside a quoted value
            // become one quote; getPosition reads OU and getTitle reads T.
            var m = ASN1Parser.parse("CN=\"Иванов, Иван\", O=\"ООО \"\"Ромашка\"\"\", T=Директор, OU=Отдел, E=a@b.ru");
            Assert.Equal("Иванов, Иван", ASN1Parser.getName(m));
            Assert.Equal("ООО \"Ромашка\"", ASN1Parser.getCompany(m));
            Assert.Equal("Отдел", ASN1Parser.getPosition(m));
            Assert.Equal("a@b.ru", ASN1Parser.getEmail(m));
            Assert.Equal("Директор", ASN1Parser.getTitle(m));
            // The parser in CommonLib.cert, unlike the aliased one from CommonLib.util, is checked
            // with a tab separator.
            Assert.Equal("Отдел", CommonLib.cert.ASN1Parser.getPosition(CommonLib.cert.ASN1Parser.parse("CN=x\tOU=Отдел")));
            // A NUL character also separates parts, and the result can be indexed by key.
            Assert.Equal("Склад", ASN1Parser.parse("OU=Склад\0CN=y")["OU"]);
        }

        [Fact]
        public void CertificateFromPemToRow()
        {
            var c = new Certificate();
            // Line endings are normalised to LF before the PEM text is parsed.
            c.getCert(File.ReadAllText(XsdTests.Data("cert.pem")).Replace("\r\n", "\n"));
            Assert.Equal("Иванов Иван Иванович", c.Name);
            Assert.Equal("ООО Ромашка, и К", c.Company);
            Assert.Equal("ivanov@example.ru", c.Email);
            Assert.Equal("Главный бухгалтер", c.Position);
            // The thumbprint is the SHA-1 hash in hex, so 40 characters.
            Assert.Equal(40, c.Thumbprint.Length);
            Assert.True(c.EndDate > DateTime.Now.AddYears(5));

            var c2 = new Certificate();
            // The byte overload; subject fields absent from this certificate come back as empty
            // strings, not null.
            c2.getCert(File.ReadAllBytes(XsdTests.Data("cert2.pem")));
            Assert.Equal("Склад", c2.Position);
            Assert.Equal("", c2.Company);
            Assert.Equal("", c2.Email);

            // Only the table and column names of the generated queries are checked here.
            Assert.StartsWith("insert into ABONENT_SIGN", c.getInsertQuery(), StringComparison.OrdinalIgnoreCase);
            Assert.Contains("ASG_SIGN_FIO", c.getUpdateQuery());

            var sql = new DinamicSQL("Data Source=" + Path.Combine(dir, "c.sdf"));
            sql.ExecuteNonQuery("create table ABONENT_SIGN (ASG_FILE image, ASG_ID integer primary key, ASG_ABN_ID bigint, ASG_SIGN_NO int, ASG_SIGN_STAMP text, " +
                "ASG_CRYPT_FLAG int, ASG_SIGN_TYPE int, ASG_SIGN_FIO text, ASG_START_DATE datetime, ASG_END_DATE datetime, ASG_COMPANY text, ASG_EMAIL text, " +
                "ASG_POSITION text, ASG_REVOKE_DATE datetime, ASG_ION bit)");
            // Trailing arguments bind in order to @par1 through @par4.
            sql.ExecuteNonQuery("insert into ABONENT_SIGN (ASG_FILE, ASG_ID, ASG_SIGN_FIO, ASG_SIGN_STAMP, ASG_ION) values (@par1, 7, @par2, @par3, @par4)", c.File, c.Name, c.Thumbprint, true);
            var conn = sql.createConnection();
            conn.Open();
            var upd = sql.createCommand("update ABONENT_SIGN set ASG_REVOKE_DATE = @par1, ASG_SIGN_NO = @par2, ASG_CRYPT_FLAG = @par3", conn);
            // The add helpers append parameters in call order to @par1, @par2 and @par3.
            c.addNullableDateTimeValue(upd, new DateTime(2026, 1, 2));
            c.addNullableIntValue(upd, 3);
            c.addNullableIntValue(upd, 0);
            Assert.Equal(1, upd.ExecuteNonQuery());
            var row = sql.ExecuteQuery("select ASG_SIGN_NO, ASG_CRYPT_FLAG from ABONENT_SIGN")[0];
            // Convert.ToInt64 is used because the provider's integer type for the column may vary.
            Assert.Equal(3L, Convert.ToInt64(row["ASG_SIGN_NO"]));
            // The zero passed to addNullableIntValue was stored as NULL, while 3 was stored as is.
            Assert.Null(row["ASG_CRYPT_FLAG"]);
            var cmd = sql.createCommand("select * from ABONENT_SIGN", conn);
            using (var rd = cmd.ExecuteReader())
            {
                rd.Read();
                var back = new Certificate();
                // read fills the object from the reader's current row, including the file bytes
                // and the ION bit.
                back.read(rd, null);
                Assert.Equal(7, back.ID);
                Assert.Equal(c.Name, back.Name);
                Assert.Equal(c.File, back.File);
                Assert.True(back.ION);
            }
            conn.Close();
        }

        static void CertMgr(string cfg, string args)
        {
            // Runs Mono's certmgr with XDG_CONFIG_HOME pointing at the test folder so its stores
            // are written there; output is read to the end before WaitForExit so a full pipe
            // cannot block the tool.
            var psi = new ProcessStartInfo("certmgr", args) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = cfg;
            using (var proc = Process.Start(psi)) { proc.StandardOutput.ReadToEnd(); proc.WaitForExit(); }
        }

        [Fact]
        public void CertificatesWithPrivateKeyFromMonoStore()
        {
            string cfg = Path.Combine(dir, "config");
            Directory.CreateDirectory(cfg);
            string oldCfg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Set for this process too, so the library's store reads look at the folder certmgr
            // wrote to.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", cfg);
            try
            {
                string other = Path.Combine(dir, "other.crt");
                File.Copy(XsdTests.Data("cert2.pem"), other);
                // The pfx, with password "test", is imported into My both as a key and as a
                // certificate, which gives one certificate with a private key.
                foreach (string args in new[] { "-importKey -c -p test My", "-add -c -p test My" })
                    CertMgr(cfg, args + " \"" + XsdTests.Data("cert.pfx") + "\"");
                // A certificate without a key goes into AddressBook, so it must not appear among
                // those with a private key.
                CertMgr(cfg, "-add -c AddressBook \"" + other + "\"");

                var mine = CryptUtils.getCertsWithPrivateKey(false);
                Assert.Single(mine);
                Assert.Contains("Иванов Иван Иванович", mine[0].Subject);
                Assert.Single(CommonUtils.getCertificates(StoreName.My, StoreLocation.CurrentUser));
                Assert.Contains("Петров", Assert.Single(CommonUtils.getCertificates(StoreName.AddressBook, StoreLocation.CurrentUser)).Subject);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldCfg);
                // Mono keeps the key folder it found (here under the test's own folder) for the whole process
                Type keys = typeof(object).Assembly.GetType("Mono.Security.Cryptography.KeyPairPersistence");
                keys.GetField("_userPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                keys.GetField("_userPathExists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            }
        }
    }
}
