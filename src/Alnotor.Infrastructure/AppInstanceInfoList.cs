/*
 * A list of applications with lookup by Id: FindById returns the first exact, case-sensitive
 * match, or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.Infrastructure
{
    public class AppInstanceInfoList : List<AppInstanceInfo>
    {
        public AppInstanceInfo FindById(string id)
        {
            return this.FirstOrDefault(a => a.Id == id);
        }
    }
}
