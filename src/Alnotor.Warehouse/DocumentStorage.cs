/*
 * Keeps the list of document types and writes documents as small XML files under the opened
 * application's documents folder. Each document gets one file, named by its Id, inside a folder
 * for its type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse
{
    /// <summary>
    /// Documents of the opened database, stored as &lt;DocumentsPath&gt;/Docs/&lt;type&gt;/&lt;id&gt;.xml.
    /// </summary>
    public static class DocumentStorage
    {
        private static readonly object _lock = new object();

        public static List<DocumentType> Descriptions { get; private set; } = new List<DocumentType>();

        public static void UpdateDescriptions(IEnumerable<DocumentType> types)
        {
            // A null argument gives an empty list, and ToList copies the input so that later
            // changes to the source don't show up here.
            Descriptions = types == null ? new List<DocumentType>() : types.ToList();
        }

        public static void Persist(Document document)
        {
            // Nothing is written when no application is open or when the document's type is
            // virtual; a document without a DocumentType object is still stored.
            if (document == null || MainApp.CurrentApp == null || (document.DocumentType != null && document.DocumentType.Virtual))
            {
                return;
            }

            // The lock keeps two saves from writing the same file at the same time.
            lock (_lock)
            {
                // A null type name puts the file directly in Docs, because combining with an empty
                // part adds nothing to the path.
                var folder = Path.Combine(MainApp.CurrentApp.GetDocumentsPath(), "Docs", document.DocumentTypeName ?? "");
                Directory.CreateDirectory(folder);
                // Saving again with the same Id overwrites the earlier file.
                var file = Path.Combine(folder, document.Id + ".xml");
                // Null fields are written as empty attributes, and Saved holds the local time in
                // sortable format.
                new XElement("Document",
                    new XAttribute("Id", document.Id ?? ""),
                    new XAttribute("DocumentTypeName", document.DocumentTypeName ?? ""),
                    new XAttribute("OperationName", document.OperationName ?? ""),
                    new XAttribute("UserId", document.UserId ?? ""),
                    new XAttribute("WarehouseId", document.WarehouseId ?? ""),
                    new XAttribute("Saved", DateTime.Now.ToString("s"))).Save(file);
                Log.Write("Document saved: " + file);
            }
        }
    }
}
