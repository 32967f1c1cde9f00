/*
 * Stamps the root of an XML document with a uid attribute holding a hash of the root's content
 * plus a constant suffix, and later checks that the root still matches that stamp.
 */
using System;
using System.Linq;

using System.Xml;

namespace CommonLib.util
{
    public class XmlDocProtected : XmlDocument
    {
        const string UID = "uid";

        protected void md5create()
        {

            string s = getTrickyMd5();

            XmlAttribute xa = CreateAttribute(UID);
            xa.Value = s;
            // Append replaces any existing uid attribute, and the hash excludes uid, so stamping
            // twice gives the same value.
            DocumentElement.Attributes.Append(xa);
        }

        protected string getTrickyMd5()
        {
            // Hashes a deep clone with uid removed, so the stored value does not feed into the
            // hash it is compared with; the live document is untouched.
            XmlElement copy = (XmlElement)DocumentElement.CloneNode(true);
            if (copy.HasAttribute(UID)) copy.RemoveAttribute(UID);

            return CommonUtils.getMd5Hash(copy.OuterXml + "CHANGE_ME_SALT");
        }

        private string getUidValue()
        {
            if (!DocumentElement.HasAttribute(UID)) return null;
            else return DocumentElement.Attributes[UID].Value;

        }

        protected bool md5check(bool allowNoAttrib)
        {
            string v = getUidValue();

            // With allowNoAttrib true, a document without uid passes the check; otherwise a
            // missing uid fails it.
            if (allowNoAttrib && v == null) return true;

            if (v == null) return false;

            string tm = getTrickyMd5();
            // The comparison is exact, including case.
            return v.Equals(tm);


        }
    }
}
