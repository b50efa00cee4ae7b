using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// One user's or group's access to an object, read from and written to the server's JSON
    /// under the same names.
    /// </summary>
    public class WACL : IWACL
    {
        public string id { get; set; }

        public string name { get; set; }

        public string type { get; set; }

        public string sid { get; set; }

        public WSAccessRights access { get; set; }

        public string access_level { get; set; }
    }

    /// <summary>
    /// An object's access list, in the order the entries were added.
    /// </summary>
    public class WACLs : IWACLs
    {
        private readonly List<IWACL> _items = new List<IWACL>();

        public int Count => _items.Count;

        public void Add(IWACL acl)
        {
            if (acl != null)
                _items.Add(acl);
        }

        /// <summary>
        /// The entry with the id (compared ignoring case), or null.
        /// </summary>
        public IWACL ItemById(string id) => _items.FirstOrDefault(a => string.Equals(a.id, id, StringComparison.OrdinalIgnoreCase));

        public void RemoveById(string id) => _items.RemoveAll(a => string.Equals(a.id, id, StringComparison.OrdinalIgnoreCase));

        public void Clear() => _items.Clear();

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
