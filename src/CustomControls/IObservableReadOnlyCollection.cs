using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZalriTix.CustomControls
{
    /// <summary>
    /// Read-only collection that notifies about changes
    /// </summary>
    public interface IObservableReadOnlyCollection<out T> : IEnumerable<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Members expose T only as output, which is what lets it be declared covariant.
        /// </summary>
        T this[int i] { get; }

        int Count { get; }
    }
}
