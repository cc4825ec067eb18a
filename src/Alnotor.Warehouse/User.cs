/*
 * Users each name their group and their warehouses by string; Group and GetWarehouse look these up
 * in the shared Environment lists on every call. The lookups give null when nothing matches.
 * UserList finds a user by exact id, or by name ignoring case.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.Warehouse
{
    public class User
    {
        public User()
        {
            WarehouseIds = new List<string>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>Plain text, or the MD5 hash (hex) of it; "" when the user has no password.</summary>
        public string Password { get; set; }

        public string GroupName { get; set; }

        public List<string> WarehouseIds { get; private set; }

        public UserGroup Group
        {
            get { return Environment.Groups.FindByName(GroupName); }
        }

        public Warehouse GetWarehouse(int index)
        {
            // The list indexer throws ArgumentOutOfRangeException for an index outside
            // WarehouseIds; an id with no matching warehouse gives null.
            return Environment.Warehouses.FindById(WarehouseIds[index]);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Id : Name;
        }
    }

    public class UserList : List<User>
    {
        public User FindById(string id)
        {
            return this.FirstOrDefault(u => u.Id == id);
        }

        public User FindByName(string name)
        {
            return this.FirstOrDefault(u => string.Equals(u.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
