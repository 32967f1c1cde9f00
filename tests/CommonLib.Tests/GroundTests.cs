/*
 * Checks small utilities: the search for a free file name, loading of embedded resources, MultiTag
 * lookup by path, and the KPP code check. Each test stands alone and needs no shared state.
 */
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
        public void FindFreeNameGivesFirstFreeNumber()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "log-backup-2026-12-13.log");
            // A path that does not exist yet is returned unchanged.
            Assert.Equal(path, FileUtils.findFreeName(path));
            // Once the name and the name with counter 1 are both taken, findFreeName appends the
            // first free counter right after the stem, before the extension, so the answer ends in
            // 2.
            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(dir, "log-backup-2026-12-131.log"), "");
            Assert.Equal(Path.Combine(dir, "log-backup-2026-12-132.log"), FileUtils.findFreeName(path));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ResourcesLoad()
        {
            // Carriage returns are stripped, so the check holds whichever line endings the
            // embedded script has.
            Assert.StartsWith("/*!\n * jQuery JavaScript Library v1.8.2", CommonUtils.getJquery().Replace("\r", ""));
            // ListViewSort loads its three small images when it is constructed.
            using (var lv = new ListViewSort())
                Assert.Equal(3, lv.SmallImageList.Images.Count);
        }

        [Fact]
        public void MultiTagContainsGivesCountOfThePath()
        {
            var tags = new[] { new MultiTag { Path = @"Файл\Документ", Count = 3 }, new MultiTag { Path = @"Файл\Свед", Count = 2 } };
            // Contains returns the Count of the tag whose Path matches, or 0 when none does.
            Assert.Equal(3, MultiTag.Contains(@"Файл\Документ", tags));
            Assert.Equal(0, MultiTag.Contains(@"Файл\Нет", tags));
        }

        [Fact]
        public void KppCheck()
        {
            // check returns null for a valid code and an error text otherwise, and length is
            // tested first. Upper-case letters pass in the fifth and sixth places, while a
            // lower-case letter there or a letter in the third place is rejected.
            Assert.Null(XmlSchemaFacetKpp.check("7707AB001"));
            Assert.Null(XmlSchemaFacetKpp.check("770701001"));
            Assert.Equal("Должна быть длина 9 знаков", XmlSchemaFacetKpp.check("77070100"));
            Assert.NotNull(XmlSchemaFacetKpp.check("7707ab001"));
            Assert.NotNull(XmlSchemaFacetKpp.check("77A701001"));
        }

    }
}
