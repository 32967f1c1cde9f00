/*
 * Tests for the XSD parser, facet checks, schematron reading, the tree form and the validator.
 * Parser turns a schema into a map keyed by backslash paths, with attribute names prefixed by "@".
 * XsdNodeInfo.checkViaFacets returns null for a valid value and a message otherwise, using schema
 * facets, custom facet classes or a built-in base type name. Shared schema and sample files are
 * read from the Data folder next to the test assembly. Other schemas are written to temporary
 * files in Windows-1251 and deleted once parsed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using CommonLib.util;
using CommonLib.XSD;
using CommonLib.XSD.forms;
using Xunit;

namespace CommonLib.Tests
{
    public class XsdTests
    {
        internal static string Data(string name)
        {
            // Resolved against the base directory, so the Data files must be copied next to the
            // test assembly.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        static Parser Parse()
        {
            // Each call builds a new Parser with a fresh TreeView for it to fill.
            return new Parser(Data("report.xsd"), new TreeView());
        }

        [Fact]
        public void ParserMapsEveryElementAndAttribute()
        {
            Parser p = Parse();
            var map = p.getMap();
            // The expected keys include elements found through named types and attributes at every
            // level. On failure the message lists every key the parser produced.
            foreach (string key in new[] { @"Файл", @"Файл\@ИдФайл", @"Файл\Документ", @"Файл\Документ\@КНД",
                @"Файл\Документ\@Сумма", @"Файл\Документ\@Код", @"Файл\Документ\@Кол", @"Файл\Документ\@Дата",
                @"Файл\Документ\СвНП", @"Файл\Документ\СвНП\@ИННЮЛ", @"Файл\Документ\СвНП\@КПП",
                @"Файл\Документ\Примечание", @"Файл\Документ\Подписант", @"Файл\Документ\Подписант\@Фамилия",
                @"Файл\Документ\СвПред", @"Файл\Документ\СвПред\@НаимДок" })
                Assert.True(map.ContainsKey(key), key + "\n" + string.Join("\n", map.Keys));
            Assert.NotNull(p.getFreeTypeByName("СвНПТип"));
            Assert.NotNull(p.getFreeTypeByName("КНДТип"));
            // The text for the КПП attribute must include a length facet of 9. An element with no
            // simple value gives null.
            Assert.Contains("XmlSchemaLengthFacet 9", p.getDataByxpath(@"Файл\Документ\СвНП\@КПП"));
            Assert.Null(p.getDataByxpath(@"Файл\Документ"));
        }

        [Fact]
        public void ParserRootOfNamedType()
        {
            string fn = Path.GetTempFileName();
            File.WriteAllText(fn, @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:element name='Файл' type='ФайлТип'/>
  <xs:complexType name='ФайлТип'><xs:sequence><xs:element name='Документ' type='ДокТип'/></xs:sequence>
    <xs:attribute name='ИдФайл' type='xs:string'/></xs:complexType>
  <xs:complexType name='ДокТип'><xs:attribute name='КНД' type='xs:string'/></xs:complexType>
</xs:schema>", System.Text.Encoding.GetEncoding(1251));
            // The root's type is named, so its attribute and child come from ФайлТип and ДокТип.
            // Ordinal sorting gives a fixed order to compare against.
            var keys = new Parser(fn, new TreeView()).getMap().Keys.OrderBy(k => k, StringComparer.Ordinal);
            File.Delete(fn);
            Assert.Equal(new[] { @"Файл", @"Файл\@ИдФайл", @"Файл\Документ", @"Файл\Документ\@КНД" }, keys);
        }

        [Fact]
        public void ParserTakesRecursionGlobalAttributesAndUnknownTypes()
        {
            string fn = Path.GetTempFileName();
            File.WriteAllText(fn, @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:attribute name='Версия' type='xs:string'/>
  <xs:element name='Файл'><xs:complexType><xs:sequence>
    <xs:element ref='Ветка'/><xs:element name='Прочее' type='НетТакогоТипа'/>
  </xs:sequence></xs:complexType></xs:element>
  <xs:element name='Ветка'><xs:complexType><xs:sequence><xs:element ref='Ветка' minOccurs='0'/></xs:sequence>
    <xs:attribute name='Имя' type='xs:string'/></xs:complexType></xs:element>
</xs:schema>", System.Text.Encoding.GetEncoding(1251));
            // Ветка refers to itself, so parsing must finish rather than recurse forever. One
            // nested level must still be mapped, and an element of an undeclared type must still
            // get a key.
            var map = new Parser(fn, new TreeView()).getMap();
            File.Delete(fn);
            foreach (string key in new[] { @"Файл\Ветка\@Имя", @"Файл\Ветка\Ветка", @"Файл\Прочее" })
                Assert.True(map.ContainsKey(key), key + "\n" + string.Join("\n", map.Keys));
        }

        [Fact]
        public void CheckViaFacetsOfTheMap()
        {
            var map = Parse().getMap();
            // Every path is prefixed with Файл\Документ\.
            Func<string, string, string> check = (path, v) => map[@"Файл\Документ\" + path].checkViaFacets(v);
            Assert.Null(check("@КНД", "1151001"));
            Assert.StartsWith(XsdNodeInfo.NE_SOVPALO, check("@КНД", "1151002"));
            // An empty value gives the "required" message instead of a mismatch.
            Assert.Equal(XsdNodeInfo.REQ_TO_FILL, check("@КНД", ""));
            Assert.Null(check("СвНП\\@ИННЮЛ", "7707083893"));
            Assert.StartsWith("не совпало с паттернами", check("СвНП\\@ИННЮЛ", "0007083893"));
            // "-123.45" passes. "1234.56" fails on length, and "1000" on the 999.99 upper bound.
            Assert.Null(check("@Сумма", "-123.45"));
            Assert.Equal("Максимальная длина: 5", check("@Сумма", "1234.56"));
            Assert.Equal("Значение должно быть меньше или равно 999.99", check("@Сумма", "1000"));
            Assert.Null(check("@Код", "123"));
            Assert.StartsWith("не совпало с паттернами", check("@Код", "12a"));
            Assert.Null(check("@Кол", "5"));
            Assert.Equal("Значение должно быть меньше или равно 99", check("@Кол", "100"));
            // The lower bound of Кол is 1, so 0 gets the "from 1" message.
            Assert.Equal("Может принимать значение от 1 и больше", check("@Кол", "0"));
            Assert.Null(check("@Дата", "2026-12-13"));
            Assert.NotNull(check("@Дата", "13.12.2026"));
        }

        [Fact]
        public void StaticCheckViaFacetsCustomFacets()
        {
            // Each custom facet is checked alone, with no base type. InnUL rejects a 12-digit
            // number on length, and InnFLZero accepts twelve zeros but still checks other numbers.
            Func<XmlSchemaFacet, string, string> c = (f, v) => XsdNodeInfo.checkViaFacets(v, new System.Collections.Generic.List<XmlSchemaFacet> { f }, false, null);
            Assert.Null(c(new XmlSchemaFacetInn(), "7707083893"));
            Assert.Null(c(new XmlSchemaFacetInn(), "500100732259"));
            Assert.StartsWith("ИНН: ", c(new XmlSchemaFacetInn(), "7707083894"));
            Assert.Null(c(new XmlSchemaFacetInnUL(), "7707083893"));
            Assert.Equal("Должна быть длина: 10 знаков", c(new XmlSchemaFacetInnUL(), "500100732259"));
            Assert.Null(c(new XmlSchemaFacetInnFL(), "500100732259"));
            Assert.Null(c(new XmlSchemaFacetInnFLZero(), "000000000000"));
            Assert.StartsWith("ИНН: ", c(new XmlSchemaFacetInnFLZero(), "500100732258"));
            Assert.Null(c(new XmlSchemaFacetOgrn(), "1027700132195"));
            Assert.StartsWith("ОГРН(ИП): ", c(new XmlSchemaFacetOgrn(), "1027700132196"));
            Assert.Null(c(new XmlSchemaFacetOkpo(), "00032537"));
            Assert.Null(c(new XmlSchemaFacetSnils(), "112-233-445 95"));
            Assert.Null(c(new XmlSchemaFacetKpp(), "770701001"));
            Assert.Null(c(new XmlSchemaFacetKppPfr(), "770701001"));
            Assert.Equal("КПП: 5 и 6 разряды не должны содержать значение 50", c(new XmlSchemaFacetKpp50(), "770750001"));
            // Value "5.2" allows up to five digits before the point: "12345.67" passes and
            // "123456" fails.
            Assert.Null(c(new XmlSchemaFacetRosstatDecimal { Value = "5.2" }, "12345.67"));
            Assert.Equal("Целая часть числа не должна превышать длину 5", c(new XmlSchemaFacetRosstatDecimal { Value = "5.2" }, "123456"));
            Assert.Equal("Год не должен состоять из четырех нулей", c(new XmlSchemaFacetCustomYear(), "0000"));
            Assert.Equal("Значение не должно состоять из одних пробелов", c(new XmlSchemaFacetНепустаяСтрока(), "   "));
            Assert.Null(c(new XmlSchemaFacetНепустаяСтрока(), "a"));
            // Custom facet types are discovered by reflection, including one with a Cyrillic name.
            Assert.Contains(typeof(XmlSchemaFacetНепустаяСтрока), XsdNodeInfo.getCustomFacetsTypes());
        }

        [Fact]
        public void PatternMatchDoesNotSkipLaterFacets()
        {
            var facets = new System.Collections.Generic.List<XmlSchemaFacet> {
                new XmlSchemaPatternFacet { Value = "[0-9]+" }, new XmlSchemaMaxLengthFacet { Value = "3" } };
            // "123456" matches the pattern but must still fail max length 3, so a pattern match
            // does not end the checks.
            Assert.Equal("Максимальная длина: 3", XsdNodeInfo.checkViaFacets("123456", facets, false, null));
            Assert.Null(XsdNodeInfo.checkViaFacets("123", facets, false, null));
            facets = new System.Collections.Generic.List<XmlSchemaFacet> {
                new XmlSchemaPatternFacet { Value = "[0-9]{8}|[0-9]{10}" }, new XmlSchemaWhiteSpaceFacet { Value = "collapse" } };
            Assert.Null(XsdNodeInfo.checkViaFacets("1234567890", facets, false, null));
            // The pattern must match the whole value: 9 digits fail even though their first 8
            // would satisfy one alternative.
            Assert.StartsWith("не совпало с паттернами", XsdNodeInfo.checkViaFacets("123456789", facets, false, null));
            Assert.StartsWith("не совпало с паттернами", XsdNodeInfo.checkViaFacets("00032537x", facets, false, null));
        }

        [Fact]
        public void BuiltInBaseTypesHaveHandlers()
        {
            var none = new System.Collections.Generic.List<XmlSchemaFacet>();
            // With no facets, only the base type name decides. boolean takes "true" but not "да".
            // time takes a fractional second, date takes a zone suffix but not a dotted date, and
            // anySimpleType takes anything.
            Assert.Null(XsdNodeInfo.checkViaFacets("true", none, false, "boolean"));
            Assert.NotNull(XsdNodeInfo.checkViaFacets("да", none, false, "boolean"));
            Assert.Null(XsdNodeInfo.checkViaFacets("12:30:00", none, false, "time"));
            Assert.Null(XsdNodeInfo.checkViaFacets("12:30:00.5", none, false, "time"));
            Assert.Null(XsdNodeInfo.checkViaFacets("2024-04-25+03:00", none, false, "date"));
            Assert.Null(XsdNodeInfo.checkViaFacets("2024-04-25Z", none, false, "date"));
            Assert.Equal("Значение не соответствует типу date", XsdNodeInfo.checkViaFacets("25.04.2024", none, false, "date"));
            Assert.Null(XsdNodeInfo.checkViaFacets("что угодно", none, false, "anySimpleType"));

            // inclusive bounds of integerPositive, and of a value with no base type
            var bounds = new System.Collections.Generic.List<XmlSchemaFacet> { new XmlSchemaMinInclusiveFacet { Value = "2" }, new XmlSchemaMaxInclusiveFacet { Value = "10" } };
            // Both bounds are inclusive. With no base type the bounds still apply, so 1 gets the
            // lower-bound message.
            Assert.Null(XsdNodeInfo.checkViaFacets("5", bounds, false, "integerPositive"));
            Assert.Equal("Значение должно быть меньше или равно 10", XsdNodeInfo.checkViaFacets("11", bounds, false, "integerPositive"));
            Assert.Null(XsdNodeInfo.checkViaFacets("5", bounds, false, null));
            Assert.Equal("Может принимать значение от 2 и больше", XsdNodeInfo.checkViaFacets("1", bounds, false, null));
        }

        [Fact]
        public void SchematronOfTheDocumentNode()
        {
            Parser p = Parse();
            var nodes = p.getNodesWithSchematron();
            // Exactly one node of report.xsd must carry schematron, with one rule whose test is
            // "@Сумма >= 0".
            XsdNodeInfo ni = Assert.Single(nodes);
            Assert.Equal(1, ni.CountSchematron);
            SchematronInfo si = ni.getSchemaList()[0];
            Assert.Equal(new[] { "@Сумма >= 0" }, si.getTestsList());
        }

        [Fact]
        public void XsdTreeFormGivesFacetsOfTheSelectedNode()
        {
            using (var f = new XsdTreeForm(Data("report.xsd")))
            {
                var tv = (TreeView)f.Controls[0];
                TreeNode doc = tv.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Документ");
                f.SelectedNode = doc.Nodes.Cast<TreeNode>().First(n => n.Text == "КНД");
                // XsdNodeInfo is built from the node selected in the form, here the КНД attribute,
                // which has three facets. "1151006" passes, unlike "1151002" in
                // CheckViaFacetsOfTheMap.
                var ni = new XsdNodeInfo(f);
                Assert.Equal(3, ni.getFacetsList().Count);
                Assert.Null(ni.checkViaFacets("1151006"));
            }
        }

        [Fact]
        public void XmlValidatorReportsRealErrors()
        {
            var ok = new XMLValidator(Data("report-good.xml"), Data("report.xsd"));
            ok.Validate();
            // The good file must give no errors and the "no errors" text. The bad file must give
            // exactly two, one of them naming КНД.
            Assert.Equal(0, ok.CountErrors);
            Assert.Equal("Ошибок нет", ok.getErrorText());
            var bad = new XMLValidator(Data("report-bad.xml"), Data("report.xsd"));
            bad.Validate();
            Assert.Equal(2, bad.CountErrors);
            Assert.Contains("КНД", bad.ErrorMessage);
        }
    }
}
