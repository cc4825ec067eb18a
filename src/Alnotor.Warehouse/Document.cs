/*
 * Holds a document's identity and the operation, user and warehouse it belongs to; DocumentStorage
 * writes these fields as XML attributes.
 */
namespace Alnotor.Warehouse
{
    /// <summary>A document opened by an operation.</summary>
    public class Document
    {
        public string Id { get; set; }

        public string DocumentTypeName { get; set; }

        public DocumentType DocumentType { get; set; }

        public string OperationName { get; set; }

        public string UserId { get; set; }

        public string WarehouseId { get; set; }
    }
}
