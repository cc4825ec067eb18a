/*
 * Holds steps in document order, built from the child elements of an operation or a group.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Alnotor.Warehouse.TaskRunning
{
    public class ActionCollection : List<Action>
    {
        internal static ActionCollection FromXml(XElement parent)
        {
            var result = new ActionCollection();
            foreach (var e in parent.Elements())
            {
                var name = e.Name.LocalName;
                // Other child elements are skipped, so unknown markup never reaches the default
                // branch of Action.FromXml.
                if (name == "Action" || name == "OperationAction" || name == "GroupAction" || name == "LoginAction")
                {
                    result.Add(Action.FromXml(e));
                }
            }
            return result;
        }
    }
}
