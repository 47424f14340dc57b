using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Linq;

namespace ALTALIX.Diver.GateSConfigurator.Utilities
{
    /// <summary>
    /// Observable collection class with thread-safe events fired.
    /// </summary>
    /// <typeparam name="T">Type of collection item</typeparam>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Event raised when collection is changed.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Initializes a new instance of the ThreadSafeObservableCollection class.
        /// </summary>
        public ThreadSafeObservableCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ThreadSafeObservableCollection class that contains 
        /// elements copied from the specified collection.
        /// </summary>
        /// <param name="collection">Collection from which the elements are copied.</param>
        public ThreadSafeObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ThreadSafeObservableCollection class that contains 
        /// elements copied from the specified list.
        /// </summary>
        /// <param name="collection">Collection from which the elements are copied.</param>
        public ThreadSafeObservableCollection(List<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Raises the collection changed event.
        /// </summary>
        /// <param name="e">Argument used by event handlers regarding collection changed event.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Blocks changes to the collection from within handlers while they run.
            using (BlockReentrancy())
            {
                //Get the event handler
                var eventHandler = this.CollectionChanged;
                //If anyone's registered, notify them
                if (eventHandler != null)
                {
                    //Loop through each one, we need to call them on their own thread
                    foreach (NotifyCollectionChangedEventHandler handler in eventHandler.GetInvocationList())
                    {
                        //If the handler belongs to a dispatcher object on another thread, marshal the call to its dispatcher
                        var dispatcherObject = handler.Target as DispatcherObject;
                        // Handlers owned by a DispatcherObject on another thread are invoked
                        // synchronously on that dispatcher, so this call waits for each of them;
                        // all other handlers run on the calling thread.
                        if ((dispatcherObject != null) &&
                            (!dispatcherObject.CheckAccess()))
                        {
                            dispatcherObject.Dispatcher.Invoke(
                                DispatcherPriority.DataBind , handler, this, e);
                        }
                        else
                        {
                            //Invoke the method the easy way
                            handler(this, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove all elements corresponding the match condition
        /// </summary>
        /// <returns>Number of elements removed from the collection</returns>
        public int RemoveAll(System.Predicate<T> match)
        {
            // Matches are copied to a list first, because removing while enumerating the
            // collection itself would throw. Each removal raises its own change event.
            var removedItems = this.Where<T>(item => match(item)).ToList();
            foreach (T item in removedItems)
            {
                // Remove deletes the first equal item, so duplicates that match are each removed
                // once per listed occurrence.
                base.Remove(item);
            }

            return removedItems.Count;
        }
    }
}
