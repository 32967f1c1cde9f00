/*
 * Reads the document-flow identifier of a transport container. Only packageDescription.xml is
 * unpacked into memory, then parsed, and the идентификаторДокументооборота attribute of its root
 * becomes ExchangeId.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CommonLib.COD
{
    /// <summary>
    /// Транспортный контейнер ФНС (zip FNS*.zip): идентификатор документооборота берется из
    /// атрибута идентификаторДокументооборота корня packageDescription.xml.
    /// </summary>
    public class ContainerReader
    {
        const string DESCRIPTION = "packageDescription.xml";

        public ContainerReader(string containerPath)
        {
            List<MemoryFile> files = ZipUtils.unzipToMemory(File.OpenRead(containerPath), new List<string> { DESCRIPTION });
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources, such as a DTD named by
            // the description.
            doc.XmlResolver = null;
            using (MemoryStream ms = new MemoryStream(MemoryFile.readMemoryFile(DESCRIPTION, files)))
                doc.Load(ms);
            ExchangeId = XmlUtils.ReadAttr(doc.DocumentElement, "идентификаторДокументооборота");
        }

        public string ExchangeId { get; private set; }
    }
}
