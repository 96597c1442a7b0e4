using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Threading;

namespace TORVALIX.Messaging
{
    /// <summary>
    /// The application's one event aggregator (a shared MEF export). Sinks are held strongly, so a
    /// subscriber must unsubscribe when it is released.
    /// </summary>
    [Export(typeof(IEventAggregator))]
    public class EventAggregator : IEventAggregator
    {
        #region Fields

        private readonly object _mutex = new object();
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        #endregion

        #region Methods

        /// <summary>
        /// Hands <paramref name="publishedEvent"/> to every sink subscribed to <typeparamref name="T"/>:
        /// directly, or through the sink's dispatcher when published from another thread.
        /// </summary>
        public void Publish<T>(T publishedEvent)
        {
            Subscription[] subscriptions;
            lock (_mutex)
            {
                List<Subscription> list;
                if (!_subscriptions.TryGetValue(typeof(T), out list))
                {
                    return;
                }
                // A copy, so a sink may subscribe or unsubscribe while it handles the event.
                subscriptions = list.ToArray();
            }

            foreach (Subscription subscription in subscriptions)
            {
                IEventSink<T> sink = (IEventSink<T>)subscription.Sink;
                if (subscription.Dispatcher == null || subscription.Dispatcher.CheckAccess())
                {
                    sink.HandleEvent(publishedEvent);
                }
                else
                {
                    subscription.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => sink.HandleEvent(publishedEvent)));
                }
            }
        }

        /// <summary>
        /// Subscribes a sink; it is called on the publisher's thread.
        /// </summary>
        public void Subscribe<T>(IEventSink<T> sink)
        {
            Add(typeof(T), new Subscription(sink, null));
        }

        /// <summary>
        /// Subscribes a sink; it is called on the dispatcher of the thread that subscribes.
        /// </summary>
        public void SubscribeOnDispatcher<T>(IEventSink<T> sink)
        {
            Add(typeof(T), new Subscription(sink, Dispatcher.CurrentDispatcher));
        }

        /// <summary>
        /// Stops a sink from receiving events of type <typeparamref name="T"/>.
        /// </summary>
        public void Unsubscribe<T>(IEventSink<T> sink)
        {
            lock (_mutex)
            {
                List<Subscription> list;
                if (_subscriptions.TryGetValue(typeof(T), out list))
                {
                    list.RemoveAll(subscription => ReferenceEquals(subscription.Sink, sink));
                }
            }
        }

        private void Add(Type eventType, Subscription subscription)
        {
            lock (_mutex)
            {
                List<Subscription> list;
                if (!_subscriptions.TryGetValue(eventType, out list))
                {
                    list = new List<Subscription>();
                    _subscriptions.Add(eventType, list);
                }
                list.Add(subscription);
            }
        }

        #endregion

        private class Subscription
        {
            public Subscription(object sink, Dispatcher dispatcher)
            {
                Sink = sink;
                Dispatcher = dispatcher;
            }

            public object Sink { get; private set; }

            public Dispatcher Dispatcher { get; private set; }
        }
    }
}
