/*
 * Forwards change notifications from an observable collection to callbacks supplied by the caller.
 * The constructor subscribes only when the source implements INotifyCollectionChanged. It then
 * runs begin, reset and finished once, so the caller can do an initial full load. For each later
 * change, Begin and Reset run synchronously, Add and Remove are queued to the main thread, and
 * Finished is queued after them. Move and Replace trigger only Begin and Finished.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace ZalriTix.Helpers
{
    public class NotifyCollectionWrapper
    {
        public Action Begin { get; }
        public Action<IList, int> Add { get; }
        public Action<IList, int> Remove { get; }
        public Action Reset { get; }
        public Action Finished { get; }

        public NotifyCollectionWrapper (
            object source,
            Action<IList,int> add = null,
            Action<IList, int> remove = null,
            Action reset = null,
            Action finished = null,
            Action begin = null)
        {
            if (source is INotifyCollectionChanged coll) {
                // Removing before adding prevents this instance from subscribing twice. Each
                // wrapper is a separate instance, so wrapping one source several times still adds
                // one handler per wrapper.
                coll.CollectionChanged -= Collection_CollectionChanged;
                coll.CollectionChanged += Collection_CollectionChanged;
                Begin = begin;
                Add = add;
                Remove = remove;
                Reset = reset;
                Finished = finished;
            }

            // Uses the arguments, not the properties, so the initial pass runs even when the
            // source is not observable and the properties stayed null.
            begin?.Invoke();
            reset?.Invoke();
            finished?.Invoke();
        }

        void Collection_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
        {
            Begin?.Invoke();

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (Add != null)
                        Device.BeginInvokeOnMainThread (() => Add (e.NewItems, e.NewStartingIndex));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (Remove != null)
                        Device.BeginInvokeOnMainThread (() => Remove (e.OldItems, e.OldStartingIndex));
                    break;

                case NotifyCollectionChangedAction.Reset:
                    Reset?.Invoke ();
                    break;
            }

            // Queued after any Add or Remove dispatched for the same event, so on the main thread
            // Finished runs after them. Reset has already run synchronously before either.
            Device.BeginInvokeOnMainThread (() => Finished?.Invoke ());
        }
    }
}
