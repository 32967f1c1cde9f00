using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CommonLib.XSD;
using CommonLib.components;
using CommonLib.util;
using Xunit;

namespace CommonLib.Tests
{
    public class GroundTests
    {
        [Fact]
        public void DialogTellShowsMessageAndIsClosedByTest()
        {
            using (var closer = new ModalCloser())
            {
                Dialog.Tell("Проверка сообщения", false);
                Assert.Contains("Проверка сообщения", closer.All);
            }
        }

        [Fact]
        public void FindFreeNameGivesFirstFreeNumber()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "log-backup-2026-12-13.log");
            Assert.Equal(path, FileUtils.findFreeName(path));
            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(dir, "log-backup-2026-12-131.log"), "");
            Assert.Equal(Path.Combine(dir, "log-backup-2026-12-132.log"), FileUtils.findFreeName(path));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ResourcesLoad()
        {
            Assert.StartsWith("/*!\n * jQuery JavaScript Library v1.8.2", CommonUtils.getJquery().Replace("\r", ""));
            using (var lv = new ListViewSort())
                Assert.Equal(3, lv.SmallImageList.Images.Count);
        }

        [Fact]
        public void MultiTagContainsGivesCountOfThePath()
        {
            var tags = new[] { new MultiTag { Path = @"Файл\Документ", Count = 3 }, new MultiTag { Path = @"Файл\Свед", Count = 2 } };
            Assert.Equal(3, MultiTag.Contains(@"Файл\Документ", tags));
            Assert.Equal(0, MultiTag.Contains(@"Файл\Нет", tags));
        }

        [Fact]
        public void KppCheck()
        {
            Assert.Null(XmlSchemaFacetKpp.check("7707AB001"));
            Assert.Null(XmlSchemaFacetKpp.check("770701001"));
            Assert.Equal("Должна быть длина 9 знаков", XmlSchemaFacetKpp.check("77070100"));
            Assert.NotNull(XmlSchemaFacetKpp.check("7707ab001"));
            Assert.NotNull(XmlSchemaFacetKpp.check("77A701001"));
        }

        [Fact]
        public void GenericDialogFormButtons()
        {
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml("<r><DataBase ConnectionString='Data Source=a'/><DataBase ConnectionString=' '/></r>");
            using (var f = new CommonLib.SQL.FormSelectConnStr(xml.SelectNodes("//DataBase")))
            {
                DialogResult res = DialogResult.None;
                using (new ModalCloser(form =>
                {
                    var list = (ListBox)form.Controls.Find("listBox1", true)[0];
                    Assert.Single(list.Items);
                    list.SelectedIndex = 0;
                    form.AcceptButton.PerformClick();
                    return true;
                }))
                    res = f.ShowDialog();
                Assert.Equal(DialogResult.OK, res);
                Assert.Equal("Data Source=a", f.CurrNode.Attributes["ConnectionString"].Value);
                Assert.Equal(DialogResult.Cancel, ((Button)f.CancelButton).DialogResult);
            }
        }
    }
}
