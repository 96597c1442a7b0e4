namespace TORVALIX.Messaging
{
    /// <summary>
    /// Receives the published events of type <typeparamref name="T"/> it is subscribed to.
    /// </summary>
    public interface IEventSink<T>
    {
        /// <summary>
        /// Called for each published event of type <typeparamref name="T"/>.
        /// </summary>
        void HandleEvent(T publishedEvent);
    }
}
