using System.Collections.Generic;
using System.Linq;
using Alnotor.Warehouse.TaskRunning;

namespace Alnotor.Warehouse
{
    public class UserGroup
    {
        public UserGroup()
        {
            DocumentTypes = new List<DocumentType>();
        }

        public string Name { get; set; }

        /// <summary>Operation run after a user of this group has logged in.</summary>
        public string OnStartHandlerName { get; set; }

        public List<DocumentType> DocumentTypes { get; private set; }

        public List<DocumentType> GetDocumentTypes(bool hideDemo)
        {
            return DocumentTypes.Where(t => !hideDemo || !t.Demo).ToList();
        }

        /// <summary>
        /// Operations the group works with: those without a document type and those of the group's document types,
        /// except the event handlers.
        /// </summary>
        public List<Operation> GetOperations()
        {
            return Environment.Operations
                .Where(o => !Environment.IsHandler(o) && o.Name != OnStartHandlerName)
                .Where(o => string.IsNullOrEmpty(o.DocumentTypeName) || DocumentTypes.Any(t => t.Name == o.DocumentTypeName))
                .ToList();
        }
    }

    public class UserGroupList : List<UserGroup>
    {
        public UserGroup FindByName(string name)
        {
            return this.FirstOrDefault(g => g.Name == name);
        }
    }
}
