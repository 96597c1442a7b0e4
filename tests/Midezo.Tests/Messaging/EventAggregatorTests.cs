using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using TORVALIX.Messaging;
using Xunit;

namespace Midezo.Tests.Messaging
{
    /// <summary>
    /// The event aggregator that views and models publish and subscribe through.
    /// </summary>
    public class EventAggregatorTests
    {
        private class Ping
        {
        }

        private class Sink : IEventSink<Ping>
        {
            public readonly List<Ping> Received = new List<Ping>();
            public int Thread;
            public readonly ManualResetEvent Handled = new ManualResetEvent(false);

            public void HandleEvent(Ping publishedEvent)
            {
                Received.Add(publishedEvent);
                Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
                Handled.Set();
            }
        }

        private readonly EventAggregator _aggregator = new EventAggregator();

        [Fact]
        public void PublishReachesEverySubscriber()
        {
            var first = new Sink();
            var second = new Sink();
            _aggregator.Subscribe(first);
            _aggregator.Subscribe<Ping>(second);

            var ping = new Ping();
            _aggregator.Publish(ping);

            Assert.Same(ping, Assert.Single(first.Received));
            Assert.Same(ping, Assert.Single(second.Received));
        }

        [Fact]
        public void UnsubscribeStopsDelivery()
        {
            var sink = new Sink();
            _aggregator.Subscribe(sink);
            _aggregator.Unsubscribe(sink);

            _aggregator.Publish(new Ping());

            Assert.Empty(sink.Received);
        }

        [Fact]
        public void AWorkerThreadPublishReachesADispatcherSubscriberOnItsThread()
        {
            var sink = new Sink();
            Dispatcher dispatcher = null;
            var subscribed = new ManualResetEvent(false);
            var uiThread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                _aggregator.SubscribeOnDispatcher(sink);
                subscribed.Set();
                Dispatcher.Run();
            });
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(subscribed.WaitOne(TimeSpan.FromSeconds(10)));

            var worker = new Thread(() => _aggregator.Publish(new Ping()));
            worker.Start();
            worker.Join();

            Assert.True(sink.Handled.WaitOne(TimeSpan.FromSeconds(10)));
            dispatcher.InvokeShutdown();
            Assert.Equal(uiThread.ManagedThreadId, sink.Thread);
        }
    }
}
