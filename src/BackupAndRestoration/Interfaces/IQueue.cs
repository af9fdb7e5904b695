namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// Thread safe queue that a queue listener drains
    /// </summary>
    public interface IQueue<T>
    {
        void Enqueue(T item);

        /// <summary>
        /// Returns false when the queue is empty.
        /// </summary>
        bool TryDequeue(out T result);

        /// <summary>
        /// Under concurrent use this is only a snapshot, and Count is too.
        /// </summary>
        bool IsEmpty { get; }

        int Count { get; }
    }
}
