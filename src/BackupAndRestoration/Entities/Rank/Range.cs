namespace BackupAndRestoration.Entities.Rank
{
    /// <summary>
    /// Close range between two values (10-20)
    /// </summary>
    /// <typeparam name="T">Type of the range ends</typeparam>
    public class Range<T>
    {
        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="min">Minimum value of the range</param>
        /// <param name="max">Maximum value of the range</param>
        public Range(T min, T max)
        {
            // No check that min is at most max. The ends are stored as given and cannot be changed
            // after construction.
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }
        public T Max { get; private set; }
    }
}
