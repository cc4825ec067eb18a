/*
 * Holds the opened database as static lists filled from Environment.xml: warehouses, users with
 * their warehouse ids, groups with their document types, and operations. Handlers such as OnStart
 * and OnLogin are kept only as operation names and resolved through Operations on each read. An
 * unset name, or one with no matching operation, therefore gives null. The static constructor and
 * every Load start from Clear, so the lists are never null.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Alnotor.Warehouse.TaskRunning;

namespace Alnotor.Warehouse
{
    /// <summary>
    /// The opened database: users, warehouses, groups, operations and event handlers of ConfigurationPath/Environment.xml.
    /// </summary>
    public static class Environment
    {
        static Environment()
        {
            Clear();
        }

        public static string Id { get; private set; }

        public static UserList Users { get; private set; }

        public static WarehouseList Warehouses { get; private set; }

        public static UserGroupList Groups { get; private set; }

        public static OperationList Operations { get; private set; }

        public static Operation OnStartHandler
        {
            get { return Operations.FindByName(_onStart); }
        }

        public static Operation BeforeOnStartInternal
        {
            get { return Operations.FindByName(_beforeOnStartInternal); }
        }

        public static Operation OnLoginHandler
        {
            get { return Operations.FindByName(_onLogin); }
        }

        public static Operation OnExitHandler
        {
            get { return Operations.FindByName(_onExit); }
        }

        /// <summary>
        /// Taken from the root element's attributes, and null when an attribute is absent.
        /// </summary>
        private static string _onStart;
        private static string _beforeOnStartInternal;
        private static string _onLogin;
        private static string _onExit;

        public static void Clear()
        {
            Id = null;
            Users = new UserList();
            Warehouses = new WarehouseList();
            Groups = new UserGroupList();
            Operations = new OperationList();
            _onStart = _beforeOnStartInternal = _onLogin = _onExit = null;
        }

        public static bool IsHandler(Operation op)
        {
            // A null or empty name is never a handler, even when some handler names are also unset
            // and therefore null.
            return op != null && !string.IsNullOrEmpty(op.Name)
                && (op.Name == _onStart || op.Name == _beforeOnStartInternal || op.Name == _onLogin || op.Name == _onExit);
        }

        public static DocumentType FindDocumentType(string name)
        {
            // Searches the groups in load order and returns the first type with that name, or
            // null. A type listed in several groups yields the first group's object.
            return Groups.SelectMany(g => g.DocumentTypes).FirstOrDefault(t => t.Name == name);
        }

        /// <summary>Reads Environment.xml; throws when it is missing or broken (the old content is then cleared).</summary>
        public static void Load(string fileName)
        {
            // Clear runs before parsing, so if a later attribute fails to convert, the lists stay
            // partly filled; MainApp.Open clears them again in that case.
            Clear();
            var root = XDocument.Load(fileName).Root;

            Id = (string)root.Attribute("Id");
            _onStart = (string)root.Attribute("OnStart");
            _beforeOnStartInternal = (string)root.Attribute("BeforeOnStartInternal");
            _onLogin = (string)root.Attribute("OnLogin");
            _onExit = (string)root.Attribute("OnExit");

            // Sections are read in a fixed order, and each one is optional because Children
            // returns nothing for a missing container.
            foreach (var e in Children(root, "Warehouses", "Warehouse"))
            {
                Warehouses.Add(new Warehouse { Id = (string)e.Attribute("Id"), Name = (string)e.Attribute("Name") });
            }

            foreach (var e in Children(root, "Users", "User"))
            {
                // A missing Password becomes an empty string, while Id, Name and Group stay null
                // when absent.
                var user = new User
                {
                    Id = (string)e.Attribute("Id"),
                    Name = (string)e.Attribute("Name"),
                    Password = (string)e.Attribute("Password") ?? "",
                    GroupName = (string)e.Attribute("Group"),
                };
                // Each Warehouse child adds its Id attribute, null when absent; the ids are not
                // checked against Warehouses here.
                user.WarehouseIds.AddRange(e.Elements("Warehouse").Select(w => (string)w.Attribute("Id")));
                Users.Add(user);
            }

            foreach (var e in Children(root, "Groups", "Group"))
            {
                var group = new UserGroup
                {
                    Name = (string)e.Attribute("Name"),
                    OnStartHandlerName = (string)e.Attribute("OnStartHandlerName"),
                };
                foreach (var t in e.Elements("DocumentType"))
                {
                    // Virtual and Demo default to false, and a value that isn't a valid boolean
                    // makes the cast throw, which stops the load.
                    group.DocumentTypes.Add(new DocumentType
                    {
                        Name = (string)t.Attribute("Name"),
                        Virtual = (bool?)t.Attribute("Virtual") ?? false,
                        Demo = (bool?)t.Attribute("Demo") ?? false,
                    });
                }
                Groups.Add(group);
            }

            foreach (var e in Children(root, "Operations", "Operation"))
            {
                Operations.Add(Operation.FromXml(e));
            }
        }

        private static System.Collections.Generic.IEnumerable<XElement> Children(XElement root, string list, string item)
        {
            var container = root.Element(list);
            // For example, without a Users element the user loop gets an empty sequence; only
            // direct children with the item name are returned, not deeper ones.
            return container == null ? Enumerable.Empty<XElement>() : container.Elements(item);
        }
    }
}
