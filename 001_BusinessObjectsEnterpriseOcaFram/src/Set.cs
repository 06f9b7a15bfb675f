namespace BusinessObjects.Enterprise.Lib.Collections
{

    using System.Collections;

    /// <summary>
    /// An unordered collection without duplicates, made from the items of another collection;
    /// it is a snapshot, so the source may change while the set is enumerated.
    /// </summary>
    public class Set : IEnumerable
    {
        private Hashtable m_items = new Hashtable();

        public Set(ICollection items)
        {
            foreach (object item in items)
            {
                m_items[item] = item;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.Keys.GetEnumerator();
        }
    }

}
