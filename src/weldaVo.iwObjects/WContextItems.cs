using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A context item: a name and its object.
    /// </summary>
    public class WContextItem : IWContextItem
    {
        public WContextItem(string name, object obj)
        {
            Name = name;
            Object = obj;
        }

        public string Name { get; }

        public object Object { get; set; }
    }

    /// <summary>
    /// The context items of a command, in the order they were added; names are matched exactly.
    /// </summary>
    public class WContextItems : IWContextItems
    {
        private readonly List<IWContextItem> _items = new List<IWContextItem>();

        public int Count => _items.Count;

        public void Add(string name, object obj)
        {
            var item = ItemByName(name);
            if (item != null)
                item.Object = obj;
            else
                _items.Add(new WContextItem(name, obj));
        }

        public IWContextItem ItemByName(string name) => _items.FirstOrDefault(i => i.Name == name);

        public object ObjectByName(string name) => ItemByName(name)?.Object;

        public void RemoveByName(string name) => _items.RemoveAll(i => i.Name == name);

        /// <summary>
        /// Adds each item of the other context items (in place of an item of the same name).
        /// </summary>
        public void Append(IWContextItems items)
        {
            foreach (IWContextItem item in items ?? new WContextItems())
                Add(item.Name, item.Object);
        }

        public void Replace(IWContextItems items)
        {
            var copy = items?.Cast<IWContextItem>().Select(i => new WContextItem(i.Name, i.Object)).ToList() ?? new List<WContextItem>();
            _items.Clear();
            _items.AddRange(copy);
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
