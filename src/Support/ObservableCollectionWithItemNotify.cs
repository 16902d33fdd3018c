/*
 * Keeps an ObservableCollection subscribed to the PropertyChanged events of its items and turns
 * item changes into batched collection-changed events. Each item change queues its sender under a
 * lock. The first entry in an empty queue schedules one delayed flush, which runs on the WPF
 * dispatcher, swaps in a new list and raises either one Reset or one Replace per queued sender.
 * Subscriptions follow membership through CollectionChanged.
 */
using DanceWizard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace DanceWizard.Support
{
    public class ObservableCollectionWithItemNotify<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// These fields are static, so all instances share them, and each instance built with the
        /// parameterless constructor overwrites them from Settings.
        /// </summary>
        private static int NotificationDelayInMilliseconds = 50;
        private static int NotificationMaxIndividualObjects = 100;

        private object NotifyQueueLock = new object();
        private List<Object> NotifyObjectList = new List<Object>();

        public Settings Settings
        { get { return App.Settings; } }

        public ObservableCollectionWithItemNotify() : base()
        {
            NotificationDelayInMilliseconds = Settings.GetValue("ObservableCollection.NotificationDelayInMilliseconds", 50);
            NotificationMaxIndividualObjects = Settings.GetValue("ObservableCollection.NotificationMaxIndividualObjects", 100);
            NotifyQueueLock = new object();
            NotifyObjectList = new List<Object>();
            CollectionChanged += items_CollectionChanged;
        }
        /// <summary>
        /// The base constructor copies the items without raising CollectionChanged, so each
        /// starting item is subscribed here; this constructor does not reload the settings.
        /// </summary>
        public ObservableCollectionWithItemNotify(IEnumerable<T> collection) : base(collection)
        {
            CollectionChanged += items_CollectionChanged;
            foreach (var item in collection)
            {
                INotifyPropertyChanged notifier = (INotifyPropertyChanged)item;

                notifier.PropertyChanged += item_PropertyChanged;
            }
        }

        private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null)
            {
                if (e.OldItems != null)
                    foreach (INotifyPropertyChanged item in e.OldItems)
                    {
                        if (item != null)
                            item.PropertyChanged -= item_PropertyChanged;
                    }
                if (e.NewItems != null)
                    foreach (INotifyPropertyChanged item in e.NewItems)
                    {
                        if (item != null)
                            item.PropertyChanged += item_PropertyChanged;
                    }
            }
        }

        // Clearing raises a Reset without the old items, so they are released here
        protected override void ClearItems()
        {
            foreach (INotifyPropertyChanged item in this)
            {
                if (item != null)
                    item.PropertyChanged -= item_PropertyChanged;
            }
            base.ClearItems();
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            QueueCollectionChangedEvent(sender);
        }

        public void QueueCollectionChangedEvent(object sender)
        {
            lock (NotifyQueueLock)
            {
                NotifyObjectList.Add(sender);
                // Only the change that makes the queue non-empty starts a timer, so a burst of
                // changes within the delay shares one flush.
                if (NotifyObjectList.Count == 1)
                {
                    Task.Delay(NotificationDelayInMilliseconds).ContinueWith(t => DelayedCollectionChangedEvent());
                }
            }
        }

        // Put a delay before sending the changed event to the application. The purpose is that we are sometimes sending lots of rapid updates and we don't want to enventually
        // wipe out the CPU with UI updates
        private void DelayedCollectionChangedEvent()
        {
            // Runs the flush on the application's dispatcher thread, and the thread-pool
            // continuation blocks until it finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                lock (NotifyQueueLock)
                {
                    // Changes made by the listeners are queued in a new list
                    List<Object> notifyObjectList = NotifyObjectList;
                    NotifyObjectList = new List<Object>();
                    // With the default limit of 100, 150 queued changes raise one Reset, while 3
                    // raise three Replace events.
                    if (notifyObjectList.Count > NotificationMaxIndividualObjects)
                    {
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                    else
                    {
                        // A sender queued several times is reported once per queued change, with
                        // the same object as both old and new item.
                        foreach (var item in notifyObjectList)
                        {
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item));
                        }
                    }
                }
            });
        }
    }
}
