/*
 * Hands out a list in consecutive slices. IterateChunk returns the next ChunkSize items from a
 * private cursor and moves the cursor past them. IsEmpty becomes true once the cursor reaches the
 * end of Items.
 */
using System.Collections.Generic;

namespace BackupAndRestoration.Entities
{
    public class EnumerateEntities<T>
    {
        public List<T> Items { get; set; }

        public int ChunkSize { get; set; }

        private int index;

        public EnumerateEntities() : this(0)
        {
            Items = new List<T>();
        }

        public EnumerateEntities(int chunkSize)
        {
            ChunkSize = chunkSize;
        }

        public List<T> IterateChunk()
        {
            int count;
            // Example: with 10 items and a chunk of 4, calls return 4, then 4, then the remaining
            // 2. When index + ChunkSize equals Count, the remainder branch is taken.
            if (index + ChunkSize < Items.Count)
                count = ChunkSize;
            else
                count = Items.Count - index;

            var ret = Items.GetRange(index, count);
            index += count;
            return ret;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public bool IsEmpty
        {
            get { return Items.Count == index; }
        }
    }
}
