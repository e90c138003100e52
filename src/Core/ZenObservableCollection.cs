/*
 * Adds List-like helpers on top of ObservableCollection, built on Add, Remove and LINQ so that
 * change notifications still fire per item.
 */
using System.Collections.ObjectModel;

namespace Core
{
    // ObservableCollection with the List-style methods the app uses.
    public class ZenObservableCollection<T> : ObservableCollection<T>
    {
        public ZenObservableCollection() { }
        public ZenObservableCollection(IEnumerable<T> items) : base(items) { }

        /// <summary>
        /// Adds items one at a time, so bound views get one CollectionChanged event per item.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Add(item);
        }

        /// <summary>
        /// Returns default(T), which is null for classes, when nothing matches.
        /// </summary>
        public T Find(Predicate<T> match) => this.FirstOrDefault(i => match(i));

        /// <summary>
        /// Returns a new collection, so later changes to it do not affect this one.
        /// </summary>
        public ZenObservableCollection<T> FindAll(Predicate<T> match) => new ZenObservableCollection<T>(this.Where(i => match(i)));

        /// <summary>
        /// Copies the matches to a list before removing, because removing while enumerating this
        /// collection would throw; returns the number matched.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            List<T> toRemove = this.Where(i => match(i)).ToList();
            foreach (T item in toRemove)
                Remove(item);
            return toRemove.Count;
        }
    }
}
