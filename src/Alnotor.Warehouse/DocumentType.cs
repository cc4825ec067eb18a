namespace Alnotor.Warehouse
{
    public class DocumentType
    {
        public string Name { get; set; }

        /// <summary>Documents of a virtual type are never stored.</summary>
        public bool Virtual { get; set; }

        /// <summary>A demo type, hidden when appSettings hideDemoDocumentTypes is true.</summary>
        public bool Demo { get; set; }
    }
}
