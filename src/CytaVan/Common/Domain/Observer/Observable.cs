/*
 * Keeps a list of IObserver and calls OnObjectChanged on each of them in Notify. A committed flag
 * is false from the start of Notify until Commit, and RemoveObserver checks it. Observers removed
 * while a notification is pending are queued and dropped only after the notify loop finishes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace CytaVan.Common.Domain.Observer
{
    public class Observable
    {
        private List<IObserver> _observers;
        private bool _commited;
        [JsonIgnore]
        public bool Commited { get { return _commited; } }

        private List<IObserver> _removeObservers;

        public Observable()
        {
            _observers = new List<IObserver>();
            _removeObservers = new List<IObserver>();
            _commited = true;
        }

        public void AddObserver(IObserver observer)
        {
            if (!_observers.Contains(observer))
                _observers.Add(observer);
        }

        /// <summary>
        /// Queuing while uncommitted stops _observers from shrinking under Notify's indexed loop,
        /// which would otherwise skip the next observer.
        /// </summary>
        public void RemoveObserver(IObserver observer)
        {
            if (_observers.Contains(observer))
            {
                if (_commited)
                {
                    _observers.Remove(observer);
                }
                else
                {
                    _removeObservers.Add(observer);
                }
            }
        }

        public void Commit()
        {
            _commited = true;
        }

        public void Notify()
        {
            _commited = false;

            // Count is reread on each pass, so observers added during notification are also
            // called.
            for (int i = 0; i < _observers.Count; i++)
            {
                _observers[i].OnObjectChanged(this);
            }

            OnRemoveObserver();
        }

        private void OnRemoveObserver()
        {
            if (_removeObservers.Count > 0)
            {
                foreach (var item in _removeObservers)
                {
                    if (_observers.Contains(item))
                        _observers.Remove(item);
                }
                _removeObservers.Clear();
            }
        }

        public void CommitAndNotify()
        {
            Notify();
            Commit();
        }
    }
}
