/*
 * Describes an operation read from an Operation element of Environment.xml, together with its
 * steps. It also provides a list type that looks operations up by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Alnotor.Warehouse.TaskRunning
{
    public class Operation
    {
        public Operation()
        {
            Actions = new ActionCollection();
        }

        public string Name { get; set; }

        public bool ServerHosted { get; set; }

        /// <summary>Document type the operation opens a document of; null for none.</summary>
        public string DocumentTypeName { get; set; }

        public ActionCollection Actions { get; set; }

        public global::Android.App.Activity ParentActivity { get; set; }

        public override string ToString()
        {
            return Name;
        }

        internal static Operation FromXml(XElement e)
        {
            // Missing attributes give null strings and false for ServerHosted; the steps come from
            // the element's own children.
            return new Operation
            {
                Name = (string)e.Attribute("Name"),
                ServerHosted = (bool?)e.Attribute("ServerHosted") ?? false,
                DocumentTypeName = (string)e.Attribute("DocumentType"),
                Actions = ActionCollection.FromXml(e),
            };
        }
    }

    public class OperationList : List<Operation>
    {
        public Operation FindByName(string name)
        {
            // Returns the first match, so a duplicated name hides the later operations with that
            // name. A null or empty name always gives null, which is how Environment's handler
            // properties report an unset handler.
            return string.IsNullOrEmpty(name) ? null : this.FirstOrDefault(o => o.Name == name);
        }
    }
}
