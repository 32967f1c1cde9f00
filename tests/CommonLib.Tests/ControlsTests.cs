/*
 * xUnit tests that drive the library's WinForms controls. Most host a control in a shown form,
 * find its children by name, and call non-public handlers through reflection when no real user
 * input is available. They then check the resulting text, selection, files or pixels. Dialogs the
 * code opens are dismissed by ModalCloser, and the tests inspect the text it collects. Tests that
 * touch shared state restore it afterwards: settings.xml under the startup path, recent.xml beside
 * the assembly, temporary files and the static RtfLogger.rtf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommonLib.components;
using CommonLib.components.excel;
using CommonLib.SQL;
using CommonLib.util;
using CommonLib.util.recent;
using Xunit;

namespace CommonLib.Tests
{
    public class ControlsTests
    {
        static T Find<T>(Control c, string name) where T : Control
        {
            // Controls.Find searches the whole subtree. A missing name throws on [0], and a
            // control of another type throws on the cast.
            return (T)c.Controls.Find(name, true)[0];
        }

        static void Raise(object o, string handler, EventArgs e)
        {
            // The handler is looked up by name and called with the object itself as sender.
            // GetMethod gives null for an unknown name, so a typo fails with
            // NullReferenceException.
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                .Invoke(o, new object[] { o, e });
        }

        static Form Host(Control c)
        {
            // Showing the form and pumping messages once creates the control's handle and lays it
            // out before the test reads it. Disposing the returned form also disposes the hosted
            // control.
            var f = new Form { Width = 700, Height = 500 };
            c.Dock = DockStyle.Fill;
            f.Controls.Add(c);
            f.Show();
            Application.DoEvents();
            return f;
        }

        [Fact]
        public void ConnectionPanelBuildsChecksSavesAndLoads()
        {
            var p = new dbConnectionPanel();
            using (Host(p))
            {
                p.Host = "127.0.0.1,1"; p.Login = "sa"; p.Password = "pw"; p.Taxcode = "7707";
                Find<Button>(p, "btnMakeConStr").PerformClick();
                // Port 1 on loopback is used, so the later connection check is expected to fail.
                // The expected string shows the format: host, login and password as given, and the
                // catalog as imns followed by the tax code.
                Assert.Equal("data source=127.0.0.1,1; user id=sa; password=pw; initial catalog=imns7707;", p.ConnectionString);
                p.BaseType = TypeOfBase.SOED;
                Find<Button>(p, "btnMakeConStr").PerformClick();
                // Switching the base type to SOED is expected to change only the catalog, to
                // PostServer.
                Assert.EndsWith("initial catalog=PostServer;", p.ConnectionString);

                using (var closer = new ModalCloser())
                {
                    Find<Button>(p, "btnCheckConnection").PerformClick();
                    // The test expects the failure message in the text that ModalCloser collected
                    // from the dialog.
                    Assert.Contains("Не удалось установить соединение с БД", closer.All);
                }

                // A null EventArgs is passed. The test expects an integrated-security string whose
                // catalog stays PostServer.
                Raise(p, "linkLabel1_LinkClicked", null);
                Assert.Contains("Integrated Security=SSPI", p.ConnectionString);
                Assert.EndsWith("Initial Catalog=PostServer", p.ConnectionString);

                string settings = Path.Combine(Application.StartupPath, "settings.xml");
                p.Save();
                // The saved settings are expected not to hold the password as a plain quoted
                // attribute value.
                Assert.DoesNotContain("\"pw\"", File.ReadAllText(settings));
                var q = new dbConnectionPanel();
                q.Load();
                // The file is deleted before the assertions, so a failing assertion does not leave
                // it behind for other tests.
                File.Delete(settings);
                // Expected order of the pipe-joined fields: host|login|password|taxcode.
                // SetPropsFromTrickyString below reads them in the same order.
                Assert.Equal("127.0.0.1,1|sa|pw|7707", q.GetTrickyPropsString());
                q.SetPropsFromTrickyString("h|l|p|1");
                Assert.Equal("h", q.Host);
                Assert.Equal("1", q.Taxcode);
            }
        }

        [Fact]
        public void ConnectionPanelExAndSimple()
        {
            var ex = new dbConnectionPanelEx { Host = "srv", Login = "u", Password = "p" };
            Find<TextBox>(ex, "tbSOEDdbName").Text = "  Mail ";
            // The base name is expected trimmed of surrounding spaces: "  Mail " gives Mail.
            Assert.Equal("Mail", ex.GetBaseName());
            // GetCustomConnString is expected to replace only the catalog and keep the panel's
            // host, login and password.
            Assert.Equal("data source=srv; user id=u; password=p; initial catalog=Other;", ex.GetCustomConnString("Other"));

            var s = new dbConnectionPanelSimple();
            using (Host(s))
            {
                s.BaseName = "Base1";
                s.Host = "srv";
                // With no login or password set, both parts stay empty in the string.
                Assert.Equal("data source=srv; user id=; password=; initial catalog=Base1;", s.ConnectionString);
                s.setButtEnable(true);
                Assert.True(Find<Button>(s, "btnCheckConnection").Enabled);
                s.setButtEnable(false);
                Assert.False(Find<Button>(s, "btnCheckConnection").Enabled);
            }
        }

        [Fact]
        public void ConnectionStringsFromConfig()
        {
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string conf = Path.Combine(dir, "settings.xml");
            Directory.CreateDirectory(dir);
            File.WriteAllText(conf, "<settings><ProductInfo name='Курьер'/><DataBase ConnectionString='Data Source=x.sdf'/></settings>");
            bool sql;
            Assert.Equal("Data Source=x.sdf", COHelper.getConnString(out sql, conf));
            // A DataBase entry with no DBProvider is expected to mean not SQL. The product name is
            // read from ProductInfo in the same call.
            Assert.False(sql);
            Assert.Equal("Курьер", COHelper.productName);

            File.WriteAllText(conf, "<settings><DataBase ConnectionString='Data Source=a;Initial Catalog=b'/><DataBase ConnectionString='Data Source=c' DBProvider='SQL'/></settings>");
            string cs;
            // With two DataBase entries a choice form opens. The callback picks the second row and
            // presses the form's accept button.
            using (new ModalCloser(f =>
            {
                var list = Find<ListBox>(f, "listBox1");
                list.SelectedIndex = 1;
                f.AcceptButton.PerformClick();
                return true;
            }))
                cs = COHelper.getConnString(out sql, conf);
            Assert.Equal("Data Source=c", cs);
            // The chosen entry carries DBProvider='SQL', so the sql flag is expected to be true.
            Assert.True(sql);

            Directory.CreateDirectory(Path.Combine(dir, "config"));
            File.WriteAllText(Path.Combine(dir, "config", "settings.xml"), "<settings><DataBase ConnectionString='Data Source=y.sdf'/></settings>");
            // The folder overload is expected to read config\settings.xml under the given folder.
            Assert.Equal("Data Source=y.sdf", COHelper.getConnString(dir, out sql));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ListViewSortsByTypeAndMarksHeader()
        {
            var lv = new ListViewSort();
            // The using covers the whole Culture.Run call, which runs with ru-RU so that
            // dd.MM.yyyy dates parse.
            using (Host(lv))
            Culture.Run("ru-RU", () =>
            {
                lv.Columns.Add("Номер"); lv.Columns.Add("Имя"); lv.Columns.Add("Дата");
                lv.Items.Add(new ListViewItem(new[] { "10", "б", "05.01.2026" }));
                lv.Items.Add(new ListViewItem(new[] { "9", "а", "31.12.2025" }));
                lv.Items.Add(new ListViewItem(new[] { "100", "в", "01.02.2026" }));
                // Column 0 is compared as integers, so the order is 9, 10, 100 rather than the
                // string order 10, 100, 9.
                lv.setSpecialColumns("0=int,2=date");
                lv.SortAtStart(0, SortOrder.Ascending);
                lv.Sort();
                Assert.Equal(new[] { "9", "10", "100" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
                // The sorted column's header is expected to gain an up arrow (U+2191).
                Assert.EndsWith("\u2191", lv.Columns[0].Text);

                // The first click on the date column sorts ascending: 31.12.2025 (9), 05.01.2026
                // (10), 01.02.2026 (100). This happens to match the numeric order.
                Raise(lv, "ListViewSort_ColumnClick", new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "9", "10", "100" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
                // A second click on the same column reverses the order. The arrow becomes U+2193
                // on that header and is removed from column 0.
                Raise(lv, "ListViewSort_ColumnClick", new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "100", "10", "9" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.EndsWith("\u2193", lv.Columns[2].Text);
                Assert.Equal("Номер", lv.Columns[0].Text);

                // equal items compare as 0, so a List sort with the comparer does not throw
                var cmp = new ListViewSort.ListViewItemComparer(0, SortOrder.Ascending, new Dictionary<int, string> { { 0, "int" } });
                var same = lv.Items[0];
                Assert.Equal(0, cmp.Compare(same, same));
                // i % 3 gives only three distinct texts across 50 items, so the sort meets many
                // equal pairs.
                var items = Enumerable.Range(0, 50).Select(i => new ListViewItem((i % 3).ToString())).ToList();
                items.Sort((a, b) => cmp.Compare(a, b));
            });
        }

        [Fact]
        public void ProgressAndLogFromWorkerThread()
        {
            var pb = new ProgressBarThreaded();
            var rtb = new RichTextBoxThreaded();
            var log = new RichTextBox();
            var ext = new ProgressBarExt();
            var panel = new Panel();
            panel.Controls.AddRange(new Control[] { pb, rtb, log, ext });
            using (Host(panel))
            {
                // Log output goes to the hosted box only while this static field points at it.
                RtfLogger.rtf = log;
                var t = new Thread(() =>
                {
                    // The test expects each argument divided by 100: 1000 becomes 10, 250000
                    // becomes 2500 and 50000 becomes 500.
                    pb.ProgressThroughInvoke(1000, 250000, 50000);
                    rtb.PrintThroughInvoke("строка 1");
                    RtfLogger.LogOut("журнал");
                });
                t.Start();
                // Pumping messages, instead of a plain Join, lets the UI thread handle any work
                // the worker passes to it while it waits.
                while (t.IsAlive) { Application.DoEvents(); Thread.Sleep(10); }
                // Cleared before the asserts, so the static logger no longer refers to a control
                // that the using block disposes.
                RtfLogger.rtf = null;
                Assert.Equal(10, pb.Minimum);
                Assert.Equal(2500, pb.Maximum);
                Assert.Equal(500, pb.Value);
                Assert.Contains("строка 1", rtb.Text);
                Assert.Equal("журнал\n", log.Text);

                ext.setProgress(10, 9);
                ext.inc(); ext.inc();
                // Two increments after setProgress(10, 9) are expected to end at 10, not 11.
                Assert.Equal(10, ext.Value);
                ext.reset();
                Assert.Equal(0, ext.Value);
            }
        }

        [Fact]
        public void ButtonRestorerPresets()
        {
            var form = new Form();
            var tb = new TextBox { Name = "tbName", Text = "Иванов" };
            var cb = new CheckBox { Name = "cbFlag", Text = "флаг", Checked = true };
            form.Controls.Add(tb); form.Controls.Add(cb);
            var br = new ButtonRestorer { FilenameFull = Path.GetTempFileName() };
            // GetTempFileName creates an empty file. Deleting it makes Save start without a file.
            File.Delete(br.FilenameFull);
            br.Save("Первый", form);
            // a damaged file leaves the presets held so far
            var damaged = new ButtonRestorer { FilenameFull = Path.GetTempFileName() };
            File.WriteAllText(damaged.FilenameFull, "<root><node");
            damaged.Reload();
            damaged.Save("Второй", form);
            // The new preset is expected first in the drop-down.
            Assert.Equal("Второй", damaged.DropDownItems[0].Text);
            File.Delete(damaged.FilenameFull);
            var again = new ButtonRestorer { FilenameFull = br.FilenameFull };
            again.Reload();
            // A fresh restorer on the first file is expected to reload the preset saved there.
            Assert.Equal("Первый", again.DropDownItems[0].Text);
            tb.Text = ""; cb.Checked = false;
            string got = null;
            again.OnControlUpdate += s => got = s;
            // Clearing the controls first means the restored values can only come from the preset.
            // Clicking the item is expected to pass the saved data to OnControlUpdate.
            again.DropDownItems[0].PerformClick();
            // The test expects null from setControlsValuesFromBase64xml, with both controls back
            // at their saved values.
            Assert.Null(CommonUtils.setControlsValuesFromBase64xml(form, got));
            Assert.Equal("Иванов", tb.Text);
            Assert.True(cb.Checked);
            File.Delete(br.FilenameFull);
        }

        [Fact]
        public void HyperLabelHoverRaisesCallerHandlers()
        {
            var hl = new HyperLabel { Text = "Ссылка" };
            using (Host(hl))
            {
                int entered = 0, left = 0;
                hl.MouseEnter += (s, e) => entered++;
                hl.MouseLeave += (s, e) => left++;
                // The protected overrides are called through reflection because no real pointer
                // enters the control.
                typeof(HyperLabel).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hl, new object[] { EventArgs.Empty });
                Assert.True(hl.Font.Underline);
                typeof(HyperLabel).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hl, new object[] { EventArgs.Empty });
                // One call to each subscriber shows the overrides still raise MouseEnter and
                // MouseLeave to callers.
                Assert.Equal(1, entered);
                Assert.Equal(1, left);
                hl.SetActivity(true);
                // SetActivity(true) is expected to set the background to ActiveColor.
                Assert.Equal(hl.ActiveColor, hl.BackColor);
                Assert.True(hl.GetTextWidth() > 10);
            }
        }

        [Fact]
        public void BarcodeShowsEan8()
        {
            var b = new Barcode();
            b.Code = "12345670";
            var img = (Bitmap)Find<PictureBox>(b, "pictureBox1").Image;
            // EAN-8 is 67 modules wide. This offset centres them in the image, the same way
            // BarcodeEAN8.Encode computes its left margin.
            int left = (img.Width - 67) / 2;
            // 101 guard, digit 1 in set L (0011001), ..., centre 01010, digit 5 in set R (1001110)
            string modules = "";
            // Sampling the middle row reads each module. A dark pixel (red channel below 128) is a
            // bar.
            for (int i = 0; i < 67; i++) modules += img.GetPixel(left + i, img.Height / 2).R < 128 ? '1' : '0';
            Assert.Equal("101" + "0011001" + "0010011" + "0111101" + "0100011" + "01010" +
                "1001110" + "1010000" + "1000100" + "1110010" + "101", modules);
            // The corner lies in the left margin and is expected to be background white.
            Assert.Equal(Color.White.ToArgb(), img.GetPixel(0, 0).ToArgb());
            // A code that is not 8 digits is expected to throw, as getModules does for any other
            // length.
            Assert.Throws<ArgumentException>(() => b.Code = "1234");
        }

        [Fact]
        public void RecentFilesMenuAndList()
        {
            var menu = new ToolStripMenuItem("Файл");
            menu.DropDownItems.Add("Выход");
            var rm = new RecentManager(menu);
            rm.addPathAndMenu("/tmp/a.xml");
            // The pause separates the two additions in time. The expected order is newest first.
            Thread.Sleep(20);
            rm.addPathAndMenu("/tmp/b.xml");
            // After the paths come a separator, with empty text, and then the menu's original
            // items.
            Assert.Equal(new[] { "/tmp/b.xml", "/tmp/a.xml", "", "Выход" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            string clicked = null;
            rm.click += s => clicked = s;
            menu.DropDownItems[1].PerformClick();
            Assert.Equal("/tmp/a.xml", clicked);
            string f = Path.GetTempFileName();
            rm.save(f);
            var menu2 = new ToolStripMenuItem("Файл");
            menu2.DropDownItems.Add("Выход");
            new RecentManager(menu2).load(f);
            // Two loaded paths, the separator and Выход make four items.
            Assert.Equal(4, menu2.DropDownItems.Count);
            File.Delete(f);

            var g = new RecentManagerGeneric();
            g.addAndSave("/tmp/x.sps");
            Thread.Sleep(20);
            g.addAndSave("/tmp/y.sps");
            var g2 = new RecentManagerGeneric();
            g2.load();
            Assert.Equal("/tmp/y.sps", g2.getLastPath);
            // addAndSave is expected to write recent.xml beside the assembly, so it is removed
            // here.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recent.xml"));
        }

        class NameProfiler : Profiler
        {
            public NameProfiler(string f, ToolStripSplitButton b) : base(f, b) { }
            /// <summary>
            /// Each profile keeps its data as the value attribute of its node, and getData reads it
            /// back.
            /// </summary>
            protected override void processNewNode(XmlNode node, object o) { XmlUtils.SetAttr(node, "value", (string)o, true); }
            protected override object getData(XmlNode profileNode) { return XmlUtils.ReadAttr(profileNode, "value"); }
        }

        [Fact]
        public void ProfilesInSplitButton()
        {
            string f = Path.GetTempFileName();
            File.Delete(f);
            var button = new ToolStripSplitButton();
            var p = new NameProfiler(f, button);
            p.addData("Профиль 1", "значение");
            Assert.True(p.checkIsProfileNameExists("Профиль 1"));
            Assert.False(p.checkIsProfileNameExists("Профиль 2"));
            object got = null;
            var p2 = new NameProfiler(f, button);
            p2.handler += (o, e) => got = o;
            // A second profiler on the same file and button is expected to fill the drop-down from
            // the file.
            Assert.Equal("Профиль 1", button.DropDownItems[0].Text);
            button.DropDownItems[0].PerformClick();
            // Clicking the item is expected to pass the stored data to handler.
            Assert.Equal("значение", got);
            File.Delete(f);
        }

        [Fact]
        public void ClonerAndListBoxRestorer()
        {
            var src = new Panel();
            var inner = new GroupBox { Name = "gb", Text = "Группа", Left = 5 };
            inner.Controls.Add(new TextBox { Name = "tb", Text = "текст", Width = 123 });
            src.Controls.Add(inner);
            src.Controls.Add(new NumericUpDown { Name = "nud" });
            var dest = new Panel();
            new ControlCloner().copy(src, dest);
            // The copy is expected to have as many children as a new NumericUpDown, so its
            // built-in parts are not cloned a second time.
            Assert.Equal(new NumericUpDown().Controls.Count, Find<NumericUpDown>(dest, "nud").Controls.Count);
            var tb = Find<TextBox>(dest, "tb");
            Assert.Equal("текст", tb.Text);
            // Nested children are expected to be copied with their text and size.
            Assert.Equal(123, tb.Width);
            Assert.Equal("Группа", Find<GroupBox>(dest, "gb").Text);

            var lb = new ListBox();
            using (Host(lb))
            {
                lb.Items.AddRange(new object[] { "a", "b", "c" });
                lb.SelectedIndex = 1;
                ListBoxRestorer.save(lb);
                lb.Items.Clear();
                lb.Items.AddRange(new object[] { "a", "b", "c", "d" });
                // After the items are replaced by a longer list, the saved selection is expected
                // at the same index.
                ListBoxRestorer.restore(lb);
                Assert.Equal(1, lb.SelectedIndex);
            }
        }

        [Fact]
        public void TextWindowClosedByTest()
        {
            using (var closer = new ModalCloser())
            {
                CommonUtils.showTextInWindow("Текст для просмотра", "Заголовок");
                // The test expects the window's entry to be collected as caption|text.
                Assert.Contains("Заголовок|Текст для просмотра", closer.All);
            }
        }

        [Fact]
        public void ExcelGridDrawsLines()
        {
            var g = new ExcelGrid { Width = 300, Height = 120 };
            using (var bmp = new Bitmap(300, 120))
            {
                g.DrawToBitmap(bmp, new Rectangle(0, 0, 300, 120));
                // Points expected on grid lines have a full blue channel.
                Assert.Equal(255, bmp.GetPixel(50, 10).B);
                Assert.Equal(255, bmp.GetPixel(180, 10).B);
                Assert.Equal(255, bmp.GetPixel(10, 20).B);
                // (60,10), between the lines, is expected not to be pure blue.
                Assert.NotEqual(Color.Blue.ToArgb(), bmp.GetPixel(60, 10).ToArgb());
            }
        }

        [Fact]
        public void TellFromWorkerThread()
        {
            using (var closer = new ModalCloser())
            {
                var t = new Thread(() => Dialog.Tell("Из потока", false));
                t.Start();
                // The ten-second limit turns a dialog that never closes into a failure instead of
                // a hang.
                Assert.True(t.Join(10000));
                Assert.Contains("Из потока", closer.All);
            }
        }
    }
}
