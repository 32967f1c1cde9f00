/*
 * xUnit tests for the CommonLib utility classes. Each test instance creates its own empty
 * temporary folder in the constructor and deletes it with all contents in Dispose. The tests cover
 * registration-number checks, culture-independent number parsing, hashing and serialization, text,
 * file and in-memory file helpers, reflection over properties, settings files, checksum manifests,
 * zip archives, type discovery and image resizing, the static logger, registry lookups and mnx
 * page parsing. Tests that change static state, such as the logger or the registry, save the old
 * values and restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommonLib.mnx;
using CommonLib.util;
using CommonLib.XSD;
using Microsoft.Win32;
using Xunit;

namespace CommonLib.Tests
{
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives a unique 32-character folder name, so tests never share
        /// files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public UtilTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void RegistrationNumbers()
        {
            // Null or empty output means the number passed. checkINN accepts both the 10-digit and
            // the 12-digit form, while the _UL and _FL variants each take one length.
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkINN("7707083893")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkINN("500100732259")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkINN_UL("7707083893")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkINN_FL("500100732259")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkOGRN("1027700132195")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkOGRN("304500116000157")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkOKPO("00032537")));
            Assert.True(string.IsNullOrEmpty(CommonUtils.checkOKPOLessStrict("00032537")));
            // Changing the last digit breaks the check digit, and an 8-digit INN fails on length.
            // Each case must produce a non-empty message.
            Assert.False(string.IsNullOrEmpty(CommonUtils.checkINN("7707083894")));
            Assert.False(string.IsNullOrEmpty(CommonUtils.checkINN_FL("500100732258")));
            Assert.False(string.IsNullOrEmpty(CommonUtils.checkINN("77070838")));
            Assert.False(string.IsNullOrEmpty(CommonUtils.checkOGRN("1027700132196")));
            Assert.False(string.IsNullOrEmpty(CommonUtils.checkOKPO("00032538")));
            Assert.True(CommonUtils.isDigitString("0123"));
            Assert.False(CommonUtils.isDigitString("01a3"));
        }

        [Fact]
        public void NumbersInAnyCulture()
        {
            // The same assertions run under ru-RU, where the decimal separator is a comma, and
            // under the invariant culture, where it is a dot. So every parser must accept both
            // separators whatever the current culture is.
            foreach (string c in new[] { "ru-RU", "" })
                Culture.Run(c, () =>
                {
                    Assert.Equal(2.5, CommonUtils.getDouble("2,5"));
                    Assert.Equal(2.5, CommonUtils.getDouble("2.5"));
                    Assert.Equal(2.5, CommonUtils.getDoubleOrNull("2,5"));
                    Assert.Null(CommonUtils.getDoubleOrNull("abc"));
                    Assert.Equal(2.5, CommonUtils.getDoubleFromAnyCulture("2.5"));
                    Assert.Equal(2.5, CommonUtils.getDoubleFromAnyCultureOrNull("2,5"));
                    // The converted string is parsed back with the current culture, which proves
                    // it uses that culture's separator.
                    Assert.Equal(2.5, double.Parse(CommonUtils.getStringWithCultureSeparator("2.5")));
                });
            // The result must be written without an exponent: 1.43e-5 becomes "0.0000143".
            // Thousands are grouped by spaces, from the right.
            Assert.Equal("0.0000143", CommonUtils.ToLongString(1.43e-5));
            Assert.Equal("1 234 567", CommonUtils.breakNumberByThousends("1234567"));
        }

        /// <summary>
        /// The [Serializable] mark lets the runtime serializers accept this type.
        /// </summary>
        [Serializable]
        class Box { public string Name; public int N; }

        [Fact]
        public void HashesAndSerialising()
        {
            // The expected hash is computed here from the Windows-1251 bytes of the text. Both
            // sides are lowercased, because the test does not fix the case of the helper's hex
            // digits.
            string expected = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.GetEncoding(1251).GetBytes("Привет"))).Replace("-", "").ToLower();
            Assert.Equal(expected, CommonUtils.getMd5Hash("Привет").ToLower());
            string f = Path.Combine(dir, "h.txt");
            File.WriteAllText(f, "Привет", Encoding.GetEncoding(1251));
            Assert.Equal(expected, CommonUtils.getMd5HashOfFile(f).ToLower());

            string s = Path.Combine(dir, "box.bin");
            // One round trip goes through a file and one through a string; the one-argument
            // serialize overload returns the string.
            CommonUtils.serialize(new Box { Name = "Ящик", N = 3 }, s);
            Assert.Equal("Ящик", ((Box)CommonUtils.deserialize(s)).Name);
            Assert.Equal(3, ((Box)CommonUtils.deserializeFromString(CommonUtils.serialize(new Box { N = 3 }))).N);
        }

        [Fact]
        public void TextAndFileHelpers()
        {
            Assert.Equal(12, TextUtils.getMonthesNames().Count);
            Assert.Equal(new[] { "a", "b" }, TextUtils.trimAnyStringInArray(new[] { " a ", "b " }));
            Assert.Equal(new[] { "x", "y" }, TextUtils.LVI2Array(new ListViewItem(new[] { "x", "y" })));
            Assert.True(TextUtils.IsDigitString("123"));
            // openInNotepad on a missing file shows a message box. The closer records its text and
            // closes it, and the text is read while the closer is still alive.
            using (var closer = new ModalCloser())
            {
                TextUtils.openInNotepad(Path.Combine(dir, "нет.txt"));
                Assert.Contains("Файл не найден", closer.All);
            }

            // Lookups ignore case, so "a.XML" finds "A.xml". A missing name gives null when the
            // last argument is true and otherwise throws exactly Exception. deleteFile removes the
            // entry from the list, leaving one.
            var files = new List<MemoryFile> { new MemoryFile("A.xml", new byte[] { 1 }), new MemoryFile("b.xml", new byte[] { 2 }) };
            Assert.Equal(new byte[] { 1 }, MemoryFile.readMemoryFile("a.XML", files));
            Assert.Null(MemoryFile.readMemoryFile("c.xml", files, true));
            Assert.Throws<Exception>(() => MemoryFile.readMemoryFile("c.xml", files));
            Assert.True(MemoryFile.fileExists("B.xml", files));
            Assert.True(MemoryFile.deleteFile("b.xml", files));
            Assert.Single(files);

            // The tax codes are the third and fourth underscore-separated parts. A trailing "_1"
            // part is optional; without it, ".xml" must not stick to the fourth code.
            var p = new RENVOLINFileNameParser("20261213_NS2DIRRESULT_7707_7708_1.xml");
            Assert.Equal("7707", p.Taxcode1);
            Assert.Equal("7708", p.Taxcode2);
            Assert.Equal("7704", new RENVOLINFileNameParser("20240305_NS2DIRRESULT_7703_7704.xml").Taxcode2);

            // Each piece from "<img" up to the next ">" is returned, in order. The html string is
            // passed by ref; only the returned list is checked.
            string html = "<p><img src='1.png'><b>x</b><img src='2.png'></p>";
            Assert.Equal(new List<string> { "<img src='1.png'>", "<img src='2.png'>" }, CommonUtils.getSpecialTags(ref html, "<img", ">"));
            Assert.Contains("КнигаПокуп", CommonUtils.getNds504BooksTags());
            var map = CommonUtils.getPropsMap(new Person { Name = "t" });
            Assert.Equal("t", map["Name"]);
            Assert.False(CommonUtils.IsHasComandArgsParam("-no-such-param"));
            Assert.Contains("jQuery", CommonUtils.getJquery());
        }

        /// <summary>
        /// IPerson gets Name by inheritance, so the interface helpers must report three properties.
        /// Person.Other is outside the interface.
        /// </summary>
        public interface INamed { string Name { get; set; } }
        public interface IPerson : INamed { int Age { get; set; } bool Active { get; set; } }
        public class Person : IPerson { public string Name { get; set; } public int Age { get; set; } public bool Active { get; set; } public string Other { get; set; } }

        [Fact]
        public void InterfacePropertiesToXml()
        {
            // Reflection does not guarantee property order, so the names are sorted into a known
            // order before comparing.
            Assert.Equal(new List<string> { "Name", "Age", "Active" }, PropHelper.GetAllPropsOfInterfaceAsStrings(typeof(IPerson)).OrderBy(s => s == "Name" ? 0 : s == "Age" ? 1 : 2).ToList());
            Assert.Equal(3, PropHelper.GetAllPropsOfInterface(typeof(IPerson)).Length);
            var p = new Person { Name = "Иван", Age = 30, Other = "x" };
            var sb = new StringWriter();
            using (var w = new XmlTextWriter(sb))
            {
                w.WriteStartElement("p");
                PropHelper.writePropsOfInterface(w, typeof(IPerson), p);
                w.WriteEndElement();
            }
            // Only Name and Age are expected as attributes: Other is not in the interface, and
            // Active, which is false, must not appear. The Replace accepts Age being written
            // before Name.
            Assert.Equal("<p Name=\"Иван\" Age=\"30\" />", sb.ToString().Replace("Age=\"30\" Name=\"Иван\"", "Name=\"Иван\" Age=\"30\""));
            PropHelper.setValue(p, "Name", "Петр");
            Assert.Equal("Петр", PropHelper.getPropValue(p, "Name"));
            var h = new PropHelper(p);
            // Entries have the form "name value". The wpf mode lists Width and Text of the text
            // box but no Name entry.
            Assert.Contains("Age 30", h.getPropsList(PropHelperType.all));
            var wpf = new PropHelper(new TextBox { Name = "tb", Text = "t", Width = 100 }).getPropsList(PropHelperType.wpf);
            Assert.Contains("Width 100", wpf);
            Assert.Contains("Text t", wpf);
            Assert.DoesNotContain(wpf, s => s.StartsWith("Name "));
            // With a concrete type, properties outside the interface are listed too, in the "name:
            // value" form.
            Assert.Contains("Other: x", PropHelper.getValuesOfAllPropsOfInterface(p, typeof(Person), true));
        }

        /// <summary>
        /// The public properties of this SettHelper subclass are what save writes to the file given
        /// to the constructor and what load reads back.
        /// </summary>
        public class MySettings : SettHelper
        {
            public MySettings(string f) : base(f) { }
            public string Name { get; set; }
            public int Count { get; set; }
            public bool Flag { get; set; }
            public double Rate { get; set; }
        }

        [Fact]
        public void SettingsRoundTrip()
        {
            string f = Path.Combine(dir, "s.xml");
            var s = new MySettings(f) { Name = "Курьер", Count = 5, Flag = true, Rate = 2.5 };
            bool after = false;
            // The SaveAfter callback receives the writer and adds an unknown element. load must
            // then skip that element.
            s.SaveAfter = w => { after = true; w.WriteElementString("extra", "1"); };
            s.save();
            Assert.True(after);
            // A new instance is used so the values can only come from the file, not from memory.
            var l = new MySettings(f);
            l.load();
            Assert.Equal("Курьер", l.Name);
            Assert.Equal(5, l.Count);
            Assert.True(l.Flag);
            Assert.Equal(2.5, l.Rate);
        }

        [Fact]
        public void ManifestStamps()
        {
            string a = Path.Combine(dir, "app.exe");
            File.WriteAllText(a, "abc");
            string list = Path.Combine(dir, "check.xml");
            // The list holds a comment node and two entries. Only "bin/APP.EXE" must match the
            // file app.exe; "bin/MYAPP.EXE" also ends in "APP.EXE" but must stay untouched, with
            // an empty MD5.
            File.WriteAllText(list, "<files Date='' Version='1.0'><!-- список --><file name='bin/MYAPP.EXE' MD5='' Date='' Size=''/><file name='bin/APP.EXE' MD5='' Date='' Size=''/></files>");
            var c = new CheckLister(list);
            // The missing dll has no file on disk, and the test expects it to be reported in
            // Errors. The version argument goes into the root Version attribute.
            c.process(new[] { a, Path.Combine(dir, "missing.dll") }, "2.0");
            var d = new XmlDocument();
            d.Load(list);
            // The XPath //file[2] selects the second file element; the comment node is not
            // counted.
            XmlNode n = d.SelectSingleNode("//file[2]");
            Assert.Equal(CommonUtils.getMd5HashOfFile(a).ToUpper(), n.Attributes["MD5"].Value);
            // The Size is 3 because "abc" is three bytes long, and the MD5 is stored in uppercase.
            Assert.Equal("3", n.Attributes["Size"].Value);
            Assert.Equal("2.0", d.DocumentElement.GetAttribute("Version"));
            Assert.Equal("", d.SelectSingleNode("//file[1]/@MD5").Value);
            Assert.NotEqual("", c.Errors);
        }

        [Fact]
        public void ZipToFilesAndMemory()
        {
            string src = Path.Combine(dir, "a.txt");
            File.WriteAllText(src, "первый");
            string zip = Path.Combine(dir, "a.zip");
            // Compression level 9. unzip2Folder returns the entry names, while
            // unzip2FolderAndGetFullNames returns paths inside the target folder.
            ZipUtils.zip(zip, new List<string> { src }, 9);
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            Assert.Equal(new List<string> { "a.txt" }, ZipUtils.unzip2Folder(zip, outDir));
            Assert.Equal("первый", File.ReadAllText(Path.Combine(outDir, "a.txt")));
            Assert.Equal(Path.Combine(outDir, "a.txt"), Path.GetFullPath(ZipUtils.unzip2FolderAndGetFullNames(zip, outDir)[0]));

            // The third entry's name climbs above the extraction folder. unzip must leave it out
            // of the returned list and write nothing into the parent folder dir.
            byte[] mem = ZipUtils.zipToMemory(new List<MemoryFile> {
                new MemoryFile("sub/x.txt", Encoding.UTF8.GetBytes("x")),
                new MemoryFile("y.txt", Encoding.UTF8.GetBytes("y")),
                new MemoryFile("../evil.txt", Encoding.UTF8.GetBytes("e")) }, 5);
            string out2 = Path.Combine(dir, "out2");
            Directory.CreateDirectory(out2);
            Assert.Equal(new List<string> { "sub/x.txt", "y.txt" }, ZipUtils.unzip(new MemoryStream(mem), out2));
            Assert.Equal("x", File.ReadAllText(Path.Combine(out2, "sub", "x.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            // unzipToMemory still returns all three entries. Its name filter ignores case, so
            // "Y.TXT" selects y.txt.
            Assert.Equal(3, ZipUtils.unzipToMemory(new MemoryStream(mem)).Count);
            Assert.Equal("y.txt", ZipUtils.unzipToMemory(new MemoryStream(mem), new List<string> { "Y.TXT" }).Single().FileName);
        }

        [Fact]
        public void PluginTypesAndPictures()
        {
            // The result must contain another facet class from the same assembly, but not the
            // Parser class.
            var custom = AssemblyHelper.loadSomeTypes(typeof(XmlSchemaFacetInn), typeof(System.Xml.Schema.XmlSchemaFacet));
            Assert.Contains(typeof(XmlSchemaFacetKpp), custom);
            Assert.DoesNotContain(typeof(Parser), custom);
            var found = new List<Type>();
            // The callback returns whether to go on. The first type gives count 1 and true; the
            // second gives count 2 and false, so the walk stops at exactly two. This needs at
            // least two IDisposable types in that assembly.
            AssemblyHelper.processTypes(typeof(CommonLib.util.eval.IFunc).Assembly, typeof(IDisposable), t => { found.Add(t); return found.Count < 2; });
            Assert.Equal(2, found.Count);

            using (var bmp = new Bitmap(400, 200))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                var png = new MemoryStream();
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                png.Position = 0;
                int w, h;
                // "100" is the requested width. The out parameter w reports the source width, 400.
                // Keeping the 2:1 aspect ratio gives 100x50, and the output is encoded as JPEG.
                byte[] jpg = Gdi.getResizedArray(png, out w, out h, "100");
                Assert.Equal(400, w);
                using (var small = Image.FromStream(new MemoryStream(jpg)))
                {
                    Assert.Equal(new Size(100, 50), small.Size);
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, small.RawFormat.Guid);
                }
                Assert.True(Gdi.getJpegBytesFromBitmap(bmp, 50).Length > 0);
            }
        }

        [Fact]
        public void LoggerLevelsAndRotation()
        {
            // The logger is static: its folder, level and size limit are saved here and restored
            // in finally, so other tests see the old settings.
            string old = RennefenLogger.dirExtra;
            int oldLevel = RennefenLogger.AlertLevel, oldMax = RennefenLogger.MAX_LOG_LEN;
            string extra = "test-logs-" + Guid.NewGuid().ToString("N");
            // ReCreate is called before each change of dirExtra and before each read of the log
            // file.
            RennefenLogger.ReCreate();
            RennefenLogger.dirExtra = extra;
            try
            {
                RennefenLogger.AlertLevel = RennefenLogger.TRACE;
                // At TRACE level all five levels are written. Only warnings are collected as
                // unseen, so the expected text is just "п1" plus a newline.
                RennefenLogger.collectUnseenWarnings = true;
                RennefenLogger.trace("т1");
                RennefenLogger.debug("д1");
                RennefenLogger.info("и1");
                RennefenLogger.warn("п1");
                RennefenLogger.error("о1");
                // Raising the level to WARN must drop the later info line.
                RennefenLogger.AlertLevel = RennefenLogger.WARN;
                RennefenLogger.info("скрыто");
                RennefenLogger.ReCreate();
                string fn = RennefenLogger.getFullFileName();
                Assert.Equal(Path.Combine(Application.StartupPath, extra, "logs", "courier.log"), fn);
                string text = File.ReadAllText(fn, RennefenLogger.encoding);
                Assert.Contains("][TRACE]т1", text);
                Assert.Contains("][DEBUG]д1", text);
                Assert.Contains("][INFO]и1", text);
                Assert.Contains("][WARN]п1", text);
                Assert.Contains("][ERROR]о1", text);
                Assert.DoesNotContain("скрыто", text);
                Assert.Equal("п1" + Environment.NewLine, RennefenLogger.getUnseenWarnings());

                // With a 10-character limit, the first long line exceeds it. The next write moves
                // the old file to log-backup-<today as yyyy-MM-dd>.log and starts a new
                // courier.log.
                RennefenLogger.MAX_LOG_LEN = 10;
                RennefenLogger.error("длинная строка журнала");
                RennefenLogger.error("новый журнал");
                RennefenLogger.ReCreate();
                string backup = Path.Combine(Path.GetDirectoryName(fn), "log-backup-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                Assert.True(File.Exists(backup));
                Assert.Contains("новый журнал", File.ReadAllText(fn, RennefenLogger.encoding));

                // two threads log while the file keeps rotating
                RennefenLogger.MAX_LOG_LEN = 300;
                var errors = new List<Exception>();
                // Each thread writes 300 lines while the 300-character limit forces repeated
                // rotation. Exceptions are gathered under a lock because List is not thread-safe,
                // and the test passes only if there are none.
                ThreadStart write = () => { try { for (int i = 0; i < 300; i++) RennefenLogger.error("поток " + i); } catch (Exception e) { lock (errors) errors.Add(e); } };
                var threads = new[] { new Thread(write), new Thread(write) };
                foreach (var t in threads) t.Start();
                foreach (var t in threads) t.Join();
                Assert.Empty(errors);
            }
            finally
            {
                RennefenLogger.ReCreate();
                RennefenLogger.dirExtra = old;
                RennefenLogger.AlertLevel = oldLevel;
                RennefenLogger.MAX_LOG_LEN = oldMax;
                RennefenLogger.collectUnseenWarnings = false;
                // The whole log folder tree under the startup path is deleted.
                Directory.Delete(Path.Combine(Application.StartupPath, extra), true);
            }
        }

        [Fact]
        public void InstalledProgramsFromRegistry()
        {
            // Mono keeps its registry in files: this test's keys go into the test's own folder
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            // A GUID suffix makes the uninstall subkey unique; finally removes it.
            string key = RegistryProgInfo.UNINSTALL_KEY_PATH + "\\CommonLibTest-" + Guid.NewGuid().ToString("N");
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue("DisplayName", "Тестовая Программа Курьер");
                k.SetValue("DisplayVersion", "1.2.3");
                k.SetValue("InstallLocation", "/opt/courier");
            }
            // The logger is pointed at a new folder, so the test can check afterwards that the
            // lookup wrote no log file.
            string oldExtra = RennefenLogger.dirExtra;
            RennefenLogger.ReCreate();
            RennefenLogger.dirExtra = "test-logs-" + Guid.NewGuid().ToString("N");
            try
            {
                // The search text differs in case from DisplayName and covers only part of it, yet
                // it must match. ToString joins DisplayName and DisplayVersion with ", ", and
                // InstallLocation becomes ProgItem.InstallPath.
                var found = new RegistryProgInfo("программа курьер", RegistryProgInfo.UNINSTALL_KEY_PATH, false);
                RennefenLogger.ReCreate();
                Assert.False(File.Exists(RennefenLogger.getFullFileName()));
                Assert.Equal("Тестовая Программа Курьер, 1.2.3", found.ToString());
                Assert.Equal("/opt/courier", found.ProgItem.InstallPath);
                var list = new RegistryProgInfo().findList("Программа Курьер");
                Assert.Single(list);
                Assert.Equal("1.2.3", RegUtil.getHKLMvalue(key, "DisplayVersion"));
                // With the extra argument 0, the same search must leave DisplayName null.
                Assert.Null(new RegistryProgInfo("программа курьер", RegistryProgInfo.UNINSTALL_KEY_PATH, false, 0).DisplayName);
            }
            finally
            {
                RennefenLogger.ReCreate();
                // The folder only exists if something was logged.
                if (Directory.Exists(Path.Combine(Application.StartupPath, RennefenLogger.dirExtra)))
                    Directory.Delete(Path.Combine(Application.StartupPath, RennefenLogger.dirExtra), true);
                RennefenLogger.dirExtra = oldExtra;
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        /// <summary>
        /// Exposes the protected getSubItems to the test.
        /// </summary>
        class Mnx : MnxParser
        {
            public Mnx(string f) : base(f) { }
            public List<string> Sub(XmlNode n) { return getSubItems(n); }
        }

        [Fact]
        public void MnxPagesAndStyles()
        {
            string f = Path.Combine(dir, "a.mnx");
            // pages holds only the two Page elements, not the Styles. Page 1 has Text, Image,
            // Text, so getSubItems gives Text and Image once each. subTotal keeps growing across
            // calls: after page 2 it is Text, Image, Table.
            File.WriteAllText(f, "<mnx><Styles><Style id='1'/></Styles><Pages><Page n='1'><Text/><Image/><Text/></Page><Page n='2'><Table/></Page></Pages></mnx>");
            var m = new Mnx(f);
            Assert.Equal(2, m.pages.Count);
            Assert.Equal(new List<string> { "Text", "Image" }, m.Sub(m.pages[0]));
            m.Sub(m.pages[1]);
            Assert.Equal(new List<string> { "Text", "Image", "Table" }, m.subTotal);
        }
    }
}
