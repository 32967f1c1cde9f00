/*
 * Wraps one object from the System.Xml.Schema model, kept in tag, and checks string values against
 * its simple-type restriction. The constructor finds the restriction of a simple type, an
 * attribute's type or an element's simple type, copies its facets into listFacets, and reads
 * SchematronInfo entries from the appinfo of the node's annotation or, failing that, its parent's.
 * setMoreRestriction must run after construction to put the facets of a user-defined base type in
 * front of the node's own. checkViaFacets then runs the empty check, the built-in base type check
 * and each facet in list order, returning the first message or null when the value passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using CommonLib.XSD.forms;
using System.Windows.Forms;
using System.Xml;
using CommonLib.util;
using System.Text.RegularExpressions;

namespace CommonLib.XSD {
    /// <summary>
    /// Информация по одному узлу XSD
    /// </summary>
    public class XsdNodeInfo {
        /// <summary>
        /// ссылка на простой элемент, такая, как fssnilstring = [string] + xsi:nil
        /// При этом он артибут обязательный однако строка может быть пустая
        /// </summary>
        public const string BASE_TYPE_STRING_FSS = "fssnilstring";
        /// <summary>
        /// string
        /// </summary>
        public const string BASE_TYPE_STRING = "string";
        /// <summary>
        /// decimal
        /// </summary>
        public const string BASE_TYPE_DECIMAL = "decimal";
        /// <summary>
        /// integer
        /// </summary>
        public const string BASE_TYPE_INTEGER = "integer";
        /// <summary>
        /// integerPositive
        /// </summary>
        public const string BASE_TYPE_INTEGER_POSITIVE = "integerPositive";
        /// <summary>
        /// positiveInteger
        /// </summary>
        public const string BASE_TYPE_POSITIVE_INTEGER = "positiveInteger";
        /// <summary>
        /// normalizedString
        /// </summary>
        public const string BASE_TYPE_NORMALIZED_STRING = "normalizedString";
        /// <summary>
        /// gYear
        /// </summary>
        public const string BASE_TYPE_gYear = "gYear";

        /// <summary>
        /// &quot;Ведущие нули не допускаются&quot;
        /// </summary>
        public const string VEDUSHIE_NULI = "Ведущие нули не допускаются";
        /// <summary>
        /// Значение должно быть вещественным числом
        /// </summary>
        private const string MAKE_IT_REAL = "Значение должно быть вещественным числом";

        /// <summary>
        /// обязательно к заполнению
        /// </summary>
        public const string REQ_TO_FILL = "обязательно к заполнению";

        /// <summary>
        /// не совпало со значением из списка
        /// </summary>
        public const string NE_SOVPALO = "не совпало со значением из списка";

        /// <summary>
        /// Starts as the runtime type name of the wrapped object and is replaced only by the
        /// (object, string) constructor.
        /// </summary>
        private string name;

        /// <summary>
        /// Аннотация узла
        /// </summary>
        private XmlSchemaAnnotation Annotation;

        /// <summary>
        /// Wraps the form's selected tree node, so the form must have a selection. It then pulls in
        /// base type facets through the form's parser, giving a node ready for checkViaFacets.
        /// </summary>
        public XsdNodeInfo(XsdTreeForm f1)
            : this(f1.SelectedNode.Tag) {
            setMoreRestriction(f1.getParser());
        }

        /// <summary>
        /// Same as the form constructor but with an explicit parser. Callers that use the
        /// single-argument or named constructor must call setMoreRestriction themselves if they
        /// want base type facets.
        /// </summary>
        public XsdNodeInfo(object o, Parser p)
            : this(o) {
            setMoreRestriction(p);
        }

        /// <summary>
        /// Base type names that setMoreRestriction and checkByBaseType match by local name alone.
        /// BaseType also requires the XML Schema namespace before stopping on one of these names.
        /// </summary>
        static List<String> listStd = new List<string>() {
            "gYear","string","decimal","integer","normalizedString","integerPositive",
            "positiveInteger","boolean","date","time","anySimpleType","positiveInteger",
            "fssnilstring"
        };

        /// <summary>
        /// Адрес пространства имен XML Schema
        /// </summary>
        public static string ShemaUrl = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// The restriction found by the constructor. It stays null for complex types, for list or
        /// union content and for tags that are not schema objects, and listFacets is created only
        /// when it is set.
        /// </summary>
        XmlSchemaSimpleTypeRestriction restriction = null;
        /// <summary>
        /// Список фасетов узла
        /// </summary>
        protected List<XmlSchemaFacet> listFacets = null;

        /// <summary>
        /// Список найденных схематронов
        /// </summary>
        private List<SchematronInfo> listSchInfo = new List<SchematronInfo>();

        /// <summary>
        /// Each later test reads tag, so it is assigned first. The restriction checks run in order,
        /// and a later match overwrites an earlier one.
        /// </summary>
        public XsdNodeInfo(object o) {
            // For example an attribute gives "XmlSchemaAttribute" until a name is supplied.
            name = o.GetType().Name;
            tag = o;
            if (tag is XmlSchemaAnnotated) {
                // A simple type tag gives its own restriction. List or union content leaves
                // restriction null.
                if (tag is XmlSchemaSimpleType) {
                    if ((tag as XmlSchemaSimpleType).Content is XmlSchemaSimpleTypeRestriction) {
                        restriction = (tag as XmlSchemaSimpleType).Content as XmlSchemaSimpleTypeRestriction;
                    }
                }
                // AttributeSchemaType and ElementSchemaType are post-compilation properties, so
                // these branches depend on the tag coming from a compiled schema set.
                if (isAttrib) {
                    XmlSchemaAttribute attrib = (tag as XmlSchemaAttribute);
                    // If the attribute's type has list or union content, the cast yields null and
                    // the node has no facets.
                    restriction = attrib.AttributeSchemaType.Content as XmlSchemaSimpleTypeRestriction;
                }
                // Only elements whose resolved type is simple get a restriction; elements of
                // complex type keep whatever the earlier branches set.
                if (tag is XmlSchemaElement && (tag as XmlSchemaElement).ElementSchemaType is XmlSchemaSimpleType) {
                    restriction = ((tag as XmlSchemaElement).ElementSchemaType as XmlSchemaSimpleType).Content as XmlSchemaSimpleTypeRestriction;
                }
                // listFacets begins as the node's own facets. setMoreRestriction later inserts the
                // base type facets at index 0.
                if (restriction != null) {
                    listFacets = new List<XmlSchemaFacet>();
                    List<XmlSchemaFacet> listFRestr = getFacetsReal();
                    listFacets.AddRange(listFRestr);
                }
            }
            // Annotation must be set before getAppItems runs, because getAnnotItems1 reads this
            // field.
            Annotation = getAnnot1();
            // Every markup node under every appinfo becomes a SchematronInfo, and only those
            // reporting Good are kept, so non-matching markup is dropped silently.
            List<XmlSchemaAppInfo> listApp = getAppItems();
            if (listApp.Count > 0) {                
                foreach (XmlSchemaAppInfo app in listApp) {
                    foreach (XmlNode n in app.Markup) {
                        SchematronInfo schIn = new SchematronInfo(n);
                        if (schIn.Good) listSchInfo.Add(schIn);
                    }
                }
            }
        }

        /// <summary>
        /// Builds facet objects from the raw XML of a restriction element, keeping document order
        /// and skipping comments and text. Names are matched by suffix with a colon, so any prefix
        /// works but unprefixed names are not matched. Other facet kinds such as minInclusive or
        /// whiteSpace are not collected.
        /// </summary>
        private static List<XmlSchemaFacet> getFromRestr(XmlNode nRestr) {
            List<XmlSchemaFacet> listFInx = new List<XmlSchemaFacet>();
            foreach (XmlNode enumx in nRestr.ChildNodes) {
                if (enumx.NodeType != XmlNodeType.Element) continue;
                if (enumx.Name.EndsWith(":fractionDigits")) {
                    XmlSchemaFractionDigitsFacet xsdf = new XmlSchemaFractionDigitsFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                } else if (enumx.Name.EndsWith(":totalDigits")) {
                    XmlSchemaTotalDigitsFacet xsdf = new XmlSchemaTotalDigitsFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                } else if (enumx.Name.EndsWith(":pattern")) {
                    XmlSchemaPatternFacet xsdf = new XmlSchemaPatternFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                } else if (enumx.Name.EndsWith(":enumeration")) {
                    XmlSchemaEnumerationFacet xsdf = new XmlSchemaEnumerationFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                } else if (enumx.Name.EndsWith(":maxLength")) {
                    XmlSchemaMaxLengthFacet xsdf = new XmlSchemaMaxLengthFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                } else if (enumx.Name.EndsWith(":minLength")) {
                    XmlSchemaMinLengthFacet xsdf = new XmlSchemaMinLengthFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                } else if (enumx.Name.EndsWith(":length")) {
                    XmlSchemaLengthFacet xsdf = new XmlSchemaLengthFacet() {
                        Value = enumx.Attributes["value"].Value
                    };
                    listFInx.Add(xsdf);
                }
            }
            return listFInx;
        }

        /// <summary>
        /// Looks only at top-level named simpleType elements. When there is no direct restriction,
        /// the patterns and enumerations of every union member are merged into one list, which
        /// checkViaFacets combines by OR; a member's length limits would hold for every value and
        /// are left out.
        /// </summary>
        private static List<XmlSchemaFacet> getSimpleTypeNamedFacets(XmlDocument doc, string name, XmlNamespaceManager nsm) {
            // The XPath is relative to the document element, which limits the search to direct
            // children. The name is inserted into the expression as given.
            string xpath = string.Format("xs:simpleType[@name='{0}']", name);
            XmlNode node;
            // setMoreRestriction passes a manager that binds xs to the XML Schema namespace, which
            // the xs: prefixes in these XPath expressions need.
            if (nsm == null) {
                node = doc.DocumentElement.SelectSingleNode(xpath);
            } else node = doc.DocumentElement.SelectSingleNode(xpath, nsm);
            List<XmlSchemaFacet> listFRestr = new List<XmlSchemaFacet>();
            XmlNode nRestr = node.SelectSingleNode("xs:restriction", nsm);
            if (nRestr != null) {
                List<XmlSchemaFacet> x = getFromRestr(nRestr);
                listFRestr.AddRange(x);
            } else {
                // Only inline simpleType members of the union are read; types named in a
                // memberTypes attribute are not followed.
                XmlNodeList lN = node.SelectNodes("xs:union/xs:simpleType/xs:restriction",nsm);
                foreach (XmlNode nUnion in lN) {
                    List<XmlSchemaFacet> x = getFromRestr(nUnion);
                    listFRestr.AddRange(x.Where(f => f is XmlSchemaPatternFacet || f is XmlSchemaEnumerationFacet));
                }
            }
            return listFRestr;
        }

        /// <summary>
        /// Добавляет фасеты пользовательского базового типа
        /// </summary>
        /// <param name="parser"></param>
        public void setMoreRestriction(Parser parser) {
            // Does nothing when there is no restriction or when the base type is built in;
            // otherwise it adds one level of base type facets.
            if (restriction != null) {
                // A base type in the XML Schema namespace is built in.
                if (!listStd.Contains(restriction.BaseTypeName.Name) && restriction.BaseTypeName.Namespace != ShemaUrl) {
                    // The parser's tree of free types is searched first. Its node's Tag is the
                    // schema object for the base type.
                    TreeNode tn = parser.getFreeTypeByName(restriction.BaseTypeName.Name);
                    if (tn == null) {
                        // When the tree has no such type, the raw schema document is searched
                        // instead; with neither source the method throws.
                        if (parser.docShema != null) {
                            XmlNamespaceManager nsm;
                            nsm = new XmlNamespaceManager(parser.docShema.NameTable);
                            nsm.AddNamespace("xs", ShemaUrl);
                            List<XmlSchemaFacet> listNamedSimpleRestr = getSimpleTypeNamedFacets(parser.docShema, restriction.BaseTypeName.Name,nsm);
                            if (listNamedSimpleRestr!=null && listNamedSimpleRestr.Count>0) {
                                // Base facets go first. Because checkViaFacets returns the first
                                // failing facet in list order, a failure of the base type is
                                // reported before one of the node's own facets.
                                listFacets.InsertRange(0, listNamedSimpleRestr);
                                return;
                            } else {
                                // Thrown when the named type is absent or yields no facets, which
                                // includes a union whose members carry only length limits.
                                throw new Exception("Не нашлось типизированных рестриктов "+restriction.BaseTypeName.Name);
                            }
                        } else {
                            throw new Exception("Не найден пользовательский XSD-тип: " + restriction.BaseTypeName.Name);
                        }
                    }
                    // The named constructor does not call setMoreRestriction, so xni holds only
                    // the base type's own facets and grandparent types contribute nothing here.
                    XsdNodeInfo xni = new XsdNodeInfo(tn.Tag, tn.Text);
                    if (xni.IsHasFacets) {
                        List<XmlSchemaFacet> tmpListFacet = xni.getFacetsList();
                        listFacets.InsertRange(0, tmpListFacet);
                    }
                }
            }
        }

        /// <summary>
        /// Для XmlSchemaAttribute: может быть optional и required
        /// </summary>
        public bool IsRequired {
            // Elements and types always give false here, since Use is None for them.
            get {
                return Use == XmlSchemaUse.Required;
            }
        }

        /// <summary>
        /// Non-attributes give None. Attributes give their declared use, which is None when the
        /// schema leaves use unset.
        /// </summary>
        public XmlSchemaUse Use {
            get {
                if (!isAttrib) return XmlSchemaUse.None;
                return (tag as XmlSchemaAttribute).Use;
            }
        }

        private bool isAttrib {
            get {
                return tag is XmlSchemaAttribute;
            }
        }

        /// <summary>
        /// Признак, что это - элемент, а не атрибут
        /// </summary>
        public bool IsElement {
            // True only when the tag is a complex type; an XmlSchemaElement tag gives false.
            // IsComplexType makes the same test.
            get {
                return tag is XmlSchemaComplexType;
            }
        }


        /// <summary>
        /// Required when the complex type sits directly inside an element whose MinOccurs is not
        /// zero. For example, minOccurs="0" gives false and the default of 1 gives true. A named
        /// top-level complex type has no element parent and gives false.
        /// </summary>
        public bool ReqElement {
            get {
                if (!IsElement) return false;
                XmlSchemaComplexType csType = tag as XmlSchemaComplexType;
                XmlSchemaElement parEl = csType.Parent as XmlSchemaElement;
                if (parEl == null) return false;
                bool req = parEl.MinOccurs != 0;
                return req;
            }
        }

        /// <summary>
        /// Exposes the restriction chosen by the constructor; setMoreRestriction does not change
        /// it.
        /// </summary>
        public XmlSchemaSimpleTypeRestriction Restriction {
            get {
                return restriction;
            }
        }

        /// <summary>
        /// Passes the node's built-in base type. Requiredness comes from the attribute's use only.
        /// </summary>
        public string checkViaFacets(string s) {
            return checkViaFacets(s, listFacets, Use == XmlSchemaUse.Required, BaseType);
        }

        /// <summary>
        /// Ближайший встроенный тип из listStd, от которого происходит тип узла (xs:int дает integer)
        /// </summary>
        private string BaseType {
            get {
                // A type tag is its own starting point. Attributes and elements start from their
                // resolved schema type.
                XmlSchemaType t = tag as XmlSchemaType;
                if (isAttrib) t = (tag as XmlSchemaAttribute).AttributeSchemaType;
                else if (tag is XmlSchemaElement) t = (tag as XmlSchemaElement).ElementSchemaType;
                // Walks up the derivation chain until a built-in name from listStd is reached,
                // e.g. a user type restricting xs:string stops at "string".
                while (t != null && !(t.QualifiedName.Namespace == ShemaUrl && listStd.Contains(t.QualifiedName.Name)))
                    t = t.BaseXmlSchemaType;
                // Null when no ancestor matches, for example a complex type, and checkByBaseType
                // then passes the value.
                return t == null ? null : t.QualifiedName.Name;
            }
        }

        /// <summary>
        /// Returns the first rule broken, checked in this order: leading space, trailing space,
        /// inner space, explicit plus sign, leading zeros. Null means the value passed.
        /// </summary>
        private static string checkSpaces(string s, string bt, List<XmlSchemaFacet> listFacets1) {
            if (s.StartsWith(" "))
                return "Значение не должно начинаться с пробела";
            else if (s.EndsWith(" ")) return "Значение не должно заканчиваться пробелом";
            else if (s.Contains(" ")) return "Значение не должно содержать пробелов";
            else if (s.StartsWith("+")) return "Знак (+) в явном виде не допускается";
            else {
                // "0", "0." and "0," are exempt, so "0.5" passes. "007" trims to "7", the lengths
                // differ, and the leading-zero message is returned unless a CustomYear facet is
                // present. Checking both separators matters because decimal values reach here
                // already converted to the culture separator.
                if (s!="0" && !s.StartsWith("0.") && !s.StartsWith("0,")) {
                    string s4 = s.TrimStart(new char[] { '0' });
                    bool hasCustomYear = isContainsCustomYearType(listFacets1);
                    if (s4.Length != s.Length && !hasCustomYear) {
                        return XsdNodeInfo.VEDUSHIE_NULI;
                    }
                }
                
                return null;
            }
        }

        /// <summary>
        /// The presence of this facet turns off the leading-zero rule in checkSpaces.
        /// </summary>
        private static bool isContainsCustomYearType(List<XmlSchemaFacet> listFacets1) {
            foreach (XmlSchemaFacet f in listFacets1) {
                if (f is XmlSchemaFacetCustomYear) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the value passes. Unknown and empty base type names pass, and string
        /// types and anySimpleType are not checked here.
        /// </summary>
        private static string checkByBaseType(string s, string baseType, List<XmlSchemaFacet> listFacets1) {
            // Null or blank base names pass without checks, which is the case for complex types.
            if (String.IsNullOrWhiteSpace(baseType)) return null;
            
            if (!listStd.Contains(baseType)) {
                return null;
            }
            if (baseType == BASE_TYPE_STRING || baseType == BASE_TYPE_NORMALIZED_STRING || baseType == BASE_TYPE_STRING_FSS || baseType == "anySimpleType") {                
                return null;
            }
            try {
                // These three types are parsed by the .NET built-in datatype, whose ParseValue
                // throws XmlSchemaException on bad input; that exception becomes the type mismatch
                // message.
                if (baseType == "boolean" || baseType == "date" || baseType == "time") {
                    XmlSchemaType.GetBuiltInSimpleType(new XmlQualifiedName(baseType, XmlSchema.Namespace)).Datatype.ParseValue(s, null, null);
                    return null;
                }
            } catch (XmlSchemaException) {
                return "Значение не соответствует типу " + baseType;
            }
            
            // StartsWith lets "integer" and "integerPositive" share the first test, while
            // "positiveInteger" needs the second.
            if (baseType.StartsWith(BASE_TYPE_INTEGER) || baseType.StartsWith(BASE_TYPE_POSITIVE_INTEGER)) {
                string sk = checkSpaces(s, baseType, listFacets1);
                if (sk != null) return sk;
                Int64 i64;
                // Parsing is limited to Int64, so larger values fail with the message naming that
                // maximum.
                if (Int64.TryParse(s, out i64)) {
                    // For the positive kinds, zero and negatives are rejected, e.g. "0" fails
                    // while "1" passes.
                    if ((baseType == BASE_TYPE_INTEGER_POSITIVE || baseType == BASE_TYPE_POSITIVE_INTEGER) && i64 <= 0) {
                            return "Значение должно быть целым положительным числом (Max=9223372036854775807)";
                    }                            
                    return null;
                }
                return "Значение должно быть целым числом (Max=9223372036854775807)";

            } else if (baseType == BASE_TYPE_DECIMAL) {
                // The comma is rejected on the raw input before any separator conversion, so "1,5"
                // fails and "1.5" goes on.
                if (s.Contains(","))
                    return "Целая и дробная части должны разделяться точкой";
                if (s.StartsWith("."))
                    return "Значение не должно начинаться с точки";
                if (s.EndsWith("."))
                    return "Значение не должно заканчиваться на точку";
                // s2 goes through CommonUtils.getStringWithCultureSeparator before checkSpaces and
                // Double.TryParse, which uses the current culture.
                string s2 = CommonUtils.getStringWithCultureSeparator(s);
                string sk = checkSpaces(s2, baseType, listFacets1);
                if (sk != null) return sk;
                Double d;
                if (Double.TryParse(s2, out d)) {
                    return null;
                }
                return XsdNodeInfo.MAKE_IT_REAL;
            } else if (baseType == BASE_TYPE_gYear) {
                // Exactly four characters, all digits; "0000" passes here and is rejected only by
                // a CustomYear facet.
                if (s.Length != 4) return "Должна быть длина 4 знака";
                if (!CommonUtils.isDigitString(s)) return "Год должен состоять из цифр";
                return null;
            } else {
                // Reached only by a listStd name that none of the branches above handles.
                return "нет стандартного обработчика для [" + baseType + "]";
            }            
        }

        /// <summary>
        /// Check via
        /// </summary>
        /// <param name="s"></param>
        /// <param name="listFacets1"></param>
        /// <param name="req1"></param>
        /// <param name="baseType"></param>
        /// <returns></returns>
        public static string checkViaFacets(string s, List<XmlSchemaFacet> listFacets1, bool req1, string baseType) {
            // Same check with the default pattern mismatch message.
            return checkViaFacets(s, listFacets1, req1, baseType, null);
        }

        /// <summary>
        /// Check via
        /// </summary>
        /// <param name="s"></param>
        /// <param name="listFacets1"></param>
        /// <param name="req1"></param>
        /// <param name="baseType"></param>
        /// <param name="patternInfo"></param>
        /// <returns></returns>
        public static string checkViaFacets(string s, List<XmlSchemaFacet> listFacets1, bool req1, string baseType, string patternInfo) {
            // An empty value skips every facet, so minLength and length are not applied to it;
            // only requiredness matters.
            if (String.IsNullOrEmpty(s)) {
                if (req1) return XsdNodeInfo.REQ_TO_FILL; else return null;
            }
            // Base type errors come before any facet error.
            string baseTypeError = XsdNodeInfo.checkByBaseType(s, baseType,listFacets1);
            if (baseTypeError != null) return baseTypeError;
            // A null list, as on a node without a restriction, passes after the base type check.
            if (listFacets1 == null || listFacets1.Count == 0) return null;
            List<string> listPatternsAll = new List<string>();
            bool hasPattern = false;
            bool okPattern = false;
            bool hasEnum = false;
            bool okEnum = false;
            // Enumeration values are collected first so the final message can list them all.
            List<string> listEnumReal = new List<string>();
            foreach (XmlSchemaFacet f in listFacets1) {
                if (f is XmlSchemaEnumerationFacet) {
                    listEnumReal.Add(f.Value);
                }
            }
            // Most facets return at their first failure in list order. Pattern and enumeration
            // failures are held in flags and reported only after every other facet has passed.
            foreach (XmlSchemaFacet facet1 in listFacets1) {
                // Exclusive bounds are compared as doubles for any base type. With maxExclusive
                // 100, "100" fails and "99.9" passes.
                if (facet1 is XmlSchemaMaxExclusiveFacet) {
                    String s1 = getMaxExclusive(facet1, s);
                    if (s1 != null) return s1;
                } else if (facet1 is XmlSchemaMinExclusiveFacet) {
                    String s1 = getMinExclusive(facet1, s);
                    if (s1 != null) return s1;
                } else if (facet1 is XmlSchemaMaxInclusiveFacet) {
                    // Integer-family bounds are parsed as Int64. A value that does not parse skips
                    // the bound, though such values are already rejected by checkByBaseType for
                    // these types.
                    if (baseType == BASE_TYPE_INTEGER || baseType == BASE_TYPE_gYear || baseType == BASE_TYPE_POSITIVE_INTEGER || baseType == BASE_TYPE_INTEGER_POSITIVE) {
                        Int64 maxIncl = Int64.Parse(facet1.Value);

                        Int64 valInt;
                        if (Int64.TryParse(s, out valInt)) {
                            if (valInt > maxIncl) return "Значение должно быть меньше или равно " + facet1.Value;
                        }
                    } else if (baseType == BASE_TYPE_DECIMAL || String.IsNullOrEmpty(baseType)) {
                        // without a base type the bound is compared as a number
                        double? valSpec = CommonUtils.getDoubleOrNull(s);
                        // When the value does not parse, valSpec is null and the lifted comparison
                        // is false, so the bound passes.
                        double valReal = CommonUtils.getDoubleFromAnyCulture(facet1.Value);
                        if (valSpec > valReal) return "Значение должно быть меньше или равно " + facet1.Value;

                    } else return "Не реализован обработчик XmlSchemaMaxInclusiveFacet для базового типа " + baseType;
                } else if (facet1 is XmlSchemaMinInclusiveFacet) {
                    // With minInclusive 1 on an integer type, "0" fails and "1" passes.
                    if (baseType == BASE_TYPE_INTEGER || baseType == BASE_TYPE_gYear || baseType == BASE_TYPE_POSITIVE_INTEGER || baseType == BASE_TYPE_INTEGER_POSITIVE) {
                        Int64 minIncl = Int64.Parse(facet1.Value);
                        Int64 valInt;
                        if (Int64.TryParse(s, out valInt)) {
                            if (valInt < minIncl) return String.Format("Может принимать значение от {0} и больше",facet1.Value);
                        }
                    } else if (baseType == BASE_TYPE_DECIMAL || String.IsNullOrEmpty(baseType)) {
                        double valReal = CommonUtils.getDoubleFromAnyCulture(facet1.Value);
                        double? currentDouble = CommonUtils.getDoubleOrNull(s);
                        if (currentDouble.HasValue) {
                            if (currentDouble.Value < valReal)
                                return String.Format("Может принимать значение от {0} и больше", facet1.Value);
                        }

                    } else return "Не реализован обработчик XmlSchemaMinInclusiveFacet для базового типа " + baseType;
                } else if (facet1 is XmlSchemaMinLengthFacet) {
                    // Lengths are counted in characters of the raw string.
                    Int32 ii = Int32.Parse(facet1.Value);
                    if (s.Length < ii) return "Минимальная длина: " + facet1.Value;
                } else if (facet1 is XmlSchemaMaxLengthFacet) {
                    Int32 ii = Int32.Parse(facet1.Value);
                    if (s.Length > ii) return "Максимальная длина: " + facet1.Value;
                } else if (facet1 is XmlSchemaEnumerationFacet) {
                    // Exact, case-sensitive match; any single matching value sets okEnum.
                    hasEnum = true;
                    if (facet1.Value == s) {
                        okEnum = true;
                    } 
                } else if (facet1 is XmlSchemaPatternFacet) {
                    // If the list has any enumeration, every pattern is skipped, so the
                    // enumeration alone decides.
                    bool hasEnum1 = isHasEnum(listFacets1);
                    if (hasEnum1) {
                        continue;
                    }
                    hasPattern = true;
                    
                    // Surrounding whitespace in the pattern is removed before anchoring.
                    String rs = facet1.Value.Trim();
                    // XSD patterns always match the whole value, but .NET Regex finds a match
                    // anywhere, so the whole pattern is anchored as one group. For example,
                    // "\d{3}|\d{5}" becomes "^(?:\d{3}|\d{5})$" and then rejects "1234".
                    Regex re = new Regex("^(?:" + rs + ")$");
                    // Kept for the mismatch message.
                    listPatternsAll.Add(rs);
                    // Patterns are combined with OR, so one match is enough.
                    if (re.IsMatch(s)) {
                        okPattern = true;
                    }
                } else if (facet1 is XmlSchemaTotalDigitsFacet) {
                    // Counts digits only: with totalDigits 5, "-123.45" passes and "123456" fails.
                    Int32 ii = Int32.Parse(facet1.Value);
                    if (s.Count(Char.IsDigit) > ii) return "Максимальная длина: " + ii.ToString();
                } else if (facet1 is XmlSchemaFractionDigitsFacet) {
                    // Both separators split the value, and only a value with exactly two parts is
                    // checked. With fractionDigits 2, "1.234" fails.
                    Int32 ii = Int32.Parse(facet1.Value);
                    if (s.Contains(".") || s.Contains(",")) {
                        String[] parts = s.Split(",.".ToCharArray());
                        if (parts.Length == 2) {
                            if (parts[1].Length > ii) return "Длина дробной части не должна превышать " + ii.ToString();
                        }
                    }
                } else if (facet1 is XmlSchemaLengthFacet) {
                    // Exact character count, e.g. length 4 rejects "123".
                    Int32 ii = Int32.Parse(facet1.Value);
                    if (s.Length != ii) return "Должна быть длина: " + ii.ToString();
                } else if (facet1 is XmlSchemaFacetInnUL) {
                    bool length = s.Length == 10;
                    if (!length) return "Должна быть длина: 10 знаков";                    
                    if (!CommonUtils.isDigitString(s)) {
                        return "Допускаются только цифры";
                    }
                    string s1 = CommonUtils.checkINN_UL(s);
                    if (!String.IsNullOrWhiteSpace(s1)) {
                        return "ИНН: " + s1;
                    }
                } else if (facet1 is XmlSchemaFacetInnFL || facet1 is XmlSchemaFacetInnFLZero) {
                    // This branch requires 12 digits, then calls checkINN_FL; any non-blank result
                    // is a failure.
                    bool length = s.Length == 12;
                    if (!length) return "Должна быть длина: 12 знаков";
                    if (!CommonUtils.isDigitString(s)) {
                        return "Допускаются только цифры";
                    }
                    string s1 = CommonUtils.checkINN_FL(s);
                    if (!String.IsNullOrWhiteSpace(s1)) {
                        return "ИНН: " + s1;
                    }
                } else if (facet1 is XmlSchemaFacetKppPfr) {
                    // These three facets do their own checking, and a null result means the value
                    // passes.
                    string s1 = XmlSchemaFacetKppPfr.check(s);
                    if (s1 != null) return s1;
                } else if (facet1 is XmlSchemaFacetKpp) {
                    string s1 = XmlSchemaFacetKpp.check(s);
                    if (s1 != null) return s1;
                } else if (facet1 is XmlSchemaFacetKpp50) {
                    string s1 = XmlSchemaFacetKpp50.check(s);
                    if (s1 != null) return s1;
                } else if (facet1 is XmlSchemaFacetInn) {
                    // Either 10 or 12 digits are accepted before calling checkINN.
                    bool length = s.Length == 10 || s.Length == 12;
                    if (!length) return "Должна быть длина: 10 или 12 знаков";
                    if (!CommonUtils.isDigitString(s)) {
                        return "Допускаются только цифры";
                    }
                    String s1=CommonUtils.checkINN(s);
                    if (!String.IsNullOrWhiteSpace(s1)) {
                        return "ИНН: "+s1;
                    }
                } else if (facet1 is XmlSchemaFacetOgrn) {
                    // Either 13 or 15 digits are accepted before calling checkOGRN.
                    bool length = s.Length == 13 || s.Length == 15;
                    if (!length) return "Должна быть длина: 13 или 15 знаков";
                    if (!CommonUtils.isDigitString(s)) {
                        return "Допускаются только цифры";
                    }
                    String s1 = CommonUtils.checkOGRN(s);
                    if (!String.IsNullOrWhiteSpace(s1)) {
                        return "ОГРН(ИП): " + s1;
                    }
                } else if (facet1 is XmlSchemaFacetOkpo) {
                    // Unlike the branches above, no length or digit test runs here; checkOKPO
                    // decides alone.
                    String s1 = CommonUtils.checkOKPO(s);
                    if (!String.IsNullOrWhiteSpace(s1)) {
                        return "ОКПО: " + s1;
                    }
                } else if (facet1 is XmlSchemaFacetSnils) {
                    // XmlSchemaFacetSnils.checkSnils decides alone; its message gets the prefix.
                    String s1 = XmlSchemaFacetSnils.checkSnils(s);
                    if (!String.IsNullOrWhiteSpace(s1)) {
                        return "СНИЛС: " + s1;
                    }
                } else if (facet1 is XmlSchemaFacetRosstatDecimal) {
                    // The facet value has the form "before.after", e.g. "5.2" allows 5 integer and
                    // 2 fraction characters. "12345.67" passes, and "12345." fails because the
                    // trailing separator counts as one extra integer character.
                    String[] val2 = facet1.Value.Split(new char[] {'.'});
                    int beforeS = Int32.Parse(val2[0]);
                    int afterS = Int32.Parse(val2[1]);
                    int extLengt=0;
                    if (s.EndsWith(".") || s.EndsWith(",")) extLengt = 1;
                    String[] s2 = s.Split(".,".ToCharArray());
                    bool ok1 = true;
                    bool ok2=true;
                    Int64 i64;
                    // The integer part is parsed when there is no separator or it is non-blank, so
                    // ".5" skips it and "1.5" parses "1".
                    if (s2.Length == 1 || !String.IsNullOrWhiteSpace(s2[0])) ok1 = Int64.TryParse(s2[0], out i64);
                    if (s2.Length == 2 && !String.IsNullOrWhiteSpace(s2[1])) ok2 = Int64.TryParse(s2[1], out i64);
                    // Parts that do not parse as Int64 give the real-number message.
                    if (!ok1 || !ok2) return XsdNodeInfo.MAKE_IT_REAL;
                    if (s2[0].Trim().Length+extLengt > beforeS) {
                        return "Целая часть числа не должна превышать длину "+beforeS.ToString();
                    }
                    if (s2.Length > 1) {
                        if (s2[1].Trim().Length > afterS)
                            return "Дробная часть числа не должна превышать длину " + afterS.ToString();
                    }
                } else if (facet1 is XmlSchemaFacetНепустаяСтрока) {
                    // Delegated check; null means the value passes.
                    string s1 = XmlSchemaFacetНепустаяСтрока.check(s);
                    if (s1 != null) return s1;
                } else if (facet1 is XmlSchemaFacetCustomYear) {
                    // Only the exact string "0000" is rejected.
                    if (s == "0000") {
                        return "Год не должен состоять из четырех нулей";
                    }
                } else if (facet1 is XmlSchemaWhiteSpaceFacet) {
                    // whiteSpace constrains no value.
                } else {
                    // Each new custom facet class needs its own branch in this chain, or every
                    // value fails with this message.
                    return "Неизвестный фасет: " + facet1.GetType().Name;
                }
            }
            // Pattern failure is reported before enumeration failure. A non-blank patternInfo
            // replaces the generated text, which for patterns "\d{3}" and "[A-Z]+" would read
            // "[\d{3}][[A-Z]+]".
            if (hasPattern && !okPattern) {
                if (String.IsNullOrWhiteSpace(patternInfo)) {
                    String s1 = XsdNodeInfo.getPatternsLikeString(listPatternsAll);
                    return "не совпало с паттернами (" + s1 + ")";
                } else {
                    return patternInfo;
                }
            } else if (hasEnum && !okEnum) {
                String s1 = "";
                if (listEnumReal.Count > 0) {
                    s1 = String.Join(",", listEnumReal.ToArray());
                }
                return XsdNodeInfo.NE_SOVPALO + " (" + listEnumReal.Count.ToString() + ") [" + s1 + "]";
            } 
            return null;
        }

        /// <summary>
        /// Scans the whole list and is called once per pattern facet.
        /// </summary>
        private static bool isHasEnum(List<XmlSchemaFacet> listFacets1) {
            bool hasEn = false;
            listFacets1.ForEach(delegate(XmlSchemaFacet f) {
                if (f is XmlSchemaEnumerationFacet) {
                    hasEn = true;
                }
            });
            return hasEn;
        }

        /// <summary>
        /// Both sides go through getDoubleFromAnyCulture, and only a strictly smaller value passes.
        /// </summary>
        private static string getMaxExclusive(XmlSchemaFacet facet1, string s) {
            double vv = CommonUtils.getDoubleFromAnyCulture(facet1.Value);
            double ss = CommonUtils.getDoubleFromAnyCulture(s);
            if (ss < vv) return null;
            return "Значение должно быть меньше " + facet1.Value;
        }

        /// <summary>
        /// Only a strictly larger value passes, e.g. minExclusive 0 rejects "0".
        /// </summary>
        private static string getMinExclusive(XmlSchemaFacet facet1, string s) {
            double vv = CommonUtils.getDoubleFromAnyCulture(facet1.Value);
            double ss = CommonUtils.getDoubleFromAnyCulture(s);
            if (ss > vv) return null;
            return "Значение должно быть больше " + facet1.Value;
        }

        /// <summary>
        /// Wraps each pattern in brackets with no separator, so ["a","b"] gives "[a][b]".
        /// </summary>
        private static string getPatternsLikeString(List<string> list) {
            string[] s1 = list.Select(a => "[" + a + "]").ToArray();
            return String.Join("", s1);
        }

        /// <summary>
        /// Runs the main constructor without a parser, so no base type facets are added.
        /// setMoreRestriction relies on this to build a base type node.
        /// </summary>
        public XsdNodeInfo(object o, string name1) : this(o) {
            name = name1;
        }


        /// <summary>
        /// Наименование узла
        /// </summary>
        public string Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// Список найденных схематронов узла
        /// </summary>
        /// <returns></returns>
        public List<SchematronInfo> getSchemaList() {
            // Returns the list itself, so a caller's changes affect this node.
            return listSchInfo;
        }

        /// <summary>
        /// Number of SchematronInfo entries kept by the constructor.
        /// </summary>
        public int CountSchematron {
            get {
                if (listSchInfo == null) return 0;
                else return listSchInfo.Count;
            }
        }

        /// <summary>
        /// Same test as IsElement.
        /// </summary>
        public bool IsComplexType {
            get {
                return tag is XmlSchemaComplexType;
            }
        }

        /// <summary>
        /// Get XmlSchemaAppInfo for current node
        /// </summary>
        /// <returns></returns>
        public List<XmlSchemaAppInfo> getAppItems() {
            // Keeps only appinfo items and drops documentation; gives an empty list when there is
            // no annotation.
            List<XmlSchemaObject> annotItems = getAnnotItems1();
            var apps = annotItems.OfType<XmlSchemaAppInfo>();
            List<XmlSchemaAppInfo> listApp = apps.ToList<XmlSchemaAppInfo>();
            return listApp;
        }

        private List<XmlSchemaObject> getAnnotItems1() {
            List<XmlSchemaObject> listAnot = new List<XmlSchemaObject>();
            if (Annotation != null) {
                foreach (XmlSchemaObject obj in Annotation.Items) {
                    listAnot.Add(obj);
                }
            }
            return listAnot;
        }

        /// <summary>
        /// The parent fallback lets an anonymous type use the annotation of the element or
        /// attribute that contains it.
        /// </summary>
        private XmlSchemaAnnotation getAnnot1() {
            XmlSchemaAnnotation res = getAnnot(tag as XmlSchemaObject);
            if (res == null) res = getAnnot((tag as XmlSchemaObject).Parent);
            return res;
        }

        /// <summary>
        /// Lists the item type names one per line, or "no annotation".
        /// </summary>
        private String getAnnotatedItems() {
            XmlSchemaAnnotation res = Annotation;
            if (res != null) {
                List<String> b = new List<string>();
                foreach (XmlSchemaObject o in res.Items) {
                    b.Add(o.GetType().Name);
                }
                return string.Join("\r\n", b.ToArray());
            } else return "no annotation";
        }
        
        /// <summary>
        /// Null for objects that cannot carry an annotation.
        /// </summary>
        private XmlSchemaAnnotation getAnnot(XmlSchemaObject obj) {
            if (!(obj is XmlSchemaAnnotated)) return null;
            return (obj as XmlSchemaAnnotated).Annotation;
        }

        /// <summary>
        /// False both when there is no restriction and when the restriction has no facets.
        /// </summary>
        public bool IsHasFacets {
            get {
                return listFacets != null && listFacets.Count > 0;
            }
        }

        /// <summary>
        /// Each facet's ToString and Value, one per line, in the current list order with base
        /// facets first.
        /// </summary>
        public string getFacetsListAsString() {
            if (!IsHasFacets) return "no facets";
            List<string> listFacetsDetail = new List<string>();
            getFacetsList().ForEach(delegate(XmlSchemaFacet ff) {
                listFacetsDetail.Add(ff + " : " + ff.Value);
            });
            return  string.Join("\r\n", listFacetsDetail.ToArray());
        }

        /// <summary>
        /// Returns the list itself, possibly null. setMoreRestriction copies a base node's list
        /// into this one with InsertRange.
        /// </summary>
        public List<XmlSchemaFacet> getFacetsList() {
            return listFacets;
        }

        /// <summary>
        /// Copies the restriction's facets in declaration order into a new list.
        /// </summary>
        private List<XmlSchemaFacet> getFacetsReal() {
            if (restriction == null) return null;
            List<XmlSchemaFacet> tmpList = new List<XmlSchemaFacet>();
            foreach (XmlSchemaObject o in restriction.Facets) {
                XmlSchemaFacet facet = o as XmlSchemaFacet;
                tmpList.Add(facet);
            }
            return tmpList;
        }

        /// <summary>
        /// Любой связанный с узлом объект
        /// </summary>
        public object tag {
            // Set once by the constructor. Replacing it later changes IsElement, Use and BaseType
            // but not the restriction, facets or annotation already read from it.
            get;
            set;
        }

        #region static methods

        /// <summary>
        /// Returns what AssemblyHelper.loadSomeTypes gives for XmlSchemaFacetInn and
        /// XmlSchemaFacet; the selection rule lives in that helper.
        /// </summary>
        public static List<Type> getCustomFacetsTypes() {
            List<Type> listCustFacets = AssemblyHelper.loadSomeTypes(typeof(XmlSchemaFacetInn),typeof(XmlSchemaFacet));
            return listCustFacets;
        }

        #endregion
    }
}
