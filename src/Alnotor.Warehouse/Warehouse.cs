/*
 * A warehouse shows as its name, or as its id when the name is null or empty. Its list finds one
 * by exact, case-sensitive id and gives null when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.Warehouse
{
    public class Warehouse
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Id : Name;
        }
    }

    public class WarehouseList : List<Warehouse>
    {
        public Warehouse FindById(string id)
        {
            return this.FirstOrDefault(w => w.Id == id);
        }
    }
}
