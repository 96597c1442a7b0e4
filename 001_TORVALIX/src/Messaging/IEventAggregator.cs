namespace TORVALIX.Messaging
{
    /// <summary>
    /// Passes published events to the sinks subscribed to their type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Hands <paramref name="publishedEvent"/> to every sink subscribed to <typeparamref name="T"/>.
        /// </summary>
        void Publish<T>(T publishedEvent);

        /// <summary>
        /// Subscribes a sink; it is called on the publisher's thread.
        /// </summary>
        void Subscribe<T>(IEventSink<T> sink);

        /// <summary>
        /// Subscribes a sink; it is called on the dispatcher of the thread that subscribes.
        /// </summary>
        void SubscribeOnDispatcher<T>(IEventSink<T> sink);

        /// <summary>
        /// Stops a sink from receiving events of type <typeparamref name="T"/>.
        /// </summary>
        void Unsubscribe<T>(IEventSink<T> sink);
    }
}
